// Stand-in for NSStatusBar and NSStatusItem of Xamarin.Mac (headless): the system status bar keeps
// its items, and an item shown or removed is written to standard output; a test clicks an item's
// button (PerformClick) as the user would.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
	public enum NSStatusItemLength : long { Variable = -1, Square = -2 }

	public class NSStatusBar : NSObject
	{
		readonly List<NSStatusItem> items = new List<NSStatusItem> ();

		public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar ();

		/// <summary>Test hook: the items the menu bar shows.</summary>
		public NSStatusItem[] Items => items.ToArray ();

		public NSStatusItem CreateStatusItem (NSStatusItemLength length)
		{
			var item = new NSStatusItem ();
			items.Add (item);
			Console.WriteLine ("Status item: shown");
			return item;
		}

		public void RemoveStatusItem (NSStatusItem item)
		{
			if (items.Remove (item))
				Console.WriteLine ("Status item: removed");
		}
	}

	public class NSStatusItem : NSObject
	{
		public NSStatusBarButton Button { get; } = new NSStatusBarButton ();
	}

	public class NSStatusBarButton : NSButton
	{
	}
}
