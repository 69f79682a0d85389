/*
 * Tests watched folders. A folder added through the Preferences window is scanned, new videos
 * copied into it are taken after a short delay and notified, and a removed folder is no longer
 * watched. A second test checks what the scan and the watcher leave alone: sample videos, videos
 * that already have subtitles, ignored paths and folders no longer watched. A separate Preferences
 * object reads and writes the folder list the app uses, and each test puts the original list back
 * through Watch in its finally block.
 */
using System;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using Subtitles2;
using Xunit;

namespace Subtitles.Tests
{
	public class WatchedFolderTests
	{
		readonly AppFixture app = AppFixture.Instance;
		/// <summary>
		/// The test's own Preferences object, used to read and set the folder list that the app's
		/// window also changes.
		/// </summary>
		readonly Preferences preferences = new Preferences (() => null);
		static readonly string Known = Path.Combine (AppFixture.Catalogue, "Known.Movie.2010.mp4");

		[Fact]
		public void FolderAddedInPreferencesIsScannedAndNewVideoGetsSubtitles ()
		{
			var folder = AppFixture.NewFolder ("watched");
			var existing = Path.Combine (folder, "Known.Movie.2010.mp4");
			File.Copy (Known, existing);
			var before = AppFixture.OnMain (() => preferences.GetWatchedFolders ());
			try {
				var window = OpenWatchedFolders ();
				AppFixture.OnMain (() => {
					// The queued answer picks this folder in the open panel that the add segment
					// shows.
					NSOpenPanel.QueueAnswer (folder);
					Find<NSSegmentedControl> (window.ContentView).ClickSegmentAsUser (0);
				});
				Assert.Contains (folder, AppFixture.OnMain (() => preferences.GetWatchedFolders ()));
				AppFixture.OnMain (() => window.PerformClose (null));

				// The folder's scan finds the video already there.
				var row = app.Finished (existing);
				Assert.Equal (RequestState.Auto, AppFixture.OnMain (() => row.State ()));
				Assert.Contains ("Known movie", File.ReadAllText (Path.Combine (folder, "Known.Movie.2010.en.srt")));
				// The scan posts one notification titled with the folder's name.
				Assert.True (Notified (Path.GetFileName (folder), "Found 1 new videos"));

				// A video copied in while the program runs is taken a few seconds after it settles.
				var later = Path.Combine (folder, "Later.mp4");
				File.Copy (Known, later);
				// The watcher takes a copied video only after a delay, hence the longer wait.
				row = app.Finished (later, 15);
				Assert.Equal (RequestState.Auto, AppFixture.OnMain (() => row.State ()));
				Assert.Contains ("Known movie", File.ReadAllText (Path.Combine (folder, "Later.en.srt")));
				Assert.True (Notified ("New video found", "Later.mp4"));

				// Once removed in Preferences, the folder is no longer watched.
				window = OpenWatchedFolders ();
				AppFixture.OnMain (() => {
					var table = Find<NSTableView> (window.ContentView);
					// The table follows the preferences' order, so the folder's index there is the
					// row to select before the second segment removes it.
					table.SelectRow (Array.IndexOf (preferences.GetWatchedFolders (), folder), false);
					Find<NSSegmentedControl> (window.ContentView).ClickSegmentAsUser (1);
				});
				Assert.DoesNotContain (folder, AppFixture.OnMain (() => preferences.GetWatchedFolders ()));
				AppFixture.OnMain (() => window.PerformClose (null));
				var copy = Path.Combine (folder, "Copy.mp4");
				File.Copy (Known, copy);
				// Gives the watcher the time it would have needed to take the copy had the folder
				// still been watched.
				System.Threading.Thread.Sleep (6000);
				Assert.DoesNotContain (copy, AppFixture.OnMain (() => app.Core.GetItems ().Select (i => i.SourcePath ()).ToArray ()));
				Assert.False (File.Exists (Path.Combine (folder, "Copy.en.srt")));
			} finally {
				Watch (before);
			}
		}

