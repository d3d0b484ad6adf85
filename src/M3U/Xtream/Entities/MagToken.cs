/*
 * Token reply holding the random, token and cut_off_msg strings, with no logic.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagToken
    {

        public MagToken()
        {
        }

        public string random { get; set; }

        public string token { get; set; }

        public string cut_off_msg { get; set; }
    }
}
