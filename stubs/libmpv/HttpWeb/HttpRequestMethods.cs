// Stand-in for libmpv's HTTP request method names.
namespace libmpv.HttpWeb
{
    public enum HttpRequestMethods
    {
        Get,
        Post
    }
}
