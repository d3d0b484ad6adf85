/*
 * Carries a page title, a handler for search-box text changes and a button element.
 */
using System.Windows;
using System.Windows.Controls;

namespace belreren.Classes
{
    public class PageCustomization
    {
        public string MainTitle { set; get; }

        public TextChangedEventHandler SearchBarEvent { set; get; }

        public FrameworkElement Buttons { set; get; }
    }
}
