// Stand-in for the nib loading of Xamarin.Mac's AppKit (headless): reads the Xcode .xib files in
// the bundle's Resources (objects by element or customClass, subviews, outlets, actions, menus and
// table cell prototypes), builds the objects, connects outlets and actions, then sends
// AwakeFromNib. Also NSNib.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSNib : NSObject
	{
		public NSNib (string nibName, NSBundle bundle)
		{
			NibName = nibName;
			Bundle = bundle;
		}

		public string NibName { get; }
		public NSBundle Bundle { get; }

		internal NSObject[] Instantiate (NSObject owner) => NibLoader.Load (NibName, Bundle, owner);

		/// <summary>Options as AppKit's external name table: "NSOwner", and "NSTopLevelObjects" (an NSMutableArray that gets the objects).</summary>
		public bool InstantiateNib (NSDictionary options)
		{
			// A missing nib makes Load throw FileNotFoundException here, while AppKit's
			// InstantiateNib returns false.
			var top = Instantiate (options?.ObjectForKey (new NSString ("NSOwner")));
			if (options?.ObjectForKey (new NSString ("NSTopLevelObjects")) is NSMutableArray array)
				foreach (var o in top)
					array.Add (o);
			// The result is always true, since any failure throws before this line.
			return true;
		}
	}

	public sealed class NibLoader
	{
		readonly Dictionary<string, NSObject> ids = new Dictionary<string, NSObject> ();
		readonly List<NSObject> created = new List<NSObject> ();
		readonly NibLoader parent;

		NibLoader (NibLoader parent)
		{
			this.parent = parent;
		}

		/// <summary>Loads Resources/&lt;nibName&gt;.xib with the owner as File's Owner; returns the top-level objects.</summary>
		public static NSObject[] Load (string nibName, NSBundle bundle, NSObject owner)
		{
			// Resources/<nibName>.xib is read directly, while AppKit loads the compiled .nib, and
			// a missing file throws instead of failing quietly.
			var path = Path.Combine ((bundle ?? NSBundle.MainBundle).ResourcePath, nibName + ".xib");
			if (!File.Exists (path))
				throw new FileNotFoundException ("Could not load the nib '" + nibName + "'", path);
			var objects = XDocument.Load (path).Root.Element ("objects");
			var loader = new NibLoader (null);
			loader.ids ["-2"] = owner;
			loader.ids ["-3"] = NSApplication.SharedApplication;
			var top = new List<NSObject> ();
			foreach (var e in objects.Elements ()) {
				var id = (string) e.Attribute ("id");
				if (id == "-1" || id == "-2" || id == "-3")
					continue;
				top.Add (loader.Create (e));
			}
			loader.Finish (objects, owner);
			return top.ToArray ();
		}

		/// <summary>Makes a new object tree from a table's prototype cell view.</summary>
		internal static NSObject InstantiatePrototype (XElement element, NibLoader parent, NSObject owner)
		{
			var loader = new NibLoader (parent);
			loader.ids ["-2"] = owner;
			var view = loader.Create (element);
			loader.Finish (element, owner);
			return view;
		}

		internal static NibLoader For (NSCoder coder) => coder.Loader as NibLoader ?? new NibLoader (null);

		internal NSObject Lookup (string id)
		{
			if (id == null)
				return null;
			return ids.TryGetValue (id, out var o) ? o : parent?.Lookup (id);
		}

		/// <summary>Creates the object an element describes: its customClass, else the AppKit class of the element.</summary>
		internal NSObject Create (XElement e)
		{
			var custom = (string) e.Attribute ("customClass");
			var type = (custom != null ? Runtime.TypeForName (custom) : null) ?? DefaultType (e.Name.LocalName);
			if (custom != null && Runtime.TypeForName (custom) == null)
				Console.Error.WriteLine ("Unknown class " + custom + " in the nib, using " + type.Name);
			const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			NSObject obj;
			ConstructorInfo ctor;
			try {
				if ((ctor = type.GetConstructor (any, null, new [] { typeof (NSCoder) }, null)) != null)
					obj = (NSObject) ctor.Invoke (new object [] { new NSCoder { Element = e, Loader = this } });
				else if ((ctor = type.GetConstructor (any, null, new [] { typeof (IntPtr) }, null)) != null)
					obj = (NSObject) ctor.Invoke (new object [] { Runtime.NewHandle () });
				else
					obj = (NSObject) Activator.CreateInstance (type, true);
			} catch (TargetInvocationException ex) when (ex.InnerException != null) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
				throw;
			}
			var id = (string) e.Attribute ("id");
			if (id != null)
				ids [id] = obj;
			created.Add (obj);
			return obj;
		}

		static Type DefaultType (string element)
		{
			switch (element) {
			case "customView": return typeof (NSView);
			case "customObject": return typeof (NSObject);
			case "popUpButtonCell": return typeof (NSButtonCell);
			case "secureTextFieldCell": return typeof (NSTextFieldCell);
			}
			var t = Runtime.TypeForName ("NS" + char.ToUpperInvariant (element [0]) + element.Substring (1));
			if (t != null)
				return t;
			return element.EndsWith ("Cell", StringComparison.Ordinal) ? typeof (NSCell) : typeof (NSView);
		}

		void Finish (XElement root, NSObject owner)
		{
			foreach (var connections in root.DescendantsAndSelf ("connections")) {
				var source = Lookup ((string) connections.Parent.Attribute ("id"));
				if (source == null || !created.Contains (source) && source != Lookup ("-2") && source != Lookup ("-3"))
					continue;
				foreach (var c in connections.Elements ()) {
					if (c.Name.LocalName == "outlet")
						SetOutlet (source, (string) c.Attribute ("property"), Lookup ((string) c.Attribute ("destination")));
					else if (c.Name.LocalName == "action")
						SetAction (source, (string) c.Attribute ("selector"), Lookup ((string) c.Attribute ("target")));
				}
			}
			foreach (var o in created)
				o.AwakeFromNib ();
			if (owner != null && !created.Contains (owner))
				owner.AwakeFromNib ();
		}

		/// <summary>Sets the outlet: an [Outlet] or settable property (or [Outlet] field) of that name, of any visibility.</summary>
		static void SetOutlet (NSObject source, string name, NSObject value)
		{
			const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			var pascal = char.ToUpperInvariant (name [0]) + name.Substring (1);
			for (var t = source.GetType (); t != null; t = t.BaseType) {
				foreach (var p in t.GetProperties (any))
					if ((p.Name == name || p.Name == pascal) && p.SetMethod != null && (value == null || p.PropertyType.IsInstanceOfType (value))) {
						p.SetValue (source, value);
						return;
					}
				foreach (var f in t.GetFields (any))
					if (f.Name == name && f.GetCustomAttribute<OutletAttribute> () != null && (value == null || f.FieldType.IsInstanceOfType (value))) {
						f.SetValue (source, value);
						return;
					}
			}
			Console.Error.WriteLine ("Nib: no outlet '" + name + "' on " + source.GetType ().Name + " for " + value?.GetType ().Name);
		}

		static void SetAction (NSObject source, string selector, NSObject target)
		{
			if (source is NSCell cell && cell.ControlView is NSControl owner)
				source = owner;
			if (source is NSControl control) {
				control.Target = target;
				control.Action = new Selector (selector);
			} else if (source is NSMenuItem item) {
				item.Target = target;
				item.Action = new Selector (selector);
			}
		}

		// Attribute readers for the decoders.
		internal static bool Flag (XElement e, string name, bool otherwise = false)
		{
			var v = (string) e.Attribute (name);
			return v == null ? otherwise : v == "YES";
		}

		internal static double Double (XElement e, string name, double otherwise)
		{
			return double.TryParse ((string) e.Attribute (name), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : otherwise;
		}

		internal static nint Int (XElement e, string name) => (nint) Double (e, name, 0);

		internal static CGRect ReadRect (XElement e, string key)
		{
			var r = e.Elements ("rect").FirstOrDefault (x => (string) x.Attribute ("key") == key);
			if (r == null)
				return CGRect.Empty;
			return new CGRect ((nfloat) Double (r, "x", 0), (nfloat) Double (r, "y", 0), (nfloat) Double (r, "width", 0), (nfloat) Double (r, "height", 0));
		}

		internal static NSFont ReadFont (XElement e)
		{
			var f = e.Elements ("font").FirstOrDefault (x => (string) x.Attribute ("key") == "font");
			if (f == null)
				return null;
			var meta = (string) f.Attribute ("metaFont");
			var size = (nfloat) Double (f, "size", meta == "smallSystem" ? 11 : meta == "miniSystem" ? 9 : 13);
			var name = (string) f.Attribute ("name");
			return name != null ? NSFont.FromFontName (name, size) : meta != null && meta.EndsWith ("Bold", StringComparison.Ordinal) ? NSFont.BoldSystemFontOfSize (size) : NSFont.SystemFontOfSize (size);
		}
	}
}
