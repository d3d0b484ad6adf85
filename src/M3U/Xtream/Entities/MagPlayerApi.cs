/*
 * Wrapper whose only property, user_info, is what GetUserInfoAsync returns from the deserialized
 * response.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagPlayerApi
    {

        public MagPlayerApi()
        {
        }

        public MagUserInfo user_info { get; set; }
    }
}
