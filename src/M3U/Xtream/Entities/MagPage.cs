using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities
{
    public class MagPage<T>
    {
        public MagPage()
        {
        }

        public int total_items { get; set; }
        public List<T> data { get; set; }
    }
}
