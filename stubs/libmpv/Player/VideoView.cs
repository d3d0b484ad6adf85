// Stand-in for libmpv's video view (the page's Videoview): a black area that shows no video and
// passes its mouse, key and drop input on as the Video* events.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using libmpv.Host.Types;

namespace libmpv.Player
{
    public class VideoView : Border
    {
        public VideoView()
        {
            Background = Brushes.Black;
            Focusable = true;
            AllowDrop = true;
        }

        public IMpvPlayer Player { get; set; }

        public event EventHandler<MouseStateEventArgs> VideoMouseDown;
        public event EventHandler<MouseStateEventArgs> VideoMouseUp;
        public event EventHandler<MouseStateEventArgs> VideoMouseMove;
        public event EventHandler VideoMouseLeave;
        public event EventHandler<MouseWheelDeltaEventArgs> VideoMouseWheel;
        public event KeyEventHandler VideoPreviewKeyDown;
        public event EventHandler<MouseDragDropEventArgs> VideoDragDrop;

        /// <summary>Hides the mouse pointer over the view until the mouse moves.</summary>
        public void HideCursor()
        {
            Cursor = Cursors.None;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            e.Handled |= Raise(VideoMouseDown, e.ChangedButton, e.ClickCount, e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            e.Handled |= Raise(VideoMouseUp, e.ChangedButton, e.ClickCount, e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor = null;
            Raise(VideoMouseMove, null, 0, e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VideoMouseLeave?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            VideoMouseWheel?.Invoke(this, new MouseWheelDeltaEventArgs(e.Delta));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            VideoPreviewKeyDown?.Invoke(this, e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            VideoDragDrop?.Invoke(this, new MouseDragDropEventArgs(e.Data));
        }

        private bool Raise(EventHandler<MouseStateEventArgs> handler, MouseButton? button, int clickCount, MouseEventArgs e)
        {
            if (handler == null) return false;
            var args = new MouseStateEventArgs(button, clickCount, e.GetPosition(this));
            handler(this, args);
            return args.Handled;
        }
    }
}
