// Stand-in for Foundation.NSDictionary and NSMutableDictionary of Xamarin.Mac (headless): a managed
// dictionary keyed by value (NSString keys compare by text), and the XML property-list reader and
// writer that NSBundle (Info.plist) and NSUserDefaults use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Foundation
{
	[Register ("NSDictionary", true)]
	public partial class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
	{
		protected readonly Dictionary<NSObject, NSObject> entries = new Dictionary<NSObject, NSObject> ();

		public NSDictionary ()
		{
		}

		public NSDictionary (IntPtr handle) : base (handle)
		{
		}

		public static NSDictionary FromObjectAndKey (NSObject obj, NSObject key)
		{
			var d = new NSDictionary ();
			d.entries [key] = obj;
			return d;
		}

		public NSObject ObjectForKey (NSObject key)
		{
			return key != null && entries.TryGetValue (key, out var v) ? v : null;
		}

		public NSObject this [NSObject key] => ObjectForKey (key);

		public NSObject this [NSString key] => ObjectForKey (key);

		public NSObject this [string key] => ObjectForKey (new NSString (key));

		public override NSObject MutableCopy ()
		{
			var d = new NSMutableDictionary ();
			foreach (var e in entries)
				d.entries [e.Key] = e.Value;
			return d;
		}

		public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator () => entries.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	[Register ("NSMutableDictionary", true)]
	public partial class NSMutableDictionary : NSDictionary
	{
		public NSMutableDictionary ()
		{
		}

		public NSMutableDictionary (IntPtr handle) : base (handle)
		{
		}

		public static new NSMutableDictionary FromObjectAndKey (NSObject obj, NSObject key)
		{
			var d = new NSMutableDictionary ();
			d.entries [key] = obj;
			return d;
		}

		public new NSObject this [NSObject key] {
			get => ObjectForKey (key);
			set => entries [key] = value;
		}

		public new NSObject this [NSString key] {
			get => ObjectForKey (key);
			set => entries [key] = value;
		}

		public new NSObject this [string key] {
			get => ObjectForKey (new NSString (key));
			set => entries [new NSString (key)] = value;
		}

		public override void SetValueForKey (NSObject value, NSString key)
		{
			if (value == null)
				entries.Remove (key);
			else
				entries [key] = value;
		}
	}

	/// <summary>XML property lists (plist version 1.0) to and from Foundation objects.</summary>
	static class PropertyList
	{
		public static NSObject Read (string path)
		{
			var root = XDocument.Load (path).Root;
			var first = root?.Elements ().FirstOrDefault ();
			return first == null ? null : FromElement (first);
		}

		static NSObject FromElement (XElement e)
		{
			switch (e.Name.LocalName) {
			case "string": return new NSString (e.Value);
			case "integer": return new NSNumber (long.Parse (e.Value, CultureInfo.InvariantCulture));
			case "real": return new NSNumber (double.Parse (e.Value, CultureInfo.InvariantCulture));
			case "true": return new NSNumber (true);
			case "false": return new NSNumber (false);
			case "array": return NSArray.FromNSObjects (e.Elements ().Select (FromElement).ToArray ());
			case "dict":
				var d = new NSMutableDictionary ();
				foreach (var key in e.Elements ("key"))
					if (key.ElementsAfterSelf ().FirstOrDefault () is XElement v)
						d [key.Value] = FromElement (v);
				return d;
			default: return null;
			}
		}

		public static void Write (string path, NSObject value)
		{
			var doc = new XDocument (new XDeclaration ("1.0", "UTF-8", null),
				new XDocumentType ("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null),
				new XElement ("plist", new XAttribute ("version", "1.0"), ToElement (value)));
			doc.Save (path);
		}

		static XElement ToElement (NSObject o)
		{
			switch (o) {
			case NSString s: return new XElement ("string", s.ToString ());
			case NSNumber n when n.IsBoolean: return new XElement (n.BoolValue ? "true" : "false");
			case NSNumber n when n.IsInteger: return new XElement ("integer", n.StringValue);
			case NSNumber n: return new XElement ("real", n.DoubleValue.ToString ("R", CultureInfo.InvariantCulture));
			case NSArray a: return new XElement ("array", a.Select (ToElement));
			case NSDictionary d:
				return new XElement ("dict", d.SelectMany (e => new [] { new XElement ("key", e.Key.ToString ()), ToElement (e.Value) }));
			default: return new XElement ("string", o?.ToString () ?? "");
			}
		}
	}
}
