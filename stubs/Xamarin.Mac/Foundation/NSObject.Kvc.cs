// Stand-in for key-value coding and copying on Foundation.NSObject of Xamarin.Mac (headless):
// values set by key are kept per object; a mutable copy is a member-wise clone with its own handle.
using System;
using System.Collections.Generic;
using ObjCRuntime;

namespace Foundation
{
	public partial class NSObject
	{
		Dictionary<string, NSObject> keyedValues;

		public virtual void SetValueForKey (NSObject value, NSString key)
		{
			lock (this) {
				keyedValues ??= new Dictionary<string, NSObject> ();
				keyedValues [key.ToString ()] = value;
			}
		}

		public virtual NSObject ValueForKey (NSString key)
		{
			lock (this)
				return keyedValues != null && keyedValues.TryGetValue (key.ToString (), out var v) ? v : null;
		}

		public virtual NSObject MutableCopy ()
		{
			var copy = (NSObject) MemberwiseClone ();
			copy.keyedValues = keyedValues == null ? null : new Dictionary<string, NSObject> (keyedValues);
			copy.handle = Runtime.NewHandle ();
			Runtime.Bind (copy.handle, copy);
			return copy;
		}
	}
}
