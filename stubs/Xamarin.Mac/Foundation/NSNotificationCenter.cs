// Stand-in for Foundation.NSNotification and NSNotificationCenter of Xamarin.Mac (headless):
// observers by name, called synchronously on the posting thread.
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

		NSNotification (string name, NSObject obj)
		{
			Name = name;
			Object = obj;
		}

		public static NSNotification FromName (string name, NSObject obj = null)
		{
			return new NSNotification (name, obj);
		}

		public string Name { get; }

		public NSObject Object { get; }
	}

	[Register ("NSNotificationCenter", true)]
	public partial class NSNotificationCenter : NSObject
	{
		static readonly NSNotificationCenter defaultCenter = new NSNotificationCenter ();

		sealed class Observer : NSObject
		{
			public string Name;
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
		public NSObject AddObserver (NSString aName, Action<NSNotification> notify)
		{
			var o = new Observer { Name = aName?.ToString (), Notify = notify };
			lock (observers)
				observers.Add (o);
			return o;
		}

		public void RemoveObserver (NSObject observer)
		{
			lock (observers)
				observers.RemoveAll (o => ReferenceEquals (o, observer));
		}

		public void PostNotificationName (string aName, NSObject anObject)
		{
			var notification = NSNotification.FromName (aName, anObject);
			Observer [] matching;
			lock (observers)
				matching = observers.Where (o => o.Name == null || o.Name == aName).ToArray ();
			foreach (var o in matching)
				o.Notify (notification);
		}
	}
}
