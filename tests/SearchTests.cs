/*
 * Tests subtitle search end to end against the catalogue the fixture serves. Videos are added by
 * drop or AddPaths, the test waits until each request finishes, and the saved .srt files are then
 * compared byte for byte or by content. Other tests call single pieces directly: the OpenSubtitles
 * file hash, episode-tag parsing and matching, language naming, candidate-video rules and the
 * text-encoding converter. Preferences are changed through the real Preferences window, so that
 * closing it applies them, and service URLs through environment variables; each is put back
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AppKit;
using App.Embedding;
using Subtitles2;
using Xunit;

namespace Subtitles.Tests
{
	/// <summary>Find, download, clean and save subtitles, and the rules this rests on.</summary>
	public class SearchTests
	{
		readonly AppFixture app = AppFixture.Instance;
		/// <summary>
		/// Two SRT cue headers with CRLF line ends; a cue is its header, one text line and a blank
		/// line.
		/// </summary>
		const string Block1 = "1\r\n00:00:01,000 --> 00:00:02,000\r\n";
		const string Block2 = "2\r\n00:00:03,000 --> 00:00:04,000\r\n";

		static void ClickMenu (string menu, string item) => AppFixture.OnMain (() =>
			NSApplication.SharedApplication.MainMenu.ItemWithTitle (menu).Submenu.ItemWithTitle (item).ClickAsUser ());

		/// <summary>Opens Preferences… from the menu, changes the app's preferences object and closes the window, which applies them.</summary>
		static void ChangePreferences (Action<IPreferences> change)
		{
			// Relies on this click making Preferences the key window. The change and the close run
			// in one main-thread block.
			ClickMenu ("Subtitles", "Preferences…");
			AppFixture.OnMain (() => {
				var window = NSApplication.SharedApplication.KeyWindow;
				change (((SettingsWindowController) window.WindowController).Preferences);
				window.PerformClose (null);
			});
		}

		/// <summary>
		/// Path.ChangeExtension replaces the last extension, so /f/Movie.mp4 with "en" gives
		/// /f/Movie.en.srt.
		/// </summary>
		string Saved (string video, string lang) => File.ReadAllText (Path.ChangeExtension (video, lang + ".srt"));

		[Fact]
		public void OpenedFolderFindsByTagSeriesAndSubtitlesIoAndCleansBlocks ()
		{
			var cat = AppFixture.Catalogue;
			// The catalogue holds a movie with two cues, a series episode, and a movie kept under
			// sio/.
			AppFixture.Video (cat, "Harbor.Lights.2012.mp4", 201);
			File.WriteAllText (Path.Combine (cat, "Harbor.Lights.2012.en.srt"), Block1 + "Welcome to the harbor\r\n\r\n" + Block2 + "Visit ads.example today\r\n\r\n");
			AppFixture.Video (cat, "Quiet.Street.S01E02.mkv", 211);
			AppFixture.Srt (cat, "Quiet.Street.S01E02.en.srt", "Episode two");
			var sio = AppFixture.Video (cat, "sio/Lantern.Valley.2015.mp4", 221);
			AppFixture.Srt (cat, "sio/Lantern.Valley.2015.en.srt", "Only on subtitles.io");

			var folder = AppFixture.NewFolder ("search");
			var tagged = AppFixture.Video (folder, "Harbor.Lights.2012.mp4", 202);          // other bytes: no hash match
			var episode = AppFixture.Video (folder, "Quiet.Street.S01E02.720p.mkv", 212);   // other bytes and name
			// The sio/ movie is copied with the same bytes but a plain name, so it has to be found
			// by its bytes, not by its name.
			var lantern = Path.Combine (folder, "lantern-valley.mp4");
			File.Copy (sio, lantern);
			var unknown = AppFixture.Video (folder, "Nobody.Knows.1999.mp4", 231);

			// Drop reports whether the folder was accepted; all four videos inside become
			// requests.
			Assert.True (app.Drop (folder));

			foreach (var video in new [] { tagged, episode, lantern }) {
				var row = app.Finished (video);
				Assert.Equal (RequestState.Auto, AppFixture.OnMain (() => row.State ()));
			}
			var failed = app.Finished (unknown);
			Assert.Equal ("No subtitles found", AppFixture.OnMain (() => failed.GetErrorMessage ()));
			// A failed search writes no subtitle file.
			Assert.False (File.Exists (Path.ChangeExtension (unknown, "en.srt")));

			// The saved file keeps both cues and every CRLF, but the second cue's text is replaced
			// by spaces of the same length.
			Assert.Equal (Block1 + "Welcome to the harbor\r\n\r\n" + Block2 + new string (' ', "Visit ads.example today".Length) + "\r\n\r\n", Saved (tagged, "en"));
			Assert.Contains ("Episode two", Saved (episode, "en"));
			Assert.Contains ("Only on subtitles.io", Saved (lantern, "en"));
		}

		[Fact]
		public void AllLanguagesAndTargetEncodingFollowThePreferences ()
		{
			var cat = AppFixture.Catalogue;
			var known = AppFixture.Video (cat, "Two.Tongues.2014.mp4", 241);
			AppFixture.Srt (cat, "Two.Tongues.2014.en.srt", "Hello");
			File.WriteAllBytes (Path.Combine (cat, "Two.Tongues.2014.fr.srt"), Encoding.Latin1.GetBytes (Block1 + "Caf\u00e9 cr\u00e8me\r\n\r\n"));
			var video = Path.Combine (AppFixture.NewFolder ("languages"), "Two.Tongues.2014.mp4");
			File.Copy (known, video);

			// Holders for the current preferences. They are read inside the first change so the
			// finally can write them back.
			string[] languages = null;
			bool all = false;
			var encoding = SubtitleEncoding.Valid;
			ChangePreferences (p => {
				languages = p.GetLanguages ();
				all = p.GetDownloadAllLanguages ();
				encoding = p.GetSubtitleEncoding ();
				p.SetLanguages (new [] { "en", "fr" });
				p.SetDownloadAllLanguages (true);
				p.SetSubtitleEncoding (SubtitleEncoding.Expired);
			});
			try {
				AppFixture.OnMain (() => app.Core.AddPaths (new [] { video }));
				var row = app.Finished (video);
				Assert.Equal (RequestState.Auto, AppFixture.OnMain (() => row.State ()));
			} finally {
				ChangePreferences (p => {
					p.SetLanguages (languages);
					p.SetDownloadAllLanguages (all);
					p.SetSubtitleEncoding (encoding);
				});
			}
			// The UTF-8 byte-order mark followed by the text's UTF-8 bytes.
			byte[] Bom (string text) => new byte [] { 0xef, 0xbb, 0xbf }.Concat (Encoding.UTF8.GetBytes (text)).ToArray ();
			// Both files are expected as UTF-8 with a BOM. The French file, stored as Latin-1 in
			// the catalogue, must therefore be re-encoded, while the English one only gains the
			// prefix.
			Assert.Equal (Bom (Block1 + "Hello\r\n\r\n"), File.ReadAllBytes (Path.ChangeExtension (video, "en.srt")));
			Assert.Equal (Bom (Block1 + "Caf\u00e9 cr\u00e8me\r\n\r\n"), File.ReadAllBytes (Path.ChangeExtension (video, "fr.srt")));
		}

		[Fact]
		public void ServersDownFailTheRowAsNoConnectionAndAReplyThatIsNotXmlAsNotFound ()
		{
			// Binding to port 0 gets a free loopback port. Stopping the listener leaves a URL
			// where connections are refused.
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			var closed = "http://127.0.0.1:" + ((IPEndPoint) listener.LocalEndpoint).Port + "/";
			listener.Stop ();
			var names = new [] { "SUBTITLES_API_URL", "OPENSUBTITLES_URL", "SUBTITLESIO_URL" };
			// Kept so the finally can restore all three variables.
			var saved = names.Select (Environment.GetEnvironmentVariable).ToArray ();
			// Runs one request on its own Platform and SubtitleManager, built after the variables
			// are set and apart from the app's core. It returns the row once the row has finished
			// as Forced.
			SourceFile Fail (params string[] urls)
			{
				var video = Path.Combine (AppFixture.NewFolder ("down"), "Known.Movie.2010.mp4");
				File.Copy (Path.Combine (AppFixture.Catalogue, "Known.Movie.2010.mp4"), video);
				// Sets the variables in the order of names, so every call must pass three URLs.
				for (var i = 0; i < names.Length; i++)
					Environment.SetEnvironmentVariable (names [i], urls [i]);
				var platform = AppFixture.OnMain (() => new Platform (new Preferences (null)));
				var core = AppFixture.OnMain (() => new SubtitleManager (platform));
				AppFixture.OnMain (() => core.AddPaths (new [] { video }));
				SourceFile row = null;
				// Single throws unless the manager holds exactly one item.
				AppFixture.WaitUntil (() => AppFixture.OnMain (() => (row = core.GetItems ().Single ()).IsFinished ()));
				Assert.Equal (RequestState.Forced, AppFixture.OnMain (() => row.State ()));
				// Ignoring the failed video takes its row off a manager that has no listener.
				AppFixture.OnMain (() => { platform.AddIgnoredPath (video); core.SyncWithPlatform (); });
				Assert.Empty (AppFixture.OnMain (() => core.GetItems ()));
				Assert.False (File.Exists (Path.ChangeExtension (video, "en.srt")));
				return row;
			}
			try {
				// All three services point at the closed port, so every search fails to connect.
				var down = Fail (closed + "api/", closed + "xml-rpc", closed + "sio/api/v2");
				Assert.StartsWith ("Could not connect to", AppFixture.OnMain (() => down.GetErrorMessage ()));
				// The backend's root answers "ok", which is not XML.
				var notXml = Fail (saved [0], saved [0], saved [2]);
				Assert.Equal ("No subtitles found", AppFixture.OnMain (() => notXml.GetErrorMessage ()));
			} finally {
				for (var i = 0; i < names.Length; i++)
					Environment.SetEnvironmentVariable (names [i], saved [i]);
			}
		}

		[Fact]
		public void OpenSubtitlesHashIsSizePlusHeadAndTailSums ()
		{
			var folder = AppFixture.NewFolder ("hash");
			foreach (var size in new [] { 300001, 1000 }) {   // longer than 128 KiB (odd tail), shorter than one chunk
				var path = AppFixture.Video (folder, size + ".mp4", size, size);
				var bytes = File.ReadAllBytes (path);
				// The hash starts from the file size and adds every 8-byte word, read by
				// BitConverter, of the first and last 64 KiB. It wraps on overflow.
				ulong expected = (ulong) size;
				// For 1000 bytes both starts are 0, so the one head chunk is summed twice, with
				// its bytes past 1000 left zero. For 300001 the tail starts at 234465.
				foreach (var start in new [] { 0, Math.Max (0, size - 65536) }) {
					var chunk = new byte [65536];
					Array.Copy (bytes, start, chunk, 0, Math.Min (65536, size - start));
					for (var i = 0; i < chunk.Length; i += 8)
						expected = unchecked (expected + BitConverter.ToUInt64 (chunk, i));
				}
				using (var stream = File.OpenRead (path)) {
					var hash = OpenSubtitlesClient.ComputeStreamHashAsync (stream).Result;
					// The hash is 16 lowercase hex digits and comes with the size. The stream is
					// expected back at position 0.
					Assert.Equal (expected.ToString ("x16"), hash.Item1);
					Assert.Equal (size, hash.Item2);
					Assert.Equal (0, stream.Position);
				}
			}
		}

		[Fact]
		public void EpisodeTagReadsSeasonAndEpisodeAndMatchesReleases ()
		{
			// S02E03-E04 reads as season 2, episode 3, and the series name has spaces in place of
			// dots.
			var tag = new EpisodeTag ("The.Office.S02E03-E04.720p");
			Assert.Equal (("The Office", 2, 3), (tag.SeriesName, tag.Season, tag.Episode));
			// Separators and letter case do not matter, but a different episode or a different
			// series does not match.
			Assert.True (tag.Matches ("The Office S02E03 HDTV", "the.office.s02e03.srt"));
			Assert.False (tag.Matches ("The.Office.S02E05", "The.Office.S02E05.en.srt"));
			Assert.False (tag.Matches ("Other.Show.S02E03", "Other.Show.S02E03.en.srt"));

			var cross = new EpisodeTag ("Show [1x02] Pilot");
			Assert.Equal (("Show", 1, 2), (cross.SeriesName, cross.Season, cross.Episode));
			// The NxM form is read inside brackets; this test expects Show.1x02 to give season 0.
			Assert.Equal (0, new EpisodeTag ("Show.1x02").Season);
			var special = new EpisodeTag ("Show.S00E05.HDTV");
			Assert.Equal (("Show", 0, 5), (special.SeriesName, special.Season, special.Episode));

			// A name with no episode tag has no series name and matches any release.
			var movie = new EpisodeTag ("Known.Movie.2010");
			Assert.Null (movie.SeriesName);
			Assert.True (movie.Matches ("Any Release", "any.srt"));
			// A distance of 0 here shows that dots, spaces and the .srt extension do not count.
			Assert.Equal (0, movie.GetDistance ("Known Movie 2010.srt"));
			Assert.True (movie.GetDistance ("Known.Movie.2010.srt") < movie.GetDistance ("Other.Movie.2010.srt"));
		}

		[Fact]
		public void SubtitleNamesAndCandidateVideos ()
		{
			// Daily gives a hyphenated code, Weekly a language name joined with an underscore, and
			// Never or a null code an empty string.
			Assert.Equal ("pt-BR", SubtitleManager.FormatLanguage ("pt_BR", FilenameStyle.Daily));
			Assert.Equal ("Portuguese_Brazil", SubtitleManager.FormatLanguage ("pt_BR", FilenameStyle.Weekly));
			Assert.Equal ("French", SubtitleManager.FormatLanguage ("fr", FilenameStyle.Weekly));
			Assert.Equal ("", SubtitleManager.FormatLanguage ("fr", FilenameStyle.Never));
			Assert.Equal ("", SubtitleManager.FormatLanguage (null, FilenameStyle.Daily));

			var core = app.Core;
			// Letter case of the name is ignored and an extra dotted part after the name is
			// accepted. A different base name, a non-.srt file or another video does not count.
			Assert.True (core.HasSubtitleFor ("/v/Movie.mp4", new [] { "/v/Movie.mp4", "/v/Movie.en.srt" }));
			Assert.True (core.HasSubtitleFor ("/v/Movie.mp4", new [] { "/v/MOVIE.srt" }));
			Assert.True (core.HasSubtitleFor ("/v/Movie.mp4", new [] { "/v/Movie.en-1.srt" }));
			Assert.False (core.HasSubtitleFor ("/v/Movie.mp4", new [] { "/v/Movie 2.en.srt", "/v/Movie.en.sub", "/v/Movie.mkv" }));

			// Sample names are refused unless the second argument is true; the other listed names
			// and the empty string are refused too.
			Assert.True (core.IsCandidate ("/v/Movie.mkv", false));
			foreach (var name in new [] { "/v/Movie-sample.mkv", "/v/Sample.mkv", "/v/sample-movie.mkv", "/v/RARBG.com.mp4", "" })
				Assert.False (core.IsCandidate (name, false), name);
			Assert.True (core.IsCandidate ("/v/Movie-sample.mkv", true));
		}

		[Fact]
		public void EncoderConvertsWindows1252ToUtf8 ()
		{
			var cp1252 = new byte [] { (byte) 'C', (byte) 'a', (byte) 'f', 0xe9, (byte) ' ', 0x96, (byte) ' ', 0x80 };
			var encoder = new App.Logging.TextEncodingConverter ();
			// Converting with Disputed then Invalid turns the bytes above 0x7f into the expected
			// characters. Swapping the two must give back the exact original bytes.
			Assert.Equal ("Caf\u00e9 \u2013 \u20ac", Encoding.UTF8.GetString (encoder.Convert (cp1252, SubtitleEncoding.Disputed, SubtitleEncoding.Invalid)));
			Assert.Equal (cp1252, encoder.Convert (Encoding.UTF8.GetBytes ("Caf\u00e9 \u2013 \u20ac"), SubtitleEncoding.Invalid, SubtitleEncoding.Disputed));
		}
	}
}
