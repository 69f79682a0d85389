/*
 * Works the Preferences window as a user would: the menu item opens it, toolbar items switch
 * pages, and controls are found by type and title in the view tree and clicked on the main thread.
 * What was saved is checked through Restarted, which builds Preferences over a user defaults newly
 * read from the plist and then puts the shared instance back, so the running program is left
 * alone. The window and the stored defaults are shared by all tests of the run, so each test puts
 * back what it changed in a finally block, through the window or Restore.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using App.Embedding;
using Foundation;
using Xunit;
using static Subtitles.Tests.AppFixture;

namespace Subtitles.Tests
{
	public class PreferencesTests
	{
		readonly AppFixture app = Instance;

		/// <summary>Opens the window as the user does: the "Preferences…" menu item.</summary>
		static SettingsWindowController Open ()
		{
			OnMain (() => Item (NSApplication.SharedApplication.MainMenu, "Preferences…").ClickAsUser ());
			// After the click the key window is the settings window, so its controller is taken
			// from there.
			return OnMain (() => (SettingsWindowController) NSApplication.SharedApplication.KeyWindow.WindowController);
		}

		/// <summary>
		/// Depth-first through submenus; null when no item has the title.
		/// </summary>
		static NSMenuItem Item (NSMenu menu, string title) =>
			menu.Items.Select (i => i.Title == title ? i : i.Submenu == null ? null : Item (i.Submenu, title)).FirstOrDefault (i => i != null);

		/// <summary>Clicks the toolbar item and answers the page the window then shows.</summary>
		static NSView Page (SettingsWindowController c, string label)
		{
			// First throws when no toolbar item has the label; the content view is read after the
			// click, when it shows the new page.
			OnMain (() => c.Window.Toolbar.Items.First (i => i.Label == label).ClickAsUser ());
			return OnMain (() => c.Window.ContentView);
		}

		/// <summary>
		/// Pre-order search: the view itself when it is a T that matches, else the first hit among
		/// its subviews, else null.
		/// </summary>
		static T Find<T> (NSView view, Func<T, bool> match = null) where T : NSView =>
			view is T t && (match == null || match (t)) ? t : view.Subviews.Select (v => Find (v, match)).FirstOrDefault (v => v != null);

		static void Close (SettingsWindowController c) => OnMain (() => {
			// Only a visible window is closed, so Close may run twice, as in a test body and its
			// finally block.
			if (c.Window.IsVisible)
				c.Window.PerformClose (null);
		});

		/// <summary>Sets stored preferences and closes the window, which hands them to the running program.</summary>
		static void Restore (Action<IPreferences> restore)
		{
			var c = Open ();
			OnMain (() => restore (c.Preferences));
			Close (c);
		}

		/// <summary>The preferences a restarted program reads: a fresh user defaults from the file.</summary>
		static Preferences Restarted () => OnMain (() => {
			// The shared instance is held so it can be put back after the fresh one is built.
			var shared = NSUserDefaults.StandardUserDefaults;
			NSUserDefaults.ResetStandardUserDefaults ();
			try {
				return new Preferences (null);
			} finally {
				// The private static field is set by reflection because ResetStandardUserDefaults
				// only drops the instance and cannot restore one.
				typeof (NSUserDefaults).GetField ("standard", BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, shared);
			}
		});

		static string LoginItemsFile => Path.Combine (Home, "Library", "LoginItems.txt");

		/// <summary>
		/// The login items file is checked for a line that is the bundle's URL.
		/// </summary>
		static bool InLoginItems () => File.Exists (LoginItemsFile) && File.ReadAllLines (LoginItemsFile).Contains (OnMain (() => NSBundle.MainBundle.BundleUrl.ToString ()));

		/// <summary>
		/// Reads the text of the cell view in column 0 of the row, creating the view if needed.
		/// </summary>
		static string Text (NSTableView table, int row) => OnMain (() => ((NSTableCellView) table.GetView (0, row, true)).TextField.StringValue);

		[Fact]
		public void GeneralSwitchesAreStoredSurviveARestartOpenAtLoginIsALoginItemAndTheIconShows ()
		{
			var titles = new [] { "Overwrite existing subtitles", "Open at login", "Show icon in the menu bar" };
			// Two passes: the first turns all three switches on, the second turns them back off,
			// so the test ends as it began.
			foreach (var on in new [] { true, false }) {
				var c = Open ();
				var page = Page (c, "General");
				foreach (var title in titles) {
					var button = OnMain (() => Find<NSButton> (page, b => b.Title == title));
					// Each switch must start opposite to the pass's target, so one click sets it.
					Assert.Equal (!on, OnMain (() => button.State == NSCellStateValue.On));
					OnMain (() => button.PerformClick (null));
				}
				Close (c);
				var restarted = Restarted ();
				Assert.Equal (on, restarted.GetOverwriteExisting ());
				Assert.Equal (on, restarted.GetStatusBarIcon ());
				Assert.Equal (on, OnMain (() => LoginItems.IsRegisteredAsLoginItem ()));
				Assert.Equal (on, InLoginItems ());
				// The menu-bar icon shows while the switch is on, and a click brings the main window back.
				var items = OnMain (() => NSStatusBar.SystemStatusBar.Items);
				// One status item while the icon switch is on, none while it is off.
				Assert.Equal (on ? 1 : 0, items.Length);
				if (on) {
					var main = app.Delegate.MainWindowController.Window;
					OnMain (() => main.OrderOut (null));
					OnMain (() => items [0].Button.PerformClick (null));
					Assert.True (OnMain (() => main.IsVisible && main.IsKeyWindow));
				}
			}
		}

		[Fact]
		public void LanguagesSheetAddsFirstRemovalKeepsOneDragReordersAndMovesThePrimaryLabel ()
		{
			var c = Open ();
			var original = OnMain (() => c.Preferences.GetLanguages ());
			try {
				// Starts from English only; ReloadData is needed since the list was set directly,
				// not through the table.
				OnMain (() => c.Preferences.SetLanguages (new [] { "en" }));
				var page = Page (c, "Languages");
				var table = OnMain (() => Find<NSTableView> (page));
				var segments = OnMain (() => Find<NSSegmentedControl> (page));
				OnMain (() => table.ReloadData ());

				// Segment 0 opens the add sheet, whose list leaves out languages already chosen.
				OnMain (() => segments.ClickSegmentAsUser (0));
				var sheet = OnMain (() => c.Window.AttachedSheet);
				var languages = OnMain (() => (LanguagesWindowController) sheet.WindowController);
				Assert.DoesNotContain ("en", OnMain (() => languages.Languages));
				var sheetTable = OnMain (() => Find<NSTableView> (sheet.ContentView));
				// A double click on French adds it at the top and closes the sheet; the top row
				// carries the primary label.
				OnMain (() => sheetTable.DoubleClickRowAsUser (Array.IndexOf (languages.Languages, "fr")));
				Assert.Null (OnMain (() => c.Window.AttachedSheet));
				Assert.Equal (new [] { "fr", "en" }, OnMain (() => c.Preferences.GetLanguages ()));
				Assert.Equal (2, OnMain (() => (int) table.RowCount));
				Assert.Contains ("primary language", Text (table, 0));
				Assert.StartsWith ("French", Text (table, 0));
				Assert.DoesNotContain ("primary language", Text (table, 1));

				// Dragging row 1 to 0 puts English first, and the primary label follows the top
				// row.
				Assert.True (OnMain (() => table.DragRowAsUser (1, 0)));
				Assert.Equal (new [] { "en", "fr" }, OnMain (() => c.Preferences.GetLanguages ()));
				Assert.StartsWith ("English", Text (table, 0));
				Assert.Contains ("primary language", Text (table, 0));
				Assert.DoesNotContain ("primary language", Text (table, 1));

				// Removing the top row twice: the first removes English, the second is refused, so
				// one language always stays.
				for (int i = 0; i < 2; i++)
					OnMain (() => {
						table.SelectRow (0, false);
						segments.ClickSegmentAsUser (1);
					});
				Assert.Equal (new [] { "fr" }, OnMain (() => c.Preferences.GetLanguages ()));
				Assert.Equal (1, OnMain (() => (int) table.RowCount));
				Assert.Contains ("primary language", Text (table, 0));
			} finally {
				OnMain (() => c.Preferences.SetLanguages (original));
				Close (c);
			}
		}

		[Fact]
		public void ARightAccountSignsInAndAWrongOneIsRefused ()
		{
			var c = Open ();
			var page = Page (c, "OpenSubtitles");
			// NSSecureTextField is an NSTextField, so it is excluded by type to find the empty
			// user name field.
			var user = OnMain (() => Find<NSTextField> (page, f => !(f is NSSecureTextField) && f.StringValue == ""));
			var password = OnMain (() => Find<NSSecureTextField> (page));
			var signIn = OnMain (() => Find<NSButton> (page, b => b.Title == "Sign In"));
			// The "Signed in" label is always present; only its alpha shows whether sign-in
			// succeeded.
			var signedIn = OnMain (() => Find<NSTextField> (page, f => f.StringValue == "Signed in"));
			var output = new StringWriter ();
			var console = Console.Out;
			// Console output is swapped for a synchronized writer to catch the alert text written
			// from other threads; the previous writer comes back in finally.
			Console.SetOut (TextWriter.Synchronized (output));
			try {
				// A wrong password first, then the right one, with the same user name.
				foreach (var secret in new [] { "wrong", "secret" }) {
					OnMain (() => {
						user.SetStringValueAsUser ("alice");
						password.SetStringValueAsUser (secret);
						signIn.PerformClick (null);
					});
					// The Sign In button is disabled while an attempt runs, so its re-enabling
					// marks the end.
					WaitUntil (() => OnMain (() => signIn.Enabled));
					var stored = OnMain (() => c.Preferences.TryGetAccount (out var u, out var p) ? u + "/" + p : null);
					if (secret == "wrong") {
						Assert.Contains ("Alert: Could not sign in", output.ToString ());
						Assert.Null (stored);
						Assert.Equal ("Sign In", OnMain (() => signIn.Title));
						Assert.Equal (0, OnMain (() => (double) signedIn.AlphaValue));
					} else {
						Assert.Equal ("alice/secret", stored);
						Assert.Equal ("Sign Out", OnMain (() => signIn.Title));
						Assert.Equal (1, OnMain (() => (double) signedIn.AlphaValue));
					}
				}
			} finally {
				Console.SetOut (console);
				// After the successful sign-in the button reads Sign Out, so a click signs out and
				// no account may remain stored.
				OnMain (() => signIn.PerformClick (null));
				Assert.False (OnMain (() => c.Preferences.TryGetAccount (out var u, out var p)));
				Close (c);
			}
		}

		[Fact]
		public void FileNameStyleChangesTheHintTurnsAllLanguagesOffForNoneAndTheNextDownloadFollows ()
		{
			var c = Open ();
			var languages = OnMain (() => c.Preferences.GetLanguages ());
			var style = OnMain (() => c.Preferences.GetFilenameStyle ());
			var all = OnMain (() => c.Preferences.GetDownloadAllLanguages ());
			try {
				OnMain (() => c.Preferences.SetLanguages (new [] { "en", "fr" }));
				var page = Page (c, "Advanced");
				// The file name style popup is the one whose first item is None; item 1 adds the
				// language code to the name.
				var names = OnMain (() => Find<NSPopUpButton> (page, p => p.ItemAtIndex (0)?.Title == "None"));
				var hint = OnMain (() => Find<NSTextField> (page, f => f.StringValue.StartsWith ("video.mp4")));
				var allLanguages = OnMain (() => Find<NSButton> (page, b => b.Title == "Download all languages"));

				OnMain (() => names.SelectItemAsUser (1));
				Assert.Equal ("video.mp4 → video.en.srt", OnMain (() => hint.StringValue));
				Assert.True (OnMain (() => allLanguages.Enabled));
				// Download all languages is turned on if not already, so the switch to None can be
				// seen turning it off.
				if (OnMain (() => allLanguages.State) != NSCellStateValue.On)
					OnMain (() => allLanguages.PerformClick (null));
				Assert.True (OnMain (() => c.Preferences.GetDownloadAllLanguages ()));

				// Choosing None drops the language code, clears Download all languages and
				// disables it.
				OnMain (() => names.SelectItemAsUser (0));
				Assert.Equal ("video.mp4 → video.srt", OnMain (() => hint.StringValue));
				Assert.Equal (NSCellStateValue.Off, OnMain (() => allLanguages.State));
				Assert.False (OnMain (() => allLanguages.Enabled));
				// Closing hands the settings to the program; with two languages set, the download
				// that follows must still write a single subtitle without a language code.
				Close (c);

				var folder = NewFolder ("names");
				var movie = Path.Combine (folder, "Known.Movie.2010.mp4");
				File.Copy (Path.Combine (Catalogue, "Known.Movie.2010.mp4"), movie);
				OnMain (() => app.Core.AddPaths (new [] { movie }));
				app.Finished (movie);
				Assert.Equal (new [] { "Known.Movie.2010.srt" }, Directory.GetFiles (folder, "*.srt").Select (Path.GetFileName));
				Assert.Contains ("Known movie", File.ReadAllText (Path.Combine (folder, "Known.Movie.2010.srt")));
			} finally {
				// Close is harmless if the window already closed; Restore opens a new window to
				// put back the three saved values.
				Close (c);
				Restore (p => {
					p.SetLanguages (languages);
					p.SetFilenameStyle (style);
					p.SetDownloadAllLanguages (all);
				});
			}
		}
	}
}
