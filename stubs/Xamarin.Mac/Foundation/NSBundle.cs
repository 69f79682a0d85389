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

		public NSBundle (IntPtr handle) : base (handle)
		{
		}

		NSBundle (string contentsPath, string bundlePath)
		{
			ContentsPath = contentsPath;
			BundlePath = bundlePath;
			var plist = Path.Combine (contentsPath, "Info.plist");
			InfoDictionary = (File.Exists (plist) ? PropertyList.Read (plist) as NSDictionary : null) ?? new NSDictionary ();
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

		internal string ContentsPath { get; }

		public string BundlePath { get; }

		public NSUrl BundleUrl => NSUrl.FromFilename (BundlePath);

		public string ResourcePath => System.IO.Path.Combine (ContentsPath, "Resources");

		public string PrivateFrameworksPath => System.IO.Path.Combine (ContentsPath, "Frameworks");

		public NSDictionary InfoDictionary { get; }

		public string BundleIdentifier => ObjectForInfoDictionary ("CFBundleIdentifier")?.ToString ();

		public NSObject ObjectForInfoDictionary (string key)
		{
			return InfoDictionary [key];
		}

		/// <summary>There are no .strings tables: the value if given, else the key.</summary>
		public string LocalizedString (string key, string value, string table)
		{
			return string.IsNullOrEmpty (value) ? key : value;
		}

		public string PathForResource (string name, string ofType)
		{
			var file = System.IO.Path.Combine (ResourcePath, string.IsNullOrEmpty (ofType) ? name : name + "." + ofType);
			return File.Exists (file) || Directory.Exists (file) ? file : null;
		}
	}

	public enum NSSearchPathDirectory : ulong
	{
		ApplicationDirectory = 1,
		LibraryDirectory = 5,
		DocumentDirectory = 9,
		DesktopDirectory = 12,
		CachesDirectory = 13,
		ApplicationSupportDirectory = 14,
		DownloadsDirectory = 15,
		MoviesDirectory = 17,
	}

	[Flags]
	public enum NSSearchPathDomain : ulong
	{
		None = 0,
		User = 1,
		Local = 2,
		Network = 4,
		System = 8,
		All = 0x0ffff,
	}

	public static class NSSearchPath
	{
		public static string [] GetDirectories (NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde = true)
		{
			string sub;
			switch (directory) {
			case NSSearchPathDirectory.ApplicationDirectory: sub = "Applications"; break;
			case NSSearchPathDirectory.LibraryDirectory: sub = "Library"; break;
			case NSSearchPathDirectory.DocumentDirectory: sub = "Documents"; break;
			case NSSearchPathDirectory.DesktopDirectory: sub = "Desktop"; break;
			case NSSearchPathDirectory.CachesDirectory: sub = "Library/Caches"; break;
			case NSSearchPathDirectory.ApplicationSupportDirectory: sub = "Library/Application Support"; break;
			case NSSearchPathDirectory.DownloadsDirectory: sub = "Downloads"; break;
			case NSSearchPathDirectory.MoviesDirectory: sub = "Movies"; break;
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
