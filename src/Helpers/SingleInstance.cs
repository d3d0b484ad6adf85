using System.Threading;

namespace belreren.Helpers
{
	public static class SingleInstance
	{
		private static Mutex _instanceMutex;

		/// <summary>True for the first copy of the program; a second copy gets false and exits.</summary>
		public static bool IsSingleInstance()
		{
			_instanceMutex = new Mutex(true, @"Local\BifElevator.SingleInstance", out bool createdNew);
			return createdNew;
		}
	}
}
