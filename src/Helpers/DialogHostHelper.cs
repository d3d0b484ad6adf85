using System.Threading.Tasks;
using belreren.Controls.MessageBox;

namespace belreren.Helpers
{
	public static class DialogHostHelper
	{
		/// <summary>Shows a playback error over the window; false when the user chooses to leave the player.</summary>
		public static async Task<bool> ShowPlaybackErrorDialog(string message)
		{
			var result = await MessageBox.ShowAsync(null, message + "\n\nStay in the player?", "Playback error", MsgBoxButtons.YesNoCancel);
			return result != MsgBoxResult.No;
		}
	}
}
