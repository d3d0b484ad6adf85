// Stand-in for libmpv's raw property access on the player: there is no renderer behind it, so a property set changes nothing.
namespace libmpv.Player
{
    public sealed class MpvApi
    {
        public void SetPropertyString(string name, string value)
        {
        }
    }
}
