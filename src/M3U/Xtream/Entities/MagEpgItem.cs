using System;

namespace belreren.M3U.Xtream.Entities
{
    public class MagEpgItem
    {
        public MagEpgItem()
        {
        }

        public string id { get; set; }
        public string ch_id { get; set; }
        public string name { get; set; }
        public string descr { get; set; }
        public string time { get; set; }
        public string time_to { get; set; }
        public DateTime t_time { get; set; }
        public DateTime t_time_to { get; set; }
        public long start_timestamp { get; set; }
        public long stop_timestamp { get; set; }
        public long duration { get; set; }
    }
}
