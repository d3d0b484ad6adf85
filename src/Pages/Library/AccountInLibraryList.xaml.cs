using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using belreren.Classes;
using belreren.Events;

namespace belreren.Pages.Library
{
    public partial class AccountInLibraryList : INotifyPropertyChanged
    {
        private string _accountName;
        private ImageSource _accountPoster;
        private Account _acc;

        public event AccountEventHandler OnRemoveClick;
        public event AccountEventHandler OnEditClick;
        public event AccountEventHandler OnShowPlayerClick;

        /// <summary>
        /// This constructor takes no account, so the caller must assign Acc and AccountName;
        /// ToString reads _acc.Name.
        /// </summary>
        public AccountInLibraryList()
        {
            InitializeComponent();
        }

        public Account Acc
        {
            get => _acc;
            set => _acc = value;
        }

        public ImageSource AccountPoster
        {
            get => _accountPoster;
            set
            {
                _accountPoster = value;
                // A non-null poster shows the image and hides the placeholder path; null does the
                // reverse. Hidden keeps both in the layout.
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

        public string AccountName
        {
            get => _accountName;
            set
            {
                _accountName = value;
                RaisePropertyChanged(nameof(AccountName));
            }
        }

        private void RemoveIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnRemoveClick?.Invoke(sender, new AccountEventArgs(_acc, this));
        }

        private void EditIcon_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnEditClick?.Invoke(sender, new AccountEventArgs(_acc, this));
        }

        private void GridLeft_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only show-player passes null as the control; remove and edit pass this row.
            OnShowPlayerClick?.Invoke(sender, new AccountEventArgs(_acc, null));
        }

        public override string ToString()
        {
            return _acc.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The local copy keeps a handler removed after the null check from being invoked as
            // null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
