using System;
using System.Net.Sockets;
using AppKit;
using Foundation;

namespace Subtitles
{
	public static class Alerts
	{
		public static nint ShowAlert (
			string aa,
			string ab,
			NSWindow ac)
		{
			return ShowAlertSheet (aa, ab, NSAlertStyle.Warning, ac);
		}

		/// <summary>
		/// Offline failures get a single short message; any other failure names the OpenSubtitles
		/// service and suggests retrying.
		/// </summary>
		public static nint ShowConnectionError (Exception aa, NSWindow ab)
		{
			string ac = string.Empty;
			string ad = string.Empty;
			if (IsOfflineError (aa)) {
				ac = Localizer.Localize ("The Internet connection appears to be offline");
			}
			if (string.IsNullOrEmpty (ac)) {
				ac = string.Format (Localizer.Localize ("Could not connect to {0}"), "OpenSubtitles");
				ad = string.Format (Localizer.Localize ("Could not connect to {0}. Please, try again in a few minutes."), "OpenSubtitles");
			}
			return ShowAlertSheet (ac, ad, NSAlertStyle.Critical, ab);
		}

		public static nint ShowAlertSheet (
			string aa,
			string ab,
			NSAlertStyle ac,
			NSWindow ad)
		{
			NSAlert ae = new NSAlert ();
			ae.AlertStyle = ac;
			ae.MessageText = aa;
			ae.InformativeText = ab;
			return ae.RunSheetModal (ad);
		}

		/// <summary>
		/// Checks the inner exception for network-down, unreachable or DNS failure, and then the
		/// outer one for DNS failure only.
		/// </summary>
		public static bool IsOfflineError (Exception aa)
		{
			if (aa.InnerException != null) {
				SocketException ab = aa.InnerException as SocketException;
				if (ab != null) {
					if (ab.SocketErrorCode == SocketError.NetworkDown || ab.SocketErrorCode == SocketError.NetworkUnreachable) {
						return true;
					}
				}
				if (IsNameResolutionFailure (aa.InnerException)) {
					return true;
				}
			}
			if (IsNameResolutionFailure (aa)) {
				return true;
			}
			return false;
		}

		public static bool IsNameResolutionFailure (Exception aa)
		{
			System.Net.WebException ab = aa as System.Net.WebException;
			return ab != null && ab.Status == System.Net.WebExceptionStatus.NameResolutionFailure;
		}
	}
}
