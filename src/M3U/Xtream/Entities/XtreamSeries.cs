using System.Collections.Generic;
using System.Windows.Media;
using libmpv.Extensions;

namespace belreren.M3U.Xtream.Entities
{
    public class XtreamSeries
    {
        public XtreamSeries()
        {
        }

        public string name { get; set; }
        public string series_id { get; set; }
        public string cover { get; set; }

        public ImageSource GetIcon(double size) => XtreamChannels.GetIcon(cover, size);
    }

    public class XtreamSeriesInfo
    {
        public XtreamSeriesInfo()
        {
        }

        public Dictionary<string, List<XtreamSeriesEpisode>> episodes { get; set; }
    }

    public class XtreamSeriesEpisode
    {
        public XtreamSeriesEpisode()
        {
        }

        public string id { get; set; }
        public string title { get; set; }
        public string container_extension { get; set; }
        public XtreamEpisodeInfo info { get; set; }

        public ImageSource GetIcon(double size) => XtreamChannels.GetIcon(info?.movie_image, size);

        /// <summary>
        /// The part of the stream address that the portal's BuildStreamUrl completes:
        /// the episode id (this episode's own when none is given) and its file extension.
        /// </summary>
        public string GetStreamUrl(IPlaylistPortal portal, string streamId)
        {
            return (streamId.Any() ? streamId : id) + "." + container_extension;
        }
    }

    public class XtreamEpisodeInfo
    {
        public XtreamEpisodeInfo()
        {
        }

        public string movie_image { get; set; }
    }
}
