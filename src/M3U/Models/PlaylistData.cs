/*
 * Two data holders: PlaylistData bundles a load result with its message, entry list, VOD and
 * series categories, favorites, portal type and account info, and PlayEntry pairs a stream link
 * with its EPG items.
 */
using System.Collections;
using System.Collections.Generic;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U.Models
{
    public class PlaylistData
    {
        /// <summary>
        /// Stores each argument as given without checks; the lists are untyped IList and a null is
        /// kept as null.
        /// </summary>
        public PlaylistData(string msg, IList entry, IList vodCategories, IList seriesCategories, IList favoriteEntry,
            PortalType type, MagUserInfo accountInfo)
        {
            Msg = msg;
            Entry = entry;
            VodCategories = vodCategories;
            SeriesCategories = seriesCategories;
            FavoriteEntry = favoriteEntry;
            EntryType = type;
            AccountInfo = accountInfo;
        }

        public string Msg { get; set; }
        public IList Entry { get; set; }
        public IList VodCategories { get; set; }
        public IList SeriesCategories { get; set; }
        public IList FavoriteEntry { get; set; }
        public PortalType EntryType { get; set; }
        public MagUserInfo AccountInfo { get; set; }
    }

    public class PlayEntry
    {
        public PlayEntry(string link, IList<MagEpgItem> epg)
        {
            Link = link;
            Epg = epg;
        }

        public string Link { get; }

        public IList<MagEpgItem> Epg { get; }

        /// <summary>
        /// Linear scan that returns the first EPG item the predicate accepts. Returns null when Epg
        /// or the predicate is null, or when nothing matches.
        /// </summary>
        public MagEpgItem EpgFirstOrDefault(System.Func<MagEpgItem, bool> predicate)
        {
            if (Epg == null || predicate == null) return null;

            for (int i = 0; i < Epg.Count; i++)
            {
                MagEpgItem item = Epg[i];
                if (predicate(item)) return item;
            }

            return null;
        }
    }
}
