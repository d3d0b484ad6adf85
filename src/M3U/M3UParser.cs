using belreren.M3U.Models;
using libmpv.Extensions;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace belreren.M3U
{
    public class M3UParser
    {
        // Film files (the endings Constants.DropFormats lists): such URLs are films, the rest live streams.
        private static readonly string[] FilmExtensions = { ".mkv", ".mp4", ".avi" };

        public M3UParser()
        {
        }

        /// <summary>
        /// Reads an #EXTM3U playlist (UTF-8): each #EXTINF line and the URL line after it make one entry;
        /// a URL without #EXTINF is titled by its file name.
        /// </summary>
        public List<M3UEntry> ParseByStream(Stream stream)
        {
            var entries = new List<M3UEntry>();
            var logoSize = MainWindow.ConfigMng.Instance.LogoSize;
            var logoVisible = MainWindow.ConfigMng.Instance.IsLogo ? Visibility.Visible : Visibility.Collapsed;

            using (var reader = new StreamReader(stream, Encoding.UTF8, true))
            {
                Dictionary<string, string> attributes = null;
                string title = null;
                string group = null;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.TrimFast();
                    if (line.IsNullOrEmpty())
                        continue;

                    if (line.StartsWithIgnoreCase("#EXTINF:"))
                    {
                        attributes = ParseAttributes(line, out title);
                        continue;
                    }

                    if (line.StartsWithIgnoreCase("#EXTGRP:"))
                    {
                        group = line.UnsafeSubstring(8).TrimFast();
                        continue;
                    }

                    if (line.FirstOrDefault() == '#')
                        continue;

                    attributes ??= new Dictionary<string, string>();
                    attributes.TryGetValue("tvg-name", out var name);
                    attributes.TryGetValue("tvg-logo", out var logo);
                    attributes.TryGetValue("tvg-id", out var id);
                    if (!attributes.TryGetValue("group-title", out var genre) || genre.IsNullOrEmpty())
                        genre = group;
                    if (title.IsNullOrEmpty())
                        title = name.Any() ? name : line.SafeNameWithoutExtension();

                    entries.Add(new M3UEntry
                    {
                        Index = entries.Count + 1,
                        Title = title.Any() ? title : line,
                        Url = line,
                        LogoUrl = logo,
                        LogoSize = logoSize,
                        Logo = null,
                        LogoVisible = logoVisible,
                        Id = id,
                        Series = null,
                        StreamType = null,
                        Description = null,
                        GenreId = genre,
                        UseHttpTmpLink = 0,
                        UrlType = FilmExtensions.AnyEnumerable(line.EndWithIgnoreCase) ? UrlTypeEnum.Vod : UrlTypeEnum.Live
                    });

                    attributes = null;
                    title = null;
                    group = null;
                }
            }

            return entries;
        }

        // #EXTINF:-1 key="value" key2="value 2",Title: the title follows the first comma outside quotes.
        private static Dictionary<string, string> ParseAttributes(string line, out string title)
        {
            var attributes = new Dictionary<string, string>();
            title = null;
            var i = line.IndexOf(':') + 1;
            var quoted = false;
            var keyStart = -1;
            var valueStart = -1;
            string key = null;
            for (; i < line.Length; i++)
            {
                var c = line[i];
                if (c == '"')
                {
                    if (!quoted)
                    {
                        valueStart = i + 1;
                    }
                    else if (key != null)
                    {
                        attributes[key.ToLowerInvariant()] = line.Substring(valueStart, i - valueStart).TrimFast();
                        key = null;
                    }
                    quoted = !quoted;
                }
                else if (!quoted)
                {
                    if (key != null && (c == ',' || c == ' '))
                    {
                        attributes[key.ToLowerInvariant()] = line.Substring(valueStart, i - valueStart);
                        key = null;
                    }
                    if (c == ',')
                    {
                        title = line.UnsafeSubstring(i + 1).TrimFast();
                        break;
                    }
                    if (c == '=' && keyStart != -1)
                    {
                        key = line.Substring(keyStart, i - keyStart).TrimFast();
                        keyStart = -1;
                        valueStart = i + 1;
                    }
                    else if (c == ' ')
                    {
                        keyStart = -1;
                    }
                    else if (keyStart == -1 && key == null)
                    {
                        keyStart = i;
                    }
                }
            }
            return attributes;
        }
    }
}
