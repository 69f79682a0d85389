/*
 * Posts user notifications through NSUserNotificationCenter when IsNotificationCenterAvailable
 * allows it. Otherwise a general message falls back to an alert sheet on the key window. An
 * encoding-finished notification stores the controller's output path in UserInfo under
 * FilenameKey. When that notification is handled, ActivateEmbedWindow reads the path back, brings
 * the matching embed window to the front and activates the app.
 */
using System.Collections.Generic;
using Foundation;
using AppKit;
using App.Embedding;
using System.IO;

namespace Subtitles
{
	public static partial class Notifications
	{
		static readonly NSString FilenameKey = new NSString ("filename");

		public static void Notify (string title, string informativeText)
		{
			if (IsNotificationCenterAvailable ()) {
				NSUserNotification notification = new NSUserNotification ();
				notification.Title = title;
				notification.InformativeText = informativeText;
				NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification (notification);
			} else {
				NSWindow window = NSApplication.SharedApplication.KeyWindow;
				// The key window may be null if no window has focus.
				Alerts.ShowAlertSheet (title, informativeText, NSAlertStyle.Informational, window);
			}
		}

		/// <summary>
		/// The output file name is stored in UserInfo so a click on the notification can find its
		/// embed window again; returns false when nothing was delivered.
		/// </summary>
		public static bool NotifyEncodingFinished (EmbedWindowController controller)
		{
			if (IsNotificationCenterAvailable ()) {
				NSUserNotification notification = new NSUserNotification ();
				notification.UserInfo = NSMutableDictionary.FromObjectAndKey (new NSString (controller.OutputFilename), FilenameKey);
				notification.SetValueForKey (NSNumber.FromBoolean (true), new NSString ("_showsButtons"));
				notification.Title = Localizer.Localize ("Finished encoding");
				notification.InformativeText = Path.GetFileName (controller.OutputFilename);
				NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification (notification);
				return true;
			}
			return false;
		}

		public static void ActivateEmbedWindow (NSUserNotification notification, IEnumerable<EmbedWindowController> controllers)
		{
			// Notifications without UserInfo, without the filename key or with a non-string value
			// are ignored.
			if (notification.UserInfo != null) {
				var value = notification.UserInfo.ObjectForKey (FilenameKey);
				if (value != null) {
					var filename = value as NSString;
					if (filename != null) {
						foreach (EmbedWindowController controller in controllers) {
							// Matches on the exact output path string; only the first matching
							// controller is brought forward.
							if (controller.OutputFilename == filename.ToString ()) {
								controller.Window.MakeKeyAndOrderFront (null);
								NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
								break;
							}
						}
					}
				}
			}
		}
	}
}
