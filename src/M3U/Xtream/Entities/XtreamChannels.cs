using System;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using libmpv.Extensions;
using belreren.Helpers;

namespace belreren.M3U.Xtream.Entities
{
    public class XtreamChannels
    {
        public XtreamChannels()
        {
        }

        public string name { get; set; }
        public string stream_id { get; set; }
        public string stream_type { get; set; }
        public string stream_icon { get; set; }
        public string epg_channel_id { get; set; }
        public string category_id { get; set; }
        public string category_name { get; set; }
        public string container_extension { get; set; }

        public string channel_id => stream_id;

        public ImageSource GetIcon(double size) => GetIcon(stream_icon, size);

        /// <summary>
        /// The part of the stream address that the portal's BuildStreamUrl completes:
        /// the stream id, with the file extension for films.
        /// </summary>
        public string GetStreamUrl(IPlaylistPortal portal, string streamId)
        {
            return container_extension.Any()
                ? streamId + "." + container_extension
                : streamId;
        }

        /// <summary>
        /// The icon at the given height, made on the UI thread so a list row can bind it;
        /// it is downloaded when the list first shows it.
        /// </summary>
        internal static ImageSource GetIcon(string url, double size)
        {
            if (!url.IsHttp())
                return null;
            return DispatcherHelper.InvokeSynchronouslyOnUI<ImageSource>(() =>
            {
                try
                {
                    var icon = new BitmapImage();
                    icon.BeginInit();
                    icon.CreateOptions = BitmapCreateOptions.DelayCreation;
                    icon.UriSource = new Uri(url);
                    icon.DecodePixelHeight = (int)size;
                    icon.EndInit();
                    return icon;
                }
                catch
                {
                }
                return null;
            }, DispatcherPriority.Send);
        }
    }
}
