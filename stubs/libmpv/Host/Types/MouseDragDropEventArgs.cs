// Stand-in for libmpv's drag-and-drop event data from the video view, written from the callers.
using System;
using System.Windows;

namespace libmpv.Host.Types
{
    public class MouseDragDropEventArgs : EventArgs
    {
        public MouseDragDropEventArgs(IDataObject data)
        {
            Data = data;
        }

        public IDataObject Data { get; }

        /// <summary>The dropped files, or null when no files were dropped.</summary>
        public string[] Files => Data != null && Data.GetDataPresent(DataFormats.FileDrop) ? Data.GetData(DataFormats.FileDrop) as string[] : null;
    }
}
