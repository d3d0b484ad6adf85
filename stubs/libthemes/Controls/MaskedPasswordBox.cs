// Stand-in for the libthemes theme library's MaskedPasswordBox: written from this program's callers.
using System.Windows.Controls;

namespace libthemes.Controls
{
    public class MaskedPasswordBox : UserControl
    {
        private readonly PasswordBox _box = new PasswordBox();

        public MaskedPasswordBox()
        {
            Content = _box;
        }

        public string Text
        {
            get { return _box.Password; }
            set { _box.Password = value ?? string.Empty; }
        }

        public string Password
        {
            get { return _box.Password; }
            set { _box.Password = value ?? string.Empty; }
        }
    }
}
