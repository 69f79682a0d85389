/*
 * Shows warning and error alerts as sheets on a window, all through ShowAlertSheet, which returns
 * the response of the button that closed the sheet. ShowConnectionError asks IsOfflineError
 * whether the exception means no connection and chooses its text from the answer.
 */
using System;
using System.Net.Sockets;
using AppKit;
using Foundation;

namespace Subtitles
{
	public static class Alerts
	{
		public static nint ShowAlert (
			string messageText,
			string informativeText,
			NSWindow window)
		{
			return ShowAlertSheet (messageText, informativeText, NSAlertStyle.Warning, window);
		}

		/// <summary>
		/// Offline failures get a single short message; any other failure names the OpenSubtitles
		/// service and suggests retrying.
		/// </summary>
		public static nint ShowConnectionError (Exception error, NSWindow window)
		{
			string messageText = string.Empty;
			string informativeText = string.Empty;
			if (IsOfflineError (error)) {
				messageText = Localizer.Localize ("The Internet connection appears to be offline");
			}
			// The message is still empty only when the error was not judged offline, so the
			// offline alert has no informative text.
			if (string.IsNullOrEmpty (messageText)) {
				messageText = string.Format (Localizer.Localize ("Could not connect to {0}"), "OpenSubtitles");
				informativeText = string.Format (Localizer.Localize ("Could not connect to {0}. Please, try again in a few minutes."), "OpenSubtitles");
			}
			return ShowAlertSheet (messageText, informativeText, NSAlertStyle.Critical, window);
		}

		public static nint ShowAlertSheet (
			string messageText,
			string informativeText,
			NSAlertStyle style,
			NSWindow window)
		{
			NSAlert alert = new NSAlert ();
			alert.AlertStyle = style;
			alert.MessageText = messageText;
			alert.InformativeText = informativeText;
			// Returns the sheet's modal response once the user dismisses it.
			return alert.RunSheetModal (window);
		}

		/// <summary>
		/// Checks the inner exception for network-down, unreachable or DNS failure, and then the
		/// outer one for DNS failure only.
		/// </summary>
		public static bool IsOfflineError (Exception error)
		{
			// Only one level of InnerException is examined; a socket error nested deeper is not
			// seen.
			if (error.InnerException != null) {
				SocketException socketError = error.InnerException as SocketException;
				if (socketError != null) {
					if (socketError.SocketErrorCode == SocketError.NetworkDown || socketError.SocketErrorCode == SocketError.NetworkUnreachable) {
						return true;
					}
				}
				if (IsNameResolutionFailure (error.InnerException)) {
					return true;
				}
			}
			// A name-resolution failure counts at either level, but the socket codes count only on
			// the inner exception.
			if (IsNameResolutionFailure (error)) {
				return true;
			}
			return false;
		}

		public static bool IsNameResolutionFailure (Exception error)
		{
			System.Net.WebException webError = error as System.Net.WebException;
			// Any exception that is not a WebException yields false.
			return webError != null && webError.Status == System.Net.WebExceptionStatus.NameResolutionFailure;
		}
	}
}
