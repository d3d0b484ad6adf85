using System.Text.RegularExpressions;
using libmpv.Extensions;

namespace belreren.Extensions
{
	/// <summary>
	/// Checks of what the account dialogs accept.
	/// </summary>
	public static class ValidationExtensions
	{
		private static readonly Regex MacPattern = new Regex("^[0-9A-Fa-f]{2}(:[0-9A-Fa-f]{2}){5}\\z");

		/// <summary>An absolute http or https address with a host (the portal clients only speak http).</summary>
		public static bool IsValidPortal(this string value)
		{
			return value.IsValidUrl();
		}

		/// <summary>A MAC address as MAG portals take it: six hex pairs joined by ':' (00:1A:79:XX:XX:XX).</summary>
		public static bool IsValidMac(this string value)
		{
			return !value.IsNullOrEmpty() && MacPattern.IsMatch(value);
		}
	}
}
