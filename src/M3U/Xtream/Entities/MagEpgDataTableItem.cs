/*
 * One EPG programme entry. Descriptive and time fields are strings, duration and start/stop
 * timestamps are long, and the mark_* and open fields are ints. No values are parsed or checked
 * here.
 */
namespace belreren.M3U.Xtream.Entities
{
    public class MagEpgDataTableItem
    {
        public MagEpgDataTableItem()
        {
        }

        public string actor { get; set; }
        public string category { get; set; }
        public string ch_id { get; set; }
        public string descr { get; set; }
        public string director { get; set; }
        public long duration { get; set; }
        public string id { get; set; }
        public int mark_archive { get; set; }
        public int mark_memo { get; set; }
        public int mark_rec { get; set; }
        public string name { get; set; }
        public int open { get; set; }
        public string real_id { get; set; }
        /// <summary>
        /// The timestamps are long, so values beyond the int range still fit.
        /// </summary>
        public long start_timestamp { get; set; }
        public long stop_timestamp { get; set; }
        public string t_time { get; set; }
        public string t_time_to { get; set; }
        public string time { get; set; }
        public string time_to { get; set; }
    }
}
