// Stand-in for libmpv's mouse event data from the video view, written from the callers.
using System;
using System.Windows;
using System.Windows.Input;

namespace libmpv.Host.Types
{
    public class MouseStateEventArgs : EventArgs
    {
        public MouseStateEventArgs(MouseButton? button, int clickCount, Point position)
        {
            Button = button;
            ClickCount = clickCount;
            Position = position;
        }

        /// <summary>The button pressed or released; null for a move.</summary>
        public MouseButton? Button { get; }
        public int ClickCount { get; }

        /// <summary>Relative to the video view.</summary>
        public Point Position { get; }
        public bool Handled { get; set; }
    }
}
