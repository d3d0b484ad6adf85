// Stand-in for the libthemes theme library's FileDragDropBehavior and FilesDroppedEventArgs:
// written from this program's callers (LocalPlayer's FileDragDropBehavior_OnFilesDropped).
using System;
using System.Windows;

namespace libthemes.Interactivity
{
    public class FilesDroppedEventArgs : EventArgs
    {
        public FilesDroppedEventArgs(string[] files)
        {
            Files = files;
        }

        public string[] Files { get; }
    }

    public class FileDragDropBehavior : Behavior
    {
        public event EventHandler<FilesDroppedEventArgs> FilesDropped;

        protected override void OnAttached()
        {
            AssociatedObject.AllowDrop = true;
            AssociatedObject.DragOver += OnDragOver;
            AssociatedObject.Drop += OnDrop;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.DragOver -= OnDragOver;
            AssociatedObject.Drop -= OnDrop;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null)
                return;
            e.Handled = true;
            FilesDropped?.Invoke(this, new FilesDroppedEventArgs(files));
        }
    }
}
