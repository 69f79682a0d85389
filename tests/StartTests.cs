/*
 * Checks the app from start: the main window is visible, drops onto its drop zone become rows, and
 * each request ends with a saved subtitle or an error. Two copies of the same catalogue video, one
 * inside a dropped folder, both finish Auto. A symbolic link to a missing file fails with a read
 * error, and the video passed at launch also gets its subtitle.
 */
using System.IO;
using System.Linq;
using AppKit;
using App.Embedding;
using Subtitles2;
using Xunit;

namespace Subtitles.Tests
{
	public class StartTests
	{
		readonly AppFixture app = AppFixture.Instance;

		[Fact]
		public void DroppedVideosAndFolderGetRowsAndSubtitles ()
		{
			var folder = AppFixture.NewFolder ("start");
			var movie = Path.Combine (folder, "Known.Movie.2010.mp4");
			File.Copy (Path.Combine (AppFixture.Catalogue, "Known.Movie.2010.mp4"), movie);
			var inner = Path.Combine (folder, "inner");
			var renamed = Path.Combine (inner, "Known.Movie.2010.mp4");
			Directory.CreateDirectory (inner);
			File.Copy (movie, renamed);
			var unreadable = Path.Combine (folder, "Gone.mp4");
			// The link points nowhere, so reading the video fails.
			File.CreateSymbolicLink (unreadable, "/nonexistent/Gone.mp4");

			var window = AppFixture.OnMain (() => app.Delegate.MainWindowController.Window);
			Assert.True (AppFixture.OnMain (() => window.IsVisible));
			var table = AppFixture.OnMain (() => app.Delegate.MainWindowController.RequestsView);
			// Counted before the drops, so the three new rows can be checked against rows left by
			// earlier tests.
			var rowsBefore = AppFixture.OnMain (() => (int) table.RowCount);

			// The drop zone refuses what is neither a video nor a folder, and takes the rest.
			var notes = Path.Combine (folder, "notes.txt");
			File.WriteAllText (notes, "notes");
			Assert.False (app.Drop (notes));
			// A video and a folder dropped together are both accepted, and the folder's video
			// becomes a row too.
			Assert.True (app.Drop (movie, inner));
			AppFixture.OnMain (() => app.Core.AddPaths (new [] { unreadable }));

			var done = app.Finished (movie);
			Assert.Equal (RequestState.Auto, AppFixture.OnMain (() => done.State ()));
			done = app.Finished (renamed);
			Assert.Equal (RequestState.Auto, AppFixture.OnMain (() => done.State ()));
			var failed = app.Finished (unreadable);
			Assert.Equal (RequestState.Forced, AppFixture.OnMain (() => failed.State ()));
			Assert.Equal ("Could not read video file", AppFixture.OnMain (() => failed.GetErrorMessage ()));
			Assert.Equal (rowsBefore + 3, AppFixture.OnMain (() => (int) table.RowCount));
			// The first new row, at index rowsBefore, is the dropped movie, shown by its file
			// name.
			var cell = AppFixture.OnMain (() => (RequestCellView) table.GetView (0, rowsBefore, true));
			Assert.Equal ("Known.Movie.2010.mp4", AppFixture.OnMain (() => cell.TextField.StringValue));

			Assert.Contains ("Known movie", File.ReadAllText (Path.Combine (folder, "Known.Movie.2010.en.srt")));
			Assert.Contains ("Known movie", File.ReadAllText (Path.Combine (inner, "Known.Movie.2010.en.srt")));
			// The video the program was opened with at launch got its subtitles too.
			AppFixture.WaitUntil (() => File.Exists (Path.ChangeExtension (AppFixture.OpenedAtLaunch, "en.srt")));
		}
	}
}
