// Stand-in for Foundation.NSUserNotification and NSUserNotificationCenter of Xamarin.Mac (headless):
// a delivered notification is written to standard output and kept; Activate acts as the user's
// click on one.
using System;
using System.Collections.Generic;

namespace Foundation
{
	[Register ("NSUserNotification", true)]
	public partial class NSUserNotification : NSObject
	{
		public NSUserNotification ()
		{
		}

		public NSUserNotification (IntPtr handle) : base (handle)
		{
		}

		public string Title { get; set; }

		public string InformativeText { get; set; }

		public NSDictionary UserInfo { get; set; }
	}

	[Register ("NSUserNotificationCenterDelegate", false)]
	[Model]
	public partial class NSUserNotificationCenterDelegate : NSObject
	{
		public NSUserNotificationCenterDelegate ()
		{
		}

		public NSUserNotificationCenterDelegate (IntPtr handle) : base (handle)
		{
		}

		[Export ("userNotificationCenter:didActivateNotification:")]
		public virtual void DidActivateNotification (NSUserNotificationCenter center, NSUserNotification notification)
		{
		}

		[Export ("userNotificationCenter:shouldPresentNotification:")]
		public virtual bool ShouldPresentNotification (NSUserNotificationCenter center, NSUserNotification notification)
		{
			return false;
		}
	}

	[Register ("NSUserNotificationCenter", true)]
	public partial class NSUserNotificationCenter : NSObject
	{
		static readonly NSUserNotificationCenter defaultCenter = new NSUserNotificationCenter ();
		readonly List<NSUserNotification> delivered = new List<NSUserNotification> ();

		public NSUserNotificationCenter (IntPtr handle) : base (handle)
		{
		}

		NSUserNotificationCenter ()
		{
		}

		public static NSUserNotificationCenter DefaultUserNotificationCenter => defaultCenter;

		public NSUserNotificationCenterDelegate Delegate { get; set; }

		public NSUserNotification [] DeliveredNotifications {
			get {
				lock (delivered)
					return delivered.ToArray ();
			}
		}

		public void DeliverNotification (NSUserNotification notification)
		{
			lock (delivered)
				delivered.Add (notification);
			// Delivery here only keeps the notification and prints its title and text; macOS shows
			// it to the user in Notification Center.
			Console.WriteLine ("Notification: " + notification.Title + " — " + notification.InformativeText);
		}

		/// <summary>Test hook: the user clicks the notification.</summary>
		public void Activate (NSUserNotification notification)
		{
			MainLoop.Invoke (() => Delegate?.DidActivateNotification (this, notification));
		}
	}
}
