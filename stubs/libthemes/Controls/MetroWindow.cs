// Stand-in for the libthemes theme library's MetroWindow: written from this program's callers.
using System.Windows;

namespace libthemes.Controls
{
    public class MetroWindow : Window
    {
        private bool _isAlwaysOnTop;
        private bool _isFullscreen;
        private bool _isPiP;
        private WindowStyle _savedStyle;
        private ResizeMode _savedResizeMode;
        private WindowState _savedState;
        private Rect _savedBounds;

        public bool IsAlwaysOnTop
        {
            get { return _isAlwaysOnTop; }
            set
            {
                _isAlwaysOnTop = value;
                if (!_isPiP)
                    Topmost = value;
            }
        }

        public bool IsFullscreen
        {
            get { return _isFullscreen; }
            set
            {
                if (value == _isFullscreen)
                    return;
                if (value)
                {
                    IsPiPChanged = false;
                    SaveFrame();
                    WindowState = WindowState.Normal;
                    WindowStyle = WindowStyle.None;
                    ResizeMode = ResizeMode.NoResize;
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    RestoreFrame();
                }
                _isFullscreen = value;
            }
        }

        public bool IsPiPChanged
        {
            get { return _isPiP; }
            set
            {
                if (value == _isPiP)
                    return;
                if (value)
                {
                    IsFullscreen = false;
                    SaveFrame();
                    WindowState = WindowState.Normal;
                    WindowStyle = WindowStyle.None;
                    ResizeMode = ResizeMode.CanResizeWithGrip;
                    Topmost = true;
                }
                else
                {
                    RestoreFrame();
                    Topmost = _isAlwaysOnTop;
                }
                _isPiP = value;
            }
        }

        private void SaveFrame()
        {
            _savedStyle = WindowStyle;
            _savedResizeMode = ResizeMode;
            _savedState = WindowState;
            _savedBounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
        }

        private void RestoreFrame()
        {
            WindowState = WindowState.Normal;
            WindowStyle = _savedStyle;
            ResizeMode = _savedResizeMode;
            if (!_savedBounds.IsEmpty)
            {
                Left = _savedBounds.Left;
                Top = _savedBounds.Top;
                Width = _savedBounds.Width;
                Height = _savedBounds.Height;
            }
            WindowState = _savedState;
        }
    }
}
