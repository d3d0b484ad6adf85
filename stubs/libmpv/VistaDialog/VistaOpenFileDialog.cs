// Stand-in for libmpv's Vista-style open-file dialog: hands on to Microsoft.Win32.OpenFileDialog.
using System.Windows;
using Microsoft.Win32;

namespace libmpv.VistaDialog
{
    public class VistaOpenFileDialog
    {
        public string Title { get; set; }
        public bool Multiselect { get; set; }
        public bool RestoreDirectory { get; set; }
        public string Filter { get; set; }
        public string FileName { get; set; }

        public bool? ShowDialog(Window owner)
        {
            var dialog = new OpenFileDialog
            {
                Title = Title,
                Multiselect = Multiselect,
                RestoreDirectory = RestoreDirectory,
                Filter = Filter,
                FileName = FileName ?? string.Empty
            };
            var result = dialog.ShowDialog(owner);
            if (result == true) FileName = dialog.FileName;
            return result;
        }
    }
}
