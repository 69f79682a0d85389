// Stand-in for Foundation.NSNotification and NSNotificationCenter of Xamarin.Mac (headless):
// observers by name (and optional sender), called synchronously on the posting thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	[Register ("NSNotification", true)]
	public partial class NSNotification : NSObject
	{
		public NSNotification (IntPtr handle) : base (handle)
		{
		}

		NSNotification (string name, NSObject obj, NSDictionary userInfo)
		{
			Name = name;
			Object = obj;
			UserInfo = userInfo;
		}

		public static NSNotification FromName (string name, NSObject obj = null, NSDictionary userInfo = null)
		{
			return new NSNotification (name, obj, userInfo);
		}

		public string Name { get; }

		public NSObject Object { get; }

		public NSDictionary UserInfo { get; }
	}

	[Register ("NSNotificationCenter", true)]
	public partial class NSNotificationCenter : NSObject
	{
		static readonly NSNotificationCenter defaultCenter = new NSNotificationCenter ();

		sealed class Observer : NSObject
		{
			public string Name;
			public NSObject Sender;
			public Action<NSNotification> Notify;
		}

		readonly List<Observer> observers = new List<Observer> ();

		public NSNotificationCenter (IntPtr handle) : base (handle)
		{
		}

		NSNotificationCenter ()
		{
		}

		public static NSNotificationCenter DefaultCenter => defaultCenter;

		/// <summary>Calls notify for each notification of that name (any name when null); the result
		/// is the token that RemoveObserver takes.</summary>
		public NSObject AddObserver (NSString aName, Action<NSNotification> notify, NSObject fromObject = null)
		{
			var o = new Observer { Name = aName?.ToString (), Sender = fromObject, Notify = notify };
			lock (observers)
				observers.Add (o);
			return o;
		}

		public void RemoveObserver (NSObject observer)
		{
			lock (observers)
				observers.RemoveAll (o => ReferenceEquals (o, observer));
		}

		public void PostNotification (NSNotification notification)
		{
			Observer [] matching;
			lock (observers)
				matching = observers.Where (o => (o.Name == null || o.Name == notification.Name) && (o.Sender == null || o.Sender == notification.Object)).ToArray ();
			foreach (var o in matching)
				o.Notify (notification);
		}

		public void PostNotificationName (string aName, NSObject anObject, NSDictionary aUserInfo = null)
		{
			PostNotification (NSNotification.FromName (aName, anObject, aUserInfo));
		}
	}
}
