// Stand-in for libmpv's player error event data, written from the callers.
using System;

namespace libmpv.Player
{
    public class MpvErrorEventArgs : EventArgs
    {
        public MpvErrorEventArgs(string error, string message, string errorDescription, ErrorMode errorMode)
        {
            Error = error;
            Message = message;
            ErrorDescription = errorDescription;
            ErrorMode = errorMode;
        }

        public string Error { get; }
        public string Message { get; }
        public string ErrorDescription { get; }
        public ErrorMode ErrorMode { get; }

        /// <summary>The whole text: message and description.</summary>
        public string Text => Message + ErrorDescription;
    }
}
