namespace belreren.Pages.Other {
public class PleaseWait : System.Windows.Controls.Page { public System.Windows.Controls.Button CancelButton; public bool IsArcsActive {get;set;} public event System.Windows.RoutedEventHandler CancelClick; }
public class LibraryPage : System.Windows.Controls.Page { public LibraryPage(bool a, bool b){} public static void RefreshCurrentPage(){} }
public class SettingsPage : System.Windows.Controls.Page { public string ThemeSelectedItem {get;set;} }
public class AboutView : System.Windows.Controls.Page { public AboutView(string v){} }
}
