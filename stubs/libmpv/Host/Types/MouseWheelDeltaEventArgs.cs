// Stand-in for libmpv's mouse wheel event data from the video view, written from the callers.
using System;

namespace libmpv.Host.Types
{
    public class MouseWheelDeltaEventArgs : EventArgs
    {
        public MouseWheelDeltaEventArgs(int delta)
        {
            Delta = delta;
        }

        public int Delta { get; }
    }
}
