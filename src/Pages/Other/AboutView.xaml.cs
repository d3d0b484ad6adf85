using System.Windows.Controls;
using belreren.Classes;

namespace belreren.Pages.Other
{
    /// <summary>
    /// The program's name and version.
    /// </summary>
    public partial class AboutView : Page
    {
        public AboutView(string version)
        {
            InitializeComponent();
            ProductText.Text = Constants.ProductName;
            VersionText.Text = "Version " + version;
        }
    }
}
