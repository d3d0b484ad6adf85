namespace belreren.CustomThemes
{
	public static class CustomWindow
	{
		/// <summary>Closes the main window, and with it the program (its Closing handler saves the settings).</summary>
		public static void ExitWindow()
		{
			MainWindow.Instance?.Close();
		}
	}
}
