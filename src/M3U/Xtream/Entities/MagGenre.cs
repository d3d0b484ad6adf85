/*
 * Genre record shaped like MagCategory, with an added int censored field.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagGenre
    {

        public MagGenre()
        {
        }

        public string id { get; set; }

        public string title { get; set; }

        public string alias { get; set; }

        public int censored { get; set; }
    }
}
