/*
 * Checks that the bound framework classes keep the values set on them and answer as for an unpaid
 * copy, and that the logger writes only to a Desktop file that already exists. The logger test
 * deletes and creates Subtitles.txt under the fixture's HOME and calls
 * SubtitleLogger.CreateDefault after each change, because the file is looked for then.
 */
using System;
using System.IO;
using App.Embedding;
using Foundation;
using Xunit;

namespace Subtitles.Tests
{
	public class FrameworkAndLoggingTests
	{
		readonly AppFixture app = AppFixture.Instance;

		[Fact]
		public void BoundFrameworksAnswerThroughTheMessageStore ()
		{
			AppFixture.OnMain (() => {
				var updater = Updater.SharedUpdater;
				// The shared updater is one instance on every read.
				Assert.Same (updater, Updater.SharedUpdater);
				updater.AutomaticallyChecksForUpdates = true;
				updater.UpdateCheckInterval = 3600;
				updater.FeedUrl = new NSUrl ("https://example.com/appcast.xml");
				Assert.True (updater.AutomaticallyChecksForUpdates);
				Assert.Equal (3600, updater.UpdateCheckInterval);
				Assert.Equal ("https://example.com/appcast.xml", updater.FeedUrl.ToString ());
				Assert.False (updater.UpdateInProgress);

				// Nothing was bought: the store and the licence answer unpaid.
				var store = PaddleStore.SharedInstance;
				// A null receipt list counts as empty.
				Assert.Empty (store.ValidReceipts ?? new NSObject [0]);
				Assert.Null (store.ReceiptForProductId ("subtitles"));
				Assert.False (PaddleAnalytics.IsOptedIn);

				var message = new MessagePresenter (NSDictionary.FromObjectAndKey (new NSString ("Hi"), new NSString ("title")));
				Assert.False (message.Present ());

				var spinner = new ProgressIndicatorView ();
				spinner.Progress = 0.5f;
				spinner.Animates = true;
				Assert.Equal (0.5f, (float) spinner.Progress);
				Assert.True (spinner.Animates);
			});
		}

		[Fact]
		public void LogGoesToTheDesktopFileOnlyWhenItExists ()
		{
			var desktop = Path.Combine (AppFixture.Home, "Desktop");
			Directory.CreateDirectory (desktop);
			var log = Path.Combine (desktop, "Subtitles.txt");
			File.Delete (log);
			// With no log file present, writing an error creates none.
			SubtitleLogger.CreateDefault ().WriteError ("no file {0}", 1);
			Assert.False (File.Exists (log));

			File.WriteAllText (log, "old");
			var logger = SubtitleLogger.CreateDefault ();
			logger.WriteInfo ("search {0}", "Movie.mp4");
			logger.WriteWarning ("bytes {0}", System.Text.Encoding.UTF8.GetBytes ("text"));
			var lines = File.ReadAllText (log);
			// Logging replaces what the file held before.
			Assert.DoesNotContain ("old", lines);
			// Info lines carry the DEBUG tag.
			Assert.Contains ("[DEBUG]: search Movie.mp4", lines);
			// A byte-array argument is written as its UTF-8 text.
			Assert.Contains ("[WARNING]: bytes text", lines);
			File.Delete (log);
		}
	}
}
