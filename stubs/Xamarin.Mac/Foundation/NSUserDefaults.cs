// Stand-in for Foundation.NSUserDefaults of Xamarin.Mac (headless): the standard defaults are an
// XML property list at $HOME/Library/Preferences/<bundle id>.plist, read once and written on every
// change and on Synchronize.
using System;
using System.IO;
using System.Linq;

namespace Foundation
{
	[Register ("NSUserDefaults", true)]
	public partial class NSUserDefaults : NSObject
	{
		static NSUserDefaults standard;
		readonly NSMutableDictionary values = new NSMutableDictionary ();
		readonly string path;

		public NSUserDefaults (IntPtr handle) : base (handle)
		{
		}

		NSUserDefaults (string path)
		{
			this.path = path;
			if (File.Exists (path) && PropertyList.Read (path) is NSDictionary d)
				foreach (var e in d)
					values [e.Key] = e.Value;
		}

		public static NSUserDefaults StandardUserDefaults {
			get {
				lock (typeof (NSUserDefaults)) {
					if (standard == null) {
						var id = NSBundle.MainBundle.BundleIdentifier ?? AppDomain.CurrentDomain.FriendlyName;
						standard = new NSUserDefaults (Path.Combine (NSSearchPath.Home, "Library", "Preferences", id + ".plist"));
					}
					return standard;
				}
			}
		}

		/// <summary>Drops the shared instance; the next StandardUserDefaults reads the file again.</summary>
		public static void ResetStandardUserDefaults ()
		{
			lock (typeof (NSUserDefaults))
				standard = null;
		}

		public NSObject this [string key] {
			get => ObjectForKey (key);
			set => SetValueForKey (value, new NSString (key));
		}

		NSObject ObjectForKey (string defaultName)
		{
			lock (values)
				return values [defaultName];
		}

		public string StringForKey (string defaultName) => (ObjectForKey (defaultName) as NSString)?.ToString ();

		public bool BoolForKey (string defaultName) => ObjectForKey (defaultName) is NSNumber n && n.BoolValue;

		public nint IntForKey (string defaultName) => ObjectForKey (defaultName) is NSNumber n ? (nint) n.Int64Value : 0;

		public string [] StringArrayForKey (string defaultName)
		{
			return ObjectForKey (defaultName) is NSArray a ? a.Select (o => o?.ToString ()).ToArray () : null;
		}

		public void SetString (string value, string defaultName) => this [defaultName] = value == null ? null : new NSString (value);

		public void SetBool (bool value, string defaultName) => this [defaultName] = new NSNumber (value);

		public void SetInt (nint value, string defaultName) => this [defaultName] = new NSNumber ((long) value);

		public void RemoveObject (string defaultName) => this [defaultName] = null;

		public override void SetValueForKey (NSObject value, NSString key)
		{
			lock (values)
				values.SetValueForKey (value, key);
			// This stub writes the whole dictionary to the plist on every change; macOS keeps
			// defaults in memory and writes them to disk later by itself.
			Synchronize ();
		}

		public bool Synchronize ()
		{
			try {
				lock (values) {
					Directory.CreateDirectory (Path.GetDirectoryName (path));
					PropertyList.Write (path, values);
				}
				return true;
			} catch (IOException) {
				return false;
			} catch (UnauthorizedAccessException) {
				return false;
			}
		}
	}
}
