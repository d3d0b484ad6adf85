namespace belreren.M3U.Xtream.Entities
{
    public class MagUserInfo
    {
        public MagUserInfo()
        {
        }

        public string username { get; set; }
        public string password { get; set; }
        public string status { get; set; }
        public string exp_date { get; set; }
        public string active_cons { get; set; }
        public string max_connections { get; set; }
    }
}
