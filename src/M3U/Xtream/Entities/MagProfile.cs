/*
 * Profile reply with message texts and nullable id and status, so an absent value stays null
 * instead of zero.
 */
using System;

namespace belreren.M3U.Xtream.Entities
{
    public class MagProfile
    {

        public MagProfile()
        {
        }

        public string block_msg { get; set; }

        public string msg { get; set; }

        public Nullable<int> id { get; set; }

        public Nullable<int> status { get; set; }
    }
}
