namespace belreren.M3U.Xtream.Entities
{
    public class MagChannel
    {
        public MagChannel()
        {
        }

        public string id { get; set; }
        public string name { get; set; }
        public string cmd { get; set; }
        public string logo { get; set; }
        public string tv_genre_id { get; set; }
        public int use_http_tmp_link { get; set; }
    }
}