		[Fact]
		public void SamplesSubtitledIgnoredAndUnwatchedVideosAreLeftAlone ()
		{
			var folder = AppFixture.NewFolder ("rules");
			var dropped = AppFixture.NewFolder ("dropped");
			var before = AppFixture.OnMain (() => preferences.GetWatchedFolders ());
			// The value is null when IgnoredPaths is unset. The empty array lets the finally write
			// back an empty list.
			var ignoredBefore = AppFixture.OnMain (() => NSUserDefaults.StandardUserDefaults.StringArrayForKey ("IgnoredPaths")) ?? new string [0];
			var platform = new Platform (preferences);
			// Already there: one video to take, and what the scan must skip.
			var taken = Path.Combine (folder, "Known.Movie.2010.mp4");
			File.Copy (Known, taken);
			// Each is skipped for a different reason: a sample name, a Sample folder, a subtitle
			// of its own (written below) and an ignored path.
			var skipped = new [] {
				AppFixture.Video (folder, "Known.Movie.sample.mp4", 11),
				AppFixture.Video (folder, "Sample/Known.Movie.2010.mp4", 12),
				AppFixture.Video (folder, "Subbed.mp4", 13),
				AppFixture.Video (folder, "Ignored.mp4", 14),
			};
			AppFixture.Srt (folder, "Subbed.en.srt", "Own");
			try {
				// Ignored before the folder is watched, so the first scan already skips it.
				AppFixture.OnMain (() => platform.AddIgnoredPath (skipped [3]));
				// Both folders are watched at first. The next Watch leaves dropped out, so the
				// video copied there later must be left alone.
				Watch (before.Concat (new [] { folder, dropped }).ToArray ());
				app.Finished (taken);
				Assert.True (Notified (Path.GetFileName (folder), "Found 1 new videos"));

				// Copied in while watched: a sample, a video with its subtitle, an ignored path;
				// and a video copied into a folder no longer watched.
				var ignored = Path.Combine (folder, "Ignored.Later.mp4");
				// A path can be ignored before any file exists there.
				AppFixture.OnMain (() => platform.AddIgnoredPath (ignored));
				Watch (before.Concat (new [] { folder }).ToArray ());
				AppFixture.Srt (folder, "Subbed.Later.en.srt", "Own");
				var copied = new [] { Path.Combine (folder, "Later.sample.mp4"), Path.Combine (folder, "Subbed.Later.mp4"), ignored, Path.Combine (dropped, "Known.Movie.2010.mp4") };
				foreach (var path in copied)
					File.Copy (Known, path);
				// Copied last. Once it finishes and a short pause passes, none of the earlier
				// copies may have a row.
				var control = Path.Combine (folder, "Control.mp4");
				File.Copy (Known, control);
				app.Finished (control, 15);
				System.Threading.Thread.Sleep (500);

				var rows = AppFixture.OnMain (() => app.Core.GetItems ().Select (i => i.SourcePath ()).ToArray ());
				Assert.Empty (rows.Intersect (skipped.Concat (copied)));
				// The subtitle's third line, its text, is still the file's own, so the file was
				// not overwritten.
				Assert.Equal ("Own", File.ReadAllLines (Path.Combine (folder, "Subbed.Later.en.srt")) [2]);
				Assert.False (File.Exists (Path.Combine (dropped, "Known.Movie.2010.en.srt")));
			} finally {
				AppFixture.OnMain (() => NSUserDefaults.StandardUserDefaults.SetValueForKey (NSArray.FromStrings (ignoredBefore), new NSString ("IgnoredPaths")));
				Watch (before);
			}
		}

		/// <summary>Opens Preferences from the menu on its Watched Directories page, as the user does.</summary>
		static SettingsWindow OpenWatchedFolders () => AppFixture.OnMain (() => {
			NSApplication.SharedApplication.MainMenu.ItemWithTitle ("Subtitles").Submenu.ItemWithTitle ("Preferences…").ClickAsUser ();
			// Takes the last one, since earlier settings windows may still be in the list.
			var w = NSApplication.SharedApplication.Windows.OfType<SettingsWindow> ().Last ();
			// The toolbar item with identifier NSFolder opens the Watched Directories page.
			w.Toolbar.Items.First (i => i.Identifier == "NSFolder").ClickAsUser ();
			return w;
		});

		/// <summary>Stores the watched folders and applies them, as closing the preferences does.</summary>
		void Watch (string [] folders)
		{
			AppFixture.OnMain (() => {
				preferences.SetWatchedFolders (folders);
				app.Core.SyncWithPlatform ();
			});
		}

		/// <summary>
		/// Matches a delivered notification by both its title and its informative text.
		/// </summary>
		static bool Notified (string title, string text) =>
			NSUserNotificationCenter.DefaultUserNotificationCenter.DeliveredNotifications.Any (n => n.Title == title && n.InformativeText == text);

		/// <summary>
		/// Depth-first: returns the view itself if it is a T, otherwise the first match among its
		/// subviews, or null.
		/// </summary>
		static T Find<T> (NSView view) where T : NSView =>
			view as T ?? view.Subviews.Select (Find<T>).FirstOrDefault (v => v != null);
	}
}
