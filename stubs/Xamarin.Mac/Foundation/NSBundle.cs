// Stand-in for Foundation.NSBundle and NSSearchPath of Xamarin.Mac (headless): the main bundle is
// the app-bundle-shaped build output (walk up from the assembly folder to "Contents"); the standard
// directories are the macOS ones under $HOME.
using System;
using System.IO;

namespace Foundation
{
	[Register ("NSBundle", true)]
	public partial class NSBundle : NSObject
	{
		static NSBundle mainBundle;
		readonly NSDictionary info;

		public NSBundle (IntPtr handle) : base (handle)
		{
		}

		NSBundle (string contentsPath, string bundlePath)
		{
			ContentsPath = contentsPath;
			BundlePath = bundlePath;
			var plist = Path.Combine (contentsPath, "Info.plist");
			info = (File.Exists (plist) ? PropertyList.Read (plist) as NSDictionary : null) ?? new NSDictionary ();
		}

		/// <summary>Outside a bundle (a test host) the assembly folder serves as Contents and bundle.</summary>
		public static NSBundle MainBundle {
			get {
				if (mainBundle == null) {
					var dir = AppContext.BaseDirectory.TrimEnd ('/');
					var contents = dir;
					while (contents != null && System.IO.Path.GetFileName (contents) != "Contents")
						contents = System.IO.Path.GetDirectoryName (contents);
					mainBundle = contents != null ? new NSBundle (contents, System.IO.Path.GetDirectoryName (contents)) : new NSBundle (dir, dir);
				}
				return mainBundle;
			}
		}

		string ContentsPath { get; }

		public string BundlePath { get; }

		public NSUrl BundleUrl => NSUrl.FromFilename (BundlePath);

		public string ResourcePath => System.IO.Path.Combine (ContentsPath, "Resources");

		public string BundleIdentifier => ObjectForInfoDictionary ("CFBundleIdentifier")?.ToString ();

		public NSObject ObjectForInfoDictionary (string key)
		{
			return info [key];
		}

		/// <summary>There are no .strings tables: the value if given, else the key.</summary>
		public string LocalizedString (string key, string value, string table)
		{
			return string.IsNullOrEmpty (value) ? key : value;
		}
	}

	public enum NSSearchPathDirectory : ulong
	{
		CachesDirectory = 13,
		ApplicationSupportDirectory = 14,
	}

	[Flags]
	public enum NSSearchPathDomain : ulong
	{
		User = 1,
	}

	public static class NSSearchPath
	{
		public static string [] GetDirectories (NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde = true)
		{
			string sub;
			switch (directory) {
			case NSSearchPathDirectory.CachesDirectory: sub = "Library/Caches"; break;
			case NSSearchPathDirectory.ApplicationSupportDirectory: sub = "Library/Application Support"; break;
			default: return new string [0];
			}
			// Only the user domain exists here.
			if ((domainMask & NSSearchPathDomain.User) == 0)
				return new string [0];
			return new [] { (expandTilde ? Home : "~") + "/" + sub };
		}

		internal static string Home => (Environment.GetEnvironmentVariable ("HOME") ?? Environment.GetFolderPath (Environment.SpecialFolder.UserProfile)).TrimEnd ('/');
	}
}
