/*
 * Runs actions on one cached UI dispatcher, taken from whichever thread first calls a member or
 * Initialize. The Check variants run the action inline when already on that thread, and otherwise
 * queue it or block on it. The other methods always go through the dispatcher: BeginInvoke and
 * InvokeAsync return at once, while Invoke waits for completion. Reset clears the cache so the
 * next call captures a dispatcher again.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace belreren.Helpers
{
	public static class DispatcherHelper
	{
		#region Property

		public static Dispatcher UIDispatcher { get; private set; }

		#endregion

		#region Private Method

		/// <summary>
		/// CurrentDispatcher belongs to the calling thread, so the first caller must be the UI
		/// thread.
		/// </summary>
		private static void CheckUiDispatcher()
		{
			if (UIDispatcher == null)
			{
				UIDispatcher = Dispatcher.CurrentDispatcher;
			}
		}

		#endregion

		#region Public Method

		public static void CheckBeginInvokeOnUI(Action action)
		{
			CheckUiDispatcher();
			if (UIDispatcher.CheckAccess())
			{
				action.Invoke();
			}
			else
			{
				UIDispatcher.BeginInvoke(action);
			}
		}

		public static void BeginInvokeOnUI(Action action, DispatcherPriority priority, CancellationToken ct)
		{
			CheckUiDispatcher();
			// The returned operation is dropped, and a token cancelled before the action starts
			// keeps it from running.
			UIDispatcher.InvokeAsync(action, priority, ct);
		}

		public static DispatcherOperation RunAsyncOnUI(Action action)
		{
			CheckUiDispatcher();
			return UIDispatcher.BeginInvoke(action, DispatcherPriority.Send);
		}

		public static DispatcherOperation RunAsyncOnUI(Action action, DispatcherPriority priority)
		{
			CheckUiDispatcher();
			return UIDispatcher.BeginInvoke(action, priority);
		}

		public static void CheckInvokeOnUI(Action action)
		{
			CheckUiDispatcher();
			if (UIDispatcher.CheckAccess())
			{
				action.Invoke();
			}
			else
			{
				UIDispatcher.Invoke(action);
			}
		}

		public static void InvokeOnUI(Action action)
		{
			CheckUiDispatcher();
			UIDispatcher.Invoke(action);
		}

		public static void InvokeOnUI(Action action, DispatcherPriority priority)
		{
			CheckUiDispatcher();
			UIDispatcher.Invoke(action, priority, CancellationToken.None);
		}

		public static void InvokeOnUI(Action action, CancellationToken ct)
		{
			CheckUiDispatcher();
			UIDispatcher.Invoke(action, DispatcherPriority.Send, ct);
		}

		public static void InvokeOnUI(Action action, DispatcherPriority priority, CancellationToken ct)
		{
			CheckUiDispatcher();
			UIDispatcher.Invoke(action, priority, ct);
		}

		public static T InvokeSynchronouslyOnUI<T>(Func<T> callback, DispatcherPriority priority)
		{
			CheckUiDispatcher();
			return UIDispatcher.CheckAccess() ? callback() : UIDispatcher.Invoke(callback, priority);
		}

		public static void Initialize()
		{
			// A captured dispatcher is kept while its thread is alive; otherwise the calling
			// thread's dispatcher is taken.
			if (UIDispatcher != null && UIDispatcher.Thread.IsAlive)
			{
				return;
			}

			UIDispatcher = Dispatcher.CurrentDispatcher;
		}

		public static void Reset()
		{
			UIDispatcher = null;
		}

		#endregion
	}
}
