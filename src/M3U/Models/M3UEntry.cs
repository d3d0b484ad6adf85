/*
 * Holds one playlist channel or video item for display, combining parsed M3U fields (title, URL,
 * logo) with portal fields such as stream type, series numbers and genre. Index, Logo,
 * FavoriteVisibility and IsFavorite raise change notifications through NotifyPropertyBase so bound
 * views update. The remaining auto-properties do not notify. Clone copies every property into a
 * new entry.
 */
using belreren.Notify;
using belreren.M3U.Xtream.Entities;
using System.Windows;
using System.Windows.Media;
using libmpv.Extensions;
using ConstantsResources = belreren.Classes.Constants;
using System;

namespace belreren.M3U.Models
{
    public class M3UEntry : NotifyPropertyBase
    {
        private int _index;
        private ImageSource _logo;
        private bool _isFavorite;
        /// <summary>
        /// Starts collapsed, so the favorite marker stays hidden until something sets it otherwise.
        /// </summary>
        private Visibility _favoriteVisibility = Visibility.Collapsed;

        public M3UEntry()
        {
        }

        public int Index
        {
            // Notifies on every assignment, even when the value is unchanged, unlike
            // FavoriteVisibility and IsFavorite.
            set
            {
                _index = value;
                OnPropertyRaised("Index");
            }
            get => _index;
        }

        public string Title { get; set; }
        public string Url { get; set; }

        public string LogoUrl { get; set; }

        public string Id { get; set; }
        public string StreamType { get; set; }
        public int UseHttpTmpLink { get; set; }
        public int HasFiles { get; set; }
        public string Description { get; set; }
        public int[] Series { get; set; }
        public string GenreId { get; set; }

        public double LogoSize { get; set; }

        public ImageSource Logo
        {
            get => _logo;
            set
            {
                _logo = value;
                OnPropertyRaised("Logo");
            }
        }

        public Visibility LogoVisible { get; set; }

        public UrlTypeEnum UrlType { get; set; }

        public Visibility FavoriteVisibility
        {
            get => _favoriteVisibility;
            set
            {
                // Returns early on an unchanged value, so no redundant notification is raised.
                if (value == _favoriteVisibility) return;
                _favoriteVisibility = value;
                OnPropertyRaised("FavoriteVisibility");
            }
        }

        public bool IsFavorite
        {
            get => _isFavorite;
            set
            {
                if (value == _isFavorite) return;
                _isFavorite = value;
                OnPropertyRaised("IsFavorite");
            }
        }

        /// <summary>
        /// Shallow copy: the Series array and the Logo image are shared with the source entry, so
        /// changing an element of Series shows in both.
        /// </summary>
        public M3UEntry Clone()
        {
            return new M3UEntry
            {
                Index = Index,
                Title = Title,
                Url = Url,
                LogoUrl = LogoUrl,
                LogoSize = LogoSize,
                Logo = Logo,
                LogoVisible = LogoVisible,
                Id = Id,
                StreamType = StreamType,
                UseHttpTmpLink = UseHttpTmpLink,
                HasFiles = HasFiles,
                Description = Description,
                Series = Series,
                GenreId = GenreId,
                UrlType = UrlType,                
                FavoriteVisibility = FavoriteVisibility,
                IsFavorite = IsFavorite,
            };
        }

        public override string ToString()
        {
            // Joins a line break, the TrackInformation constant, Title and Url, in that order,
            // through StringConcat.
            return StringExtensions.StringConcat(new[] { StringExtensions.NewLine, ConstantsResources.TrackInformation, Title, Url });
        }
    }
}
