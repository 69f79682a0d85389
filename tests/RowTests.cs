/*
 * Drives the main window's request table the way a user would, on rows the app creates from
 * catalogue videos. It clicks a row's button to open its popover, reads labels and buttons by
 * walking the view tree, and right-clicks rows to get the context menu. Every AppKit call goes
 * through AppFixture.OnMain, and AppFixture.WaitUntil polls for results because requests finish in
 * the background. The tests share the running app, its core and NSUserDefaults, so each test puts
 * back any language or watched-folder setting it changes in a finally block. Rows are found by
 * video path, never by position, because other tests add rows too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using App.Embedding;
using Foundation;
using Subtitles2;
using Xunit;

namespace Subtitles.Tests
{
	/// <summary>A row's popovers and the list's context menu, on rows the program made.</summary>
	public class RowTests
	{
		readonly AppFixture app = AppFixture.Instance;

		/// <summary>
		/// Read on the main thread on every use, so each lookup sees the table's current rows.
		/// </summary>
		NSTableView Table => AppFixture.OnMain (() => app.Delegate.MainWindowController.RequestsView);

		/// <summary>
		/// Walks depth-first in pre-order: the view itself, then each subview's whole subtree in
		/// turn. The first match found is therefore the outermost, earliest one.
		/// </summary>
		static IEnumerable<NSView> SelfAndSubviews (NSView view) => new [] { view }.Concat (view.Subviews.SelectMany (SelfAndSubviews));

		/// <summary>
		/// Matches the title or, for buttons that show no title, the tooltip. First throws when
		/// nothing matches, so a missing button fails the test at the lookup.
		/// </summary>
		static NSButton Button (NSView view, string title) => SelfAndSubviews (view).OfType<NSButton> ().First (b => b.Title == title || b.ToolTip == title);

		static string[] Texts (NSView view) => SelfAndSubviews (view).OfType<NSTextField> ().Select (t => t.StringValue).ToArray ();

		/// <summary>
		/// Scans every row and asks for its view with makeIfNecessary set, so rows scrolled out of
		/// sight still give a cell. Throws if no row shows this video.
		/// </summary>
		int Row (string video) => AppFixture.OnMain (() => Enumerable.Range (0, (int) Table.RowCount)
			.First (r => ((RequestCellView) Table.GetView (0, r, true)).Request.SourcePath () == video));

		/// <summary>
		/// True if either the core still holds the video or the table still shows it. False
		/// therefore means the row is gone from both the model and the view.
		/// </summary>
		bool Listed (string video) => AppFixture.OnMain (() => app.Core.GetItems ().Any (i => i.SourcePath () == video)
			|| Enumerable.Range (0, (int) Table.RowCount).Any (r => ((RequestCellView) Table.GetView (0, r, true)).Request.SourcePath () == video));

		/// <summary>The user clicks the row's button; the popover's content.</summary>
		NSViewController Popover (string video) => AppFixture.OnMain (() => {
			((RequestCellView) Table.GetView (0, Row (video), true)).Button.PerformClick (null);
			// NSPopover.Current is null when the click opened nothing, and the callers' IsType
			// assertions then fail.
			return NSPopover.Current?.ContentViewController;
		});

		static T Shown<T> () where T : NSViewController
		{
			// A button inside a popover swaps that popover's content instead of returning it, so
			// this polls until the content is a T. The cast below then cannot fail.
			AppFixture.WaitUntil (() => AppFixture.OnMain (() => NSPopover.Current?.ContentViewController is T));
			return AppFixture.OnMain (() => (T) NSPopover.Current.ContentViewController);
		}

		static void ClosePopover () => AppFixture.OnMain (() => NSPopover.Current?.Close ());

		/// <summary>
		/// Checks the action strings NSWorkspace records for reveal and open calls, holding the
		/// list's lock while reading it.
		/// </summary>
		static bool WorkspaceDid (string action) => AppFixture.OnMain (() => { lock (NSWorkspace.Actions) return NSWorkspace.Actions.Contains (action); });

		/// <summary>Stores the languages and "all languages", then opens and closes Preferences, which applies them.</summary>
		static void ApplyLanguages (NSObject languages, bool all) => AppFixture.OnMain (() => {
			var defaults = NSUserDefaults.StandardUserDefaults;
			// Writing the defaults alone is not enough: they take effect only when the Preferences
			// window closes.
			defaults ["Languages"] = languages;
			defaults.SetBool (all, "DownloadAllLanguages");
			var subtitles = NSApplication.SharedApplication.MainMenu.Items.First (i => i.Title == "Subtitles").Submenu;
			subtitles.Items.First (i => i.Title == "Preferences…").ClickAsUser ();
			var window = NSApplication.SharedApplication.KeyWindow;
			// Makes sure the key window is the settings window, so the close below closes
			// Preferences and not the main window.
			Assert.IsType<SettingsWindowController> (window.WindowController);
			window.PerformClose (null);
		});

		/// <summary>
		/// Adds one video from the folder and waits until its request finishes. It requires state
		/// Auto, which these tests expect of a video that got its subtitles, and returns the full
		/// path later used to find the row.
		/// </summary>
		string Done (string folder, string name)
		{
			var video = Path.Combine (folder, name);
			AppFixture.OnMain (() => app.Core.AddPaths (new [] { video }));
			var request = app.Finished (video);
			Assert.Equal (RequestState.Auto, AppFixture.OnMain (() => request.State ()));
			return video;
		}

		[Fact]
		public void DoneRowShowsFileAndLanguagesAndDownloadsAnotherResult ()
		{
			// A fresh six-character suffix gives this test its own catalogue folder, so its three
			// subtitles are the only results for this video.
			var known = Path.Combine (AppFixture.Catalogue, "rows-" + Guid.NewGuid ().ToString ("N").Substring (0, 6));
			AppFixture.Video (known, "Row.Movie.2011.mp4", 5301);
			AppFixture.Srt (known, "Row.Movie.2011.en.srt", "Row movie");
			AppFixture.Srt (known, "Row.Movie.2011.en.hi.srt", "Row movie for the hearing impaired");
			AppFixture.Srt (known, "Row.Movie.2011.fr.srt", "Film en rang");
			var folder = AppFixture.NewFolder ("done");
			// Copying keeps the bytes, so the video added below matches this catalogue entry.
			File.Copy (Path.Combine (known, "Row.Movie.2011.mp4"), Path.Combine (folder, "Row.Movie.2011.mp4"));
			var defaults = NSUserDefaults.StandardUserDefaults;
			// The current values are kept here and restored once the download is done.
			var (languages, all) = AppFixture.OnMain (() => (defaults ["Languages"], defaults.BoolForKey ("DownloadAllLanguages")));
			string video;
			// Both languages and "all languages" hold only while Done runs. The finally restores
			// them even when the request fails.
			ApplyLanguages (NSArray.FromStrings ("en", "fr"), true);
			try {
				video = Done (folder, "Row.Movie.2011.mp4");
			} finally {
				ApplyLanguages (languages, all);
			}
			var english = Path.Combine (folder, "Row.Movie.2011.en.srt");
			// With "all languages" on, the French subtitle is saved next to the English one.
			Assert.Contains ("Film en rang", File.ReadAllText (Path.Combine (folder, "Row.Movie.2011.fr.srt")));

			// The done popover: the file, both languages, Reveal, and the other results.
			var done = Assert.IsType<SubtitleDoneViewController> (Popover (video));
			var texts = AppFixture.OnMain (() => Texts (done.View));
			// The label shows the English subtitle's file name without its extension.
			Assert.Contains ("Row.Movie.2011.en", texts);
			Assert.Contains ("English / French", texts);
			AppFixture.OnMain (() => Button (done.View, "Reveal in Finder").PerformClick (null));
			Assert.True (WorkspaceDid ("reveal " + english));
			// The three results are the catalogue folder's English, hearing-impaired English and
			// French files.
			AppFixture.OnMain (() => Button (done.View, "3 results").PerformClick (null));
			var results = Shown<SubtitleResultsViewController> ();

			// The results list: a header row per language, then its results.
			var table = AppFixture.OnMain (() => SelfAndSubviews (results.View).OfType<NSTableView> ().First ());
			// Each row becomes a pair: whether it is a group header, and the text it shows.
			var rows = AppFixture.OnMain (() => Enumerable.Range (0, (int) table.RowCount)
				.Select (r => (table.Source.IsGroupRow (table, r), ((NSTableCellView) table.GetView (0, r, true)).TextField.StringValue)).ToArray ());
			Assert.Equal (new [] { "English", "French" }, rows.Where (r => r.Item1).Select (r => r.Item2));
			// Headers at rows 0 and 3 put the two English results at rows 1 and 2 and the single
			// French result at row 4.
			Assert.Equal (new [] { 0, 3 }, Enumerable.Range (0, rows.Length).Where (r => rows [r].Item1));
			Assert.Equal ("Row.Movie.2011.fr", rows [4].Item2);

			// Only the English result not yet downloaded can be chosen; Download writes it and marks it.
			var request = AppFixture.OnMain (() => app.Core.GetItems ().Last (i => i.SourcePath () == video));
			var before = File.ReadAllText (english);
			// Tries to select each row and keeps the rows where the selection sticks. Headers and
			// the result already on disk must refuse it, which leaves exactly one of rows 1 or 2.
			var chosen = AppFixture.OnMain (() => Enumerable.Range (0, rows.Length).Where (r => { table.SelectRow (r, false); return table.SelectedRow == r; }).ToArray ());
			Assert.Single (chosen);
			Assert.InRange (chosen [0], 1, 2);
			// The state is read in the same main-thread block as the click: the request turns On
			// at once, before the download finishes.
			Assert.Equal (RequestState.On, AppFixture.OnMain (() => { Button (results.View, "Download").PerformClick (null); return request.State (); }));
			AppFixture.WaitUntil (() => AppFixture.OnMain (() => request.State () == RequestState.Auto));
			// Images of rows 1 and 2 are stored from index 0, so row r is images[r - 1]. If chosen
			// is 2, images[1] must be available and images[0], the other English result, none.
			var images = AppFixture.OnMain (() => new [] { 1, 2 }.Select (r => ((NSTableCellView) table.GetView (0, r, true)).ImageView.Image.Name).ToArray ());
			Assert.Equal ("NSStatusAvailable", images [chosen [0] - 1]);
			Assert.Equal ("NSStatusNone", images [2 - chosen [0]]);
			// The request's English subtitle now comes from the chosen row.
			Assert.Equal (rows [chosen [0]].Item2, AppFixture.OnMain (() => Path.GetFileNameWithoutExtension (request.Subtitles () ["en"].GetFileName ())));
			// Without "overwrite existing" the first file stays and the new one is saved beside it.
			var written = AppFixture.OnMain (() => request.SubtitlePaths () ["en"]);
			// The first English file is unchanged, while the new path holds different text from
			// the same catalogue folder.
			Assert.Equal (before, File.ReadAllText (english));
			var after = File.ReadAllText (written);
			Assert.NotEqual (before, after);
			Assert.Contains ("Row movie", after);

			// Done goes back to the done popover, which must appear before it is closed.
			AppFixture.OnMain (() => Button (results.View, "Done").PerformClick (null));
			Shown<SubtitleDoneViewController> ();
			ClosePopover ();
		}

		[Fact]
		public void PlayOffersThePlayerOpensTheOneInstalledOrAsksWhichOfSeveral ()
		{
			var folder = AppFixture.NewFolder ("play");
			File.Copy (Path.Combine (AppFixture.Catalogue, "Known.Movie.2010.mp4"), Path.Combine (folder, "Known.Movie.2010.mp4"));
			var video = Done (folder, "Known.Movie.2010.mp4");
			// Players are looked up as folders in the fake home's Applications folder, so creating
			// an empty .app folder installs one. The finally deletes them all.
			var apps = Path.Combine (AppFixture.Home, "Applications");
			try {
				// No supported player (only another app): the alert offers the default player's download.
				Directory.CreateDirectory (Path.Combine (apps, "TextEdit.app"));
				var done = Assert.IsType<SubtitleDoneViewController> (Popover (video));
				// Queues the first button as the answer to the alert the click below raises, so
				// the test does not block on that alert.
				NSAlert.QueueResponse ((nint) NSAlertButtonReturn.First);
				AppFixture.OnMain (() => Button (done.View, "Play").PerformClick (null));
				// Waits until the workspace records the player's download page being opened.
				AppFixture.WaitUntil (() => WorkspaceDid ("open url https://www.videolan.org/vlc/"));

				// One: the video opens in it.
				Directory.CreateDirectory (Path.Combine (apps, "VLC.app"));
				AppFixture.OnMain (() => Button (done.View, "Play").PerformClick (null));
				// With exactly one supported player installed, Play opens the video in it directly
				// and shows no sheet.
				Assert.True (WorkspaceDid ("open " + video + " with VLC.app"));

				// Several: the Player sheet lists them, and Open opens the chosen one.
				Directory.CreateDirectory (Path.Combine (apps, "IINA.app"));
				var main = AppFixture.OnMain (() => app.Delegate.MainWindowController.Window);
				// The sheet is read in the same block as the click, while it is still attached to
				// the main window.
				var sheet = AppFixture.OnMain (() => { Button (done.View, "Play").PerformClick (null); return main.AttachedSheet; });
				Assert.IsType<PlayerWindowController> (AppFixture.OnMain (() => sheet.WindowController));
				var list = AppFixture.OnMain (() => SelfAndSubviews (sheet.ContentView).OfType<NSTableView> ().First ());
				// The players are expected in this order, which is not the order their folders
				// were made.
				Assert.Equal (new [] { "IINA", "VLC" }, AppFixture.OnMain (() => Enumerable.Range (0, (int) list.RowCount)
					.Select (r => ((NSTableCellView) list.GetView (0, r, true)).TextField.StringValue).ToArray ()));
				AppFixture.OnMain (() => {
					// Selects the first listed player before Open, which opens the video with it
					// and ends the sheet.
					list.SelectRow (0, false);
					Button (sheet.ContentView, "Open").PerformClick (null);
				});
				Assert.True (WorkspaceDid ("open " + video + " with IINA"));
				Assert.Null (AppFixture.OnMain (() => main.AttachedSheet));
			} finally {
				ClosePopover ();
				Directory.Delete (apps, true);
			}
		}

		[Fact]
		public void FailedRowSaysWhyAndRetrySearchesAgain ()
		{
			var folder = AppFixture.NewFolder ("failed");
			// This video has no catalogue entry, so its search fails and the request ends Forced.
			var video = AppFixture.Video (folder, "Nobody.Knows.2012.mp4", 5302);
			AppFixture.OnMain (() => app.Core.AddPaths (new [] { video }));
			var request = app.Finished (video);
			Assert.Equal (RequestState.Forced, AppFixture.OnMain (() => request.State ()));

			var failed = Assert.IsType<SubtitleFailedViewController> (Popover (video));
			Assert.Contains ("No subtitles found", AppFixture.OnMain (() => Texts (failed.View)));
			// Ignore is for videos found in watched folders, not for a video the user added.
			Assert.True (AppFixture.OnMain (() => Button (failed.View, "Ignore").Hidden));

			// Now the service knows it: Retry searches again, the row works, then ends done.
			var known = Path.Combine (AppFixture.Catalogue, "retry-" + Guid.NewGuid ().ToString ("N").Substring (0, 6));
			// Same bytes in a new catalogue folder, so the retried search can match it.
			Directory.CreateDirectory (known);
			File.Copy (video, Path.Combine (known, "Nobody.Knows.2012.mp4"));
			AppFixture.Srt (known, "Nobody.Knows.2012.en.srt", "Found at last");
			// Retry sets the request working at once and closes the popover, which the next line
			// checks.
			Assert.Equal (RequestState.On, AppFixture.OnMain (() => { Button (failed.View, "Retry").PerformClick (null); return request.State (); }));
			Assert.Null (AppFixture.OnMain (() => NSPopover.Current));
			AppFixture.WaitUntil (() => AppFixture.OnMain (() => request.State () == RequestState.Auto));
			Assert.Contains ("Found at last", File.ReadAllText (Path.Combine (folder, "Nobody.Knows.2012.en.srt")));
		}

		[Fact]
		public void IgnoredWatchedVideoLosesItsRowAndStaysIgnored ()
		{
			var folder = AppFixture.NewFolder ("ignored");
			var video = AppFixture.Video (folder, "Home.Video.One.mp4", 5303);
			var defaults = NSUserDefaults.StandardUserDefaults;
			// The watched folders are kept here and written back in the finally, so other tests
			// see the same watching state.
			var watched = AppFixture.OnMain (() => defaults ["WatchedFolders"]);
			// Writing the default alone changes nothing; SyncWithPlatform makes the core apply it.
			void Watch (params string[] folders) => AppFixture.OnMain (() => {
				defaults ["WatchedFolders"] = NSArray.FromStrings (folders);
				app.Core.SyncWithPlatform ();
			});
			try {
				Watch (folder);
				var request = app.Finished (video, 30);
				Assert.Equal (RequestState.Forced, AppFixture.OnMain (() => request.State ()));

				var failed = Assert.IsType<SubtitleFailedViewController> (Popover (video));
				AppFixture.OnMain (() => {
					var ignore = Button (failed.View, "Ignore");
					// Ignore is shown for a video found in a watched folder.
					Assert.False (ignore.Hidden);
					ignore.PerformClick (null);
				});
				Assert.False (Listed (video));
				Assert.Null (AppFixture.OnMain (() => NSPopover.Current));
				// The ignore is stored under IgnoredPaths and written to a preferences plist under
				// the fake home, so it lasts beyond this run.
				Assert.Contains (video, AppFixture.OnMain (() => defaults.StringArrayForKey ("IgnoredPaths")));
				var stored = Directory.GetFiles (Path.Combine (AppFixture.Home, "Library", "Preferences"), "*.plist");
				Assert.Contains (stored, f => File.ReadAllText (f).Contains (video));

				// Scanning the folder again finds a new video there but leaves the ignored one alone.
				Watch ();
				// Unwatching and then watching the folder again makes it be scanned anew.
				var other = AppFixture.Video (folder, "Home.Video.Two.mp4", 5304);
				Watch (folder);
				// Waiting for the new video to finish makes sure the rescan has run before
				// checking that the ignored video got no row.
				app.Finished (other, 30);
				Assert.False (Listed (video));
			} finally {
				AppFixture.OnMain (() => {
					defaults ["WatchedFolders"] = watched;
					app.Core.SyncWithPlatform ();
				});
			}
		}

		[Fact]
		public void ContextMenuClearsOneFinishedRowOrAllButNeverAWorkingOne ()
		{
			var folder = AppFixture.NewFolder ("clear");
			var first = AppFixture.Video (folder, "Clear.One.mp4", 5305);
			var second = AppFixture.Video (folder, "Clear.Two.mp4", 5306);
			var third = AppFixture.Video (folder, "Clear.Three.mp4", 5307);
			AppFixture.OnMain (() => app.Core.AddPaths (new [] { first, second }));
			app.Finished (first);
			app.Finished (second);

			// Clears the last menu first, so a right-click that shows no menu returns null rather
			// than the previous menu.
			NSMenu Menu (int row)
			{
				NSMenu.LastPopUpMenu = null;
				Table.RightClickRowAsUser (row);
				return NSMenu.LastPopUpMenu;
			}
			// Separators become "-" so the whole menu can be compared as one array.
			string[] Titles (NSMenu menu) => menu.Items.Select (i => i.IsSeparatorItem ? "-" : i.Title).ToArray ();

			// Clear removes the finished row under the pointer, and only it.
			AppFixture.OnMain (() => {
				var menu = Menu (Row (first));
				// A finished row offers Clear, a separator and Clear All.
				Assert.Equal (new [] { "Clear", "-", "Clear All" }, Titles (menu));
				menu.ItemWithTitle ("Clear").ClickAsUser ();
			});
			Assert.False (Listed (first));
			Assert.True (Listed (second));

			// A working row offers only Clear All, which removes every finished row and keeps it.
			var request = AppFixture.OnMain (() => {
				// The third video has no catalogue entry. It is added here and checked while it is
				// still working.
				app.Core.AddPaths (new [] { third });
				var working = app.Core.GetItems ().Last (i => i.SourcePath () == third);
				Assert.Equal (RequestState.On, working.State ());
				var menu = Menu (Row (third));
				Assert.Equal (new [] { "Clear All" }, Titles (menu));
				menu.ItemWithTitle ("Clear All").ClickAsUser ();
				// After Clear All no finished row remains, and the table shows exactly the core's
				// items.
				Assert.DoesNotContain (app.Core.GetItems (), i => i.IsFinished ());
				Assert.Equal (app.Core.GetItems ().Length, (int) Table.RowCount);
				return working;
			});
			Assert.False (Listed (second));
			Assert.True (Listed (third));
			app.Finished (third);
			// Once left to finish, the kept request ends Forced because nothing matches it.
			Assert.Equal (RequestState.Forced, AppFixture.OnMain (() => request.State ()));
		}
	}
}
