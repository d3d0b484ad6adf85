/*
 * Holds one account's server address, login and set-top-box identity strings; Database keeps lists
 * of these as JSON and finds the entry to edit or remove by comparing Name.
 */
using libmpv.Json;

namespace belreren.Classes
{
    public class Account
    {

        public string Name { set; get; } //only key
        public string Poster { set; get; }
        public string Address { set; get; }
        public string Mac { set; get; }
        public string Username { set; get; }
        public string Password { set; get; }

        /// <summary>
        /// These identity and network settings are plain strings with no checks here, so any of
        /// them may be null.
        /// </summary>
        public string SerialNumber { get; set; }
        public string DeviceID { get; set; }
        public string DeviceID2 { get; set; }
        public string Firmware { get; set; }
        public string StbModel { get; set; }
        public string TimeZone { get; set; }
        public string UserAgent { get; set; }
        public string PlayerUserAgent { get; set; }
        public string HttpProxy { get; set; }
        public string RequestMethod { get; set; }

    }
}
