using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using App.Embedding;
using Subtitles2;

namespace Subtitles
{
	/// <summary>
	/// What SubtitleManager, BundleHasher and PlayerApp ask of the Mac: files, hashing, signing,
	/// the bundle, the chosen preferences, user defaults, the main thread and folder watching.
	/// </summary>
	public class Platform : IUpdateStore
	{
		const string IgnoredPathsKey = "IgnoredPaths";

		readonly IPreferences preferences;
		readonly PosixFileAccess files = new PosixFileAccess ();
		readonly Sha1Hasher hasher = new Sha1Hasher ();
		readonly KeyedHasher signer = new KeyedHasher ();
		readonly Dictionary<string, FolderWatcher> watchers = new Dictionary<string, FolderWatcher> ();

		public Platform (IPreferences preferences)
		{
			this.preferences = preferences;
		}

		public IFileStore GetSettings ()
		{
			return files;
		}

		public IStreamReader GetUpdater ()
		{
			return hasher;
		}

		public IDataTransform GetTransform ()
		{
			return signer;
		}

		/// <summary>
		/// The platform name sent to the backend.
		/// </summary>
		public string GetVersion ()
		{
			return "Mac";
		}

		public string GetBuild ()
		{
			return NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleVersion").ToString ();
		}

		public string GetIdentifier ()
		{
			return NSBundle.MainBundle.BundlePath;
		}

		/// <summary>
		/// Shows the backend's message, with a button that opens its link.
		/// </summary>
		public void SetPair (string message, string url)
		{
			var alert = new NSAlert ();
			alert.MessageText = message ?? string.Empty;
			if (!string.IsNullOrEmpty (url)) {
				alert.AddButton (Localizer.Localize ("Open"));
				alert.AddButton (Localizer.Localize ("Cancel"));
			}
			if (alert.RunModal () == (nint) NSAlertButtonReturn.First && !string.IsNullOrEmpty (url)) {
				NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl (url));
			}
		}

		public string[] GetLanguages ()
		{
			return preferences.GetLanguages ();
		}

		public bool GetOverwriteExisting ()
		{
			return preferences.GetOverwriteExisting ();
		}

		public string[] GetWatchedFolders ()
		{
			return preferences.GetWatchedFolders ();
		}

		public string[] GetIgnoredPaths ()
		{
			return NSUserDefaults.StandardUserDefaults.StringArrayForKey (IgnoredPathsKey) ?? new string[0];
		}

		/// <summary>
		/// Adds a video to the ignored paths that GetIgnoredPaths returns.
		/// </summary>
		public void AddIgnoredPath (string path)
		{
			var paths = new List<string> (GetIgnoredPaths ());
			if (!paths.Contains (path)) {
				paths.Add (path);
				NSUserDefaults.StandardUserDefaults.SetValueForKey (NSArray.FromStrings (paths.ToArray ()), new NSString (IgnoredPathsKey));
				NSUserDefaults.StandardUserDefaults.Synchronize ();
			}
		}

		public string GetItem (string key)
		{
			return NSUserDefaults.StandardUserDefaults.StringForKey (key);
		}

		public void SetItem (string key, string value)
		{
			NSUserDefaults.StandardUserDefaults.SetString (value, key);
		}

		public void Run (Action action)
		{
			NSApplication.SharedApplication.BeginInvokeOnMainThread (action);
		}

		/// <summary>
		/// Watches a folder on the main thread's run loop until UnwatchFolder.
		/// </summary>
		public void WatchFolder (string path, Action<FileChange> callback)
		{
			NSApplication.SharedApplication.InvokeOnMainThread (() => {
				UnwatchFolder (path);
				watchers [path] = new FolderWatcher (path, callback);
			});
		}

		public void UnwatchFolder (string path)
		{
			NSApplication.SharedApplication.InvokeOnMainThread (() => {
				FolderWatcher watcher;
				if (watchers.TryGetValue (path, out watcher)) {
					watcher.Stop ();
					watchers.Remove (path);
				}
			});
		}
	}
}
