using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace belreren.Helpers
{
	/// <summary>
	/// Calls into Windows for what WPF does not offer.
	/// </summary>
	public static class SysCommands
	{
		private const uint EsContinuous = 0x80000000;
		private const uint EsSystemRequired = 0x00000001;
		private const uint EsDisplayRequired = 0x00000002;
		private const int WmNcLButtonDown = 0x00A1;
		private const int HtCaption = 0x2;

		[DllImport("kernel32.dll")]
		private static extern uint SetThreadExecutionState(uint esFlags);

		[DllImport("user32.dll")]
		private static extern bool ReleaseCapture();

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// true lets the screen saver and sleep run again; false keeps the display on (while playing).
		/// The state belongs to the calling thread: call both from the UI thread.
		/// </summary>
		public static void ToggleScreenSaver(bool enable)
		{
			SetThreadExecutionState(enable ? EsContinuous : EsContinuous | EsSystemRequired | EsDisplayRequired);
		}

		/// <summary>
		/// Starts moving the window as if its caption were dragged from the given screen point
		/// (the video surface takes the mouse, so WPF's DragMove cannot).
		/// </summary>
		public static void CaptionDragMove(Window window, Point screenPoint)
		{
			var handle = new WindowInteropHelper(window).Handle;
			var lParam = ((int)screenPoint.Y << 16) | ((int)screenPoint.X & 0xFFFF);
			ReleaseCapture();
			SendMessage(handle, WmNcLButtonDown, (IntPtr)HtCaption, (IntPtr)lParam);
		}
	}
}
