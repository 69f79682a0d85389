// Stand-in for Foundation.NSArray, NSMutableArray and NSIndexSet of Xamarin.Mac (headless): managed
// lists with runtime handles; items travel as handles where the bindings expect them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
	[Register ("NSArray", true)]
	public partial class NSArray : NSObject, IEnumerable<NSObject>
	{
		protected readonly List<NSObject> items = new List<NSObject> ();

		public NSArray ()
		{
		}

		public NSArray (IntPtr handle) : base (handle)
		{
		}

		public static NSArray FromNSObjects (params NSObject [] items)
		{
			var a = new NSArray ();
			a.items.AddRange (items);
			return a;
		}

		public static NSArray FromStrings (params string [] items)
		{
			return FromNSObjects (items.Select (s => (NSObject) new NSString (s)).ToArray ());
		}

		public static T [] ArrayFromHandle<T> (IntPtr handle) where T : class, INativeObject
		{
			if (!(Runtime.Lookup (handle) is NSArray a))
				return null;
			return a.items.Select (i => i as T).ToArray ();
		}

		public nuint Count => (nuint) items.Count;

		public IntPtr ValueAt (nuint idx)
		{
			return items [(int) idx]?.Handle ?? IntPtr.Zero;
		}

		public IEnumerator<NSObject> GetEnumerator () => items.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	[Register ("NSMutableArray", true)]
	public partial class NSMutableArray : NSArray
	{
		public NSMutableArray ()
		{
		}

		public NSMutableArray (IntPtr handle) : base (handle)
		{
		}

		public void Add (NSObject obj)
		{
			items.Add (obj);
		}
	}

	[Register ("NSIndexSet", true)]
	public partial class NSIndexSet : NSObject
	{
		readonly SortedSet<nuint> indexes = new SortedSet<nuint> ();

		// nint is IntPtr here, so this (not a handle) is the (IntPtr) constructor.
		public NSIndexSet (nint value)
		{
			indexes.Add ((nuint) value);
		}

		public NSIndexSet (int value) : this ((nint) value)
		{
		}

		public static NSIndexSet FromIndex (nint idx) => new NSIndexSet (idx);

		public nuint [] ToArray () => indexes.ToArray ();
	}
}
