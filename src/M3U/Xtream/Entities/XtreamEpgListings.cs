using System.Collections.Generic;

namespace belreren.M3U.Xtream.Entities
{
    public class XtreamEpgListings
    {
        public XtreamEpgListings()
        {
        }

        public List<XtreamEpgItems> epg_listings { get; set; }
    }

    public class XtreamEpgItems
    {
        public XtreamEpgItems()
        {
        }

        public string title { get; set; }
        public string description { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public string stop { get; set; }
        public long start_timestamp { get; set; }
        public long stop_timestamp { get; set; }
    }
}
