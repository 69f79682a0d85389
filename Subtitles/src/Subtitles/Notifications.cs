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

		/// <summary>
		/// Falls back to an informational sheet on the key window when the notification center
		/// cannot be used.
		/// </summary>
		public static void Notify (string aa, string ab)
		{
			if (IsNotificationCenterAvailable ()) {
				NSUserNotification ac = new NSUserNotification ();
				ac.Title = aa;
				ac.InformativeText = ab;
				NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification (ac);
			} else {
				NSWindow ad = NSApplication.SharedApplication.KeyWindow;
				Alerts.ShowAlertSheet (aa, ab, NSAlertStyle.Informational, ad);
			}
		}

		/// <summary>
		/// The output file name is stored in UserInfo so a click on the notification can find its
		/// embed window again; returns false when nothing was delivered.
		/// </summary>
		public static bool NotifyEncodingFinished (EmbedWindowController aa)
		{
			if (IsNotificationCenterAvailable ()) {
				NSUserNotification ab = new NSUserNotification ();
				ab.UserInfo = NSMutableDictionary.FromObjectAndKey (new NSString (aa.OutputFilename), FilenameKey);
				ab.SetValueForKey (NSNumber.FromBoolean (true), new NSString ("_showsButtons"));
				ab.Title = Localizer.Localize ("Finished encoding");
				ab.InformativeText = Path.GetFileName (aa.OutputFilename);
				NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification (ab);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Brings forward only the first window whose output file matches the stored name;
		/// notifications without that key are ignored.
		/// </summary>
		public static void ActivateEmbedWindow (NSUserNotification aa, IEnumerable<EmbedWindowController> ab)
		{
			if (aa.UserInfo != null) {
				var ac = aa.UserInfo.ObjectForKey (FilenameKey);
				if (ac != null) {
					var ad = ac as NSString;
					if (ad != null) {
						foreach (EmbedWindowController ae in ab) {
							if (ae.OutputFilename == ad.ToString ()) {
								ae.Window.MakeKeyAndOrderFront (null);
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
