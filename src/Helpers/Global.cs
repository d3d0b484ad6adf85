using System.Windows.Input;
using belreren.Controls.OpenDialog;

namespace belreren.Helpers
{
	/// <summary>
	/// Window-wide key handlers.
	/// </summary>
	public sealed class Global
	{
		public static Global Instance { get; } = new Global();

		/// <summary>Esc answers the PIN dialog shown on MainWindow as its Cancel button does.</summary>
		public void EscCancelPinDialog(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape && MainWindow.Instance.PinDialog.Content is PinDialog pinDialog)
			{
				pinDialog.Cancel_OnClick(sender, e);
			}
		}
	}
}
