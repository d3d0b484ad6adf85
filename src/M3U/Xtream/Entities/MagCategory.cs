/*
 * Plain category record: string id, title and alias with public setters.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagCategory
    {

        public MagCategory()
        {
        }

        public string id { get; set; }

        public string title { get; set; }

        public string alias { get; set; }
    }
}
