namespace belreren.M3U.Xtream.Entities
{
    public class XtreamPlayerApi
    {
        public XtreamPlayerApi()
        {
        }

        public MagUserInfo user_info { get; set; }
        public XtreamServerInfo server_info { get; set; }
    }

    public class XtreamServerInfo
    {
        public XtreamServerInfo()
        {
        }

        public string url { get; set; }
        public string port { get; set; }
    }
}
