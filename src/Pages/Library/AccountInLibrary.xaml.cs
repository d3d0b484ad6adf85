/*
 * Code-behind for a WPF tile that shows one Account in a library view. The constructor keeps the
 * account, copies its name into the bound AccountName, and hooks hover handlers that slide a
 * details border open or shut while XAML storyboards fade the image. Clicks on the icons and the
 * grid are passed on as account events, and size changes rescale the inner elements to fit the
 * tile.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using belreren.Classes;
using belreren.Events;

namespace belreren.Pages.Library
{
    public partial class AccountInLibrary : INotifyPropertyChanged
    {
        private Storyboard _opacityDownAccount;
        private Storyboard _opacityUp;


        public event AccountEventHandler OnRemoveClick;
        public event AccountEventHandler OnEditClick;
        public event AccountEventHandler OnShowPlayerClick;


        private string _accountName;
        private ImageSource _accountPoster;
        private Account _acc;

        public AccountInLibrary() : this(null)
        {
        }

        /// <summary>
        /// With a null account, the storyboards and hover handlers are never set up, so the tile
        /// stays static and _acc stays null.
        /// </summary>
        public AccountInLibrary(Account account)
        {
            InitializeComponent();
            if (account != null)
            {
                // FindResource throws if either key is missing, so both storyboards must exist in
                // the control's XAML resources.
                _opacityDownAccount = (Storyboard) FindResource("OpacityDownAccount");
                _opacityUp = (Storyboard) FindResource("OpacityUp");
                _acc = account;
                AccountName = account.Name;
                GridBox.MouseEnter += (s, ev) =>
                {
                    Show();
                    _opacityDownAccount.Begin(AccImage);
                };
                GridBox.MouseLeave += (s, ev) =>
                {
                    Hide();
                    _opacityUp.Begin(AccImage);
                };
            }
        }

        public string AccountName
        {
            get => _accountName;
            set
            {
                _accountName = value;
                RaisePropertyChanged("AccountName");
            }
        }


        public Account Acc
        {
            get => _acc;
            set => _acc = value;
        }


        /// <summary>
        /// Shows the poster image when a source is set and the fallback path icon when it is null,
        /// so exactly one of the two is visible.
        /// </summary>
        public ImageSource AccountPoster
        {
            get => _accountPoster;
            set
            {
                _accountPoster = value;
                if (_accountPoster != null)
                {
                    PathAccount.Visibility = Visibility.Hidden;
                    PosterImage.Visibility = Visibility.Visible;
                }
                else
                {
                    PosterImage.Visibility = Visibility.Hidden;
                    PathAccount.Visibility = Visibility.Visible;
                }

                RaisePropertyChanged(nameof(AccountPoster));
            }
        }

        private void Show()
        {
            // Grows the details border to a fifth of the tile's Height, e.g. 50 for a 250-high
            // tile, easing in and out over 500 ms.
            var animation = new DoubleAnimation(Height / 5, new Duration(System.TimeSpan.FromMilliseconds(500)))
            {
                AccelerationRatio = 0.5,
                DecelerationRatio = 0.5,
            };
            DetailsBorder.BeginAnimation(HeightProperty, animation);
        }

        private void Hide()
        {
            // Collapses the border back to 0 faster than it opened; starting a new animation on
            // the same property replaces a running Show.
            var animation = new DoubleAnimation(0, new Duration(System.TimeSpan.FromMilliseconds(200)))
            {
                AccelerationRatio = 0.5,
                DecelerationRatio = 0.5,
            };
            DetailsBorder.BeginAnimation(HeightProperty, animation);
        }

        private void AccountInLibrary_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Sizes derive from the new width or height, e.g. a 300-wide tile gets a 200x200
            // account path, font size 30 and a 75 right margin on the edit icon.
            var newSize = e.NewSize;
            PathAccount.Width = newSize.Width / 1.5;
            PathAccount.Height = newSize.Width / 1.5;
            BlockName.FontSize = newSize.Width / 10;
            RemoveIcon.Height = newSize.Height / 5;
            EditIcon.Height = newSize.Height / 5;
            EditIcon.Margin = new Thickness(0, 0, newSize.Width / 4, 0);
            RemovePath.Height = newSize.Height / 9;
            RemovePath.Width = newSize.Width / 6.5;
            EditPath.Height = newSize.Height / 9;
            EditPath.Width = newSize.Width / 8.3;
        }

        private void RemoveIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // sender is the clicked icon, not this tile; the tile travels in the event args so a
            // listener can remove or edit it.
            OnRemoveClick?.Invoke(sender, new AccountEventArgs(_acc, this));
        }

        private void EditIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnEditClick?.Invoke(sender, new AccountEventArgs(_acc, this));
        }

        private void GridAccount_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unlike remove and edit, no tile is passed here, only the account.
            OnShowPlayerClick?.Invoke(sender, new AccountEventArgs(_acc, null));
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override string ToString()
        {
            return _acc.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
