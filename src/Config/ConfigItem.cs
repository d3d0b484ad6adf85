namespace belreren.Config
{
    public class ConfigItem
    {
        public ConfigItem()
        {
        }

        /// <summary>
        /// Location starts null, and nothing here sets or checks it.
        /// </summary>
        public string Location { get; set; }
    }
}
