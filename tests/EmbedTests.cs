/*
 * Drives the Embed Subtitles window on the main thread: queued panel answers pick files, outlets
 * are read by reflection and clicked, and AppFixture.WaitUntil polls labels, notifications or
 * console text until the work settles. All standard output is copied into Tee's shared buffer, so
 * a test takes Tee.Length as a mark before acting and reads Tee.Since(mark) for only the request
 * log and alerts that followed. Private SubtitleManager fields are swapped by reflection to slow
 * or break the ffmpeg download and are put back in finally blocks. Videos are made and outputs
 * checked by running ffmpeg and ffprobe.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AppKit;
using App.Embedding;
using Foundation;
using Xunit;

namespace Subtitles.Tests
{
	/// <summary>File ▸ Embed Subtitles… as the user does it, with the real ffmpeg the service stand-in serves.</summary>
	public class EmbedTests
	{
		readonly AppFixture app = AppFixture.Instance;

		static EmbedTests ()
		{
			// Runs once for the class, so every later Console write is kept in Tee's static buffer
			// as well as passed on to the previous writer.
			Console.SetOut (new Tee (Console.Out));
		}

		/// <summary>
		/// The ffmpeg install lives under the fixture's HOME and the bundle id, so all tests of the
		/// run share it and deleting the folder forces a fresh download.
		/// </summary>
		static string InstallFolder => Path.Combine (AppFixture.Home, "Library", "Caches", NSBundle.MainBundle.BundleIdentifier, "ffmpeg");

		[Fact]
		public void FirstEmbedDownloadsFfmpegSecondReusesItAndBurnsIn ()
		{
			// The install is per HOME and shared with the other tests: start from none.
			if (Directory.Exists (InstallFolder))
				Directory.Delete (InstallFolder, true);
			var folder = AppFixture.NewFolder ("embed");
			var video = MakeVideo (folder, "clip.mp4", 2);
			var srt = AppFixture.Srt (AppFixture.NewFolder ("embed-subs"), "clip.en.srt", "Hello");
			var first = Path.Combine (folder, "clip-soft.mp4");
			var second = Path.Combine (folder, "clip-burned.mp4");

			var c = OpenEmbedWindow (video);
			// With no subtitle chosen yet the Embed button must be disabled.
			Assert.False (AppFixture.OnMain (() => Outlet<NSButton> (c, "EmbedButton").Enabled));
			ChooseSubtitle (c, srt);
			Assert.Equal ("clip.en.srt", AppFixture.OnMain (() => Outlet<NSTextField> (c, "SubtitlesLabel").StringValue));

			// Over a slow link the time remaining shown counts down as the bytes arrive.
			var url = typeof (Subtitles2.SubtitleManager).GetField ("ffmpegUrl", BindingFlags.NonPublic | BindingFlags.Instance);
			// The real archive URL is read before the field is replaced, so the finally block can
			// put it back even if the waiting below fails.
			var real = AppFixture.OnMain (() => app.Core.GetFfmpegDownloadAsync ()).Result.Item1;
			var label = Outlet<NSTextField> (c, "ProgressLabel");
			var remaining = new System.Collections.Generic.List<int> ();
			var mark = Tee.Length;
			try {
				AppFixture.OnMain (() => url.SetValue (app.Core, SlowCopy (real)));
				Embed (c, first, false);
				// Each poll records the seconds of a countdown reading; polling ends once encoding
				// has begun or the notification for the output has arrived, with a 60 s limit.
				AppFixture.WaitUntil (() => {
					var text = AppFixture.OnMain (() => label.StringValue);
					var m = Regex.Match (text, @"^Downloading files\.\.\. .+ — (\d+) sec remaining$");
					if (m.Success)
						remaining.Add (int.Parse (m.Groups [1].Value));
					return text.StartsWith ("Encoding") || Notification (first) != null;
				}, 60);
			} finally {
				AppFixture.OnMain (() => url.SetValue (app.Core, real));
			}
			// At least three readings, never rising: ordering them descending must give the same
			// list. SlowCopy sends eight parts 0.4 s apart, about 3.2 s in all, so the first
			// reading must lie between 2 and 10 and the last at 0 or 1.
			Assert.True (remaining.Count >= 3);
			Assert.Equal (remaining.OrderByDescending (s => s), remaining);
			Assert.InRange (remaining.First (), 2, 10);
			Assert.InRange (remaining.Last (), 0, 1);
			var notification = WaitForNotification (first, 60);
			// The one logged GET since the mark is SlowCopy's own fetch of the real URL; the
			// program itself downloaded through the slow copy.
			Assert.Single (Regex.Matches (Tee.Since (mark), "GET /download/ffmpeg.gz -> 200"));
			var executable = Path.Combine (InstallFolder, "ffmpeg");
			// Beside the executable the install keeps a file with the lowercase hex SHA-1 of its
			// bytes.
			Assert.Equal (Convert.ToHexStringLower (SHA1.HashData (File.ReadAllBytes (executable))), File.ReadAllText (Path.Combine (InstallFolder, "ffmpeg.sha1")));
			// ffprobe prints one "codec,type,language" line per stream: without burning, the mpeg4
			// picture and aac sound are kept and a mov_text subtitle stream tagged eng is added.
			Assert.Equal (new [] { "mpeg4,video,und", "aac,audio,und", "mov_text,subtitle,eng" }, Probe (first));
			Assert.Equal (1.0, AppFixture.OnMain (() => Outlet<NSProgressIndicator> (c, "ProgressIndicator").DoubleValue));
			Assert.Equal ("clip-soft.mp4", AppFixture.OnMain (() => Outlet<NSTextField> (c, "OutputFilenameLabel").StringValue));
			Assert.Equal ("Finished encoding", notification.Title);

			// The write time is kept so the second embed can prove it reused the install rather
			// than rewriting it.
			var installed = File.GetLastWriteTimeUtc (executable);
			mark = Tee.Length;
			Embed (c, second, true);
			notification = WaitForNotification (second, 60);
			Assert.DoesNotContain ("/download/ffmpeg.gz", Tee.Since (mark));
			Assert.Equal (installed, File.GetLastWriteTimeUtc (executable));
			// Burning re-encodes the picture to h264 and adds no subtitle stream.
			Assert.Equal (new [] { "h264,video,und", "aac,audio,und" }, Probe (second));
			// The burnt-in line, light on the black picture, is of readable height.
			var frame = Path.ChangeExtension (second, "gray");
			// One frame at 1.5 s is dumped as raw 8-bit gray, one byte per pixel of the 320x240
			// picture, row by row.
			Assert.NotNull (Run ("ffmpeg", "-v", "error", "-ss", "1.5", "-i", second, "-frames:v", "1", "-f", "rawvideo", "-pix_fmt", "gray", frame));
			var pixels = File.ReadAllBytes (frame);
			// Counts the rows holding any pixel brighter than 100; on a black picture only the
			// burnt-in text is lit, so 7 to 40 lit rows of 240 mean text of readable height.
			Assert.InRange (Enumerable.Range (0, 240).Count (y => Enumerable.Range (0, 320).Any (x => pixels [y * 320 + x] > 100)), 7, 40);

			// A click on the finished notification brings the window back in front of the main window.
			AppFixture.OnMain (() => {
				// The embed window is hidden and the main window fronted, so only the
				// notification's activation can bring it back.
				c.Window.OrderOut (null);
				app.Delegate.MainWindowController.Window.MakeKeyAndOrderFront (null);
			});
			Assert.False (AppFixture.OnMain (() => c.Window.IsVisible));
			NSUserNotificationCenter.DefaultUserNotificationCenter.Activate (notification);
			Assert.True (AppFixture.OnMain (() => c.Window.IsVisible && c.Window.IsKeyWindow));
			AppFixture.OnMain (() => c.Window.PerformClose (null));
		}

		[Fact]
		public void SourceAsOutputIsRefusedAndWrongSha1FailsTheDownload ()
		{
			// A video the program found subtitles for opens with them chosen.
			var known = AppFixture.NewFolder (Path.Combine ("catalogue", "embed"));
			// The video's name is built from the unique folder name, so it and its .en.srt share a
			// stem that matches no other test's files.
			var name = Path.GetFileName (known).Replace ("embed-", "Embed.Movie.");
			AppFixture.Srt (known, name + ".en.srt", "Hello");
			var folder = AppFixture.NewFolder ("embed-refused");
			var video = Path.Combine (folder, "movie.mp4");
			// The video is copied out of the catalogue, added to the program and waited on, so
			// subtitles are found for it and its window opens with them chosen.
			File.Copy (MakeVideo (known, name + ".mp4", 2), video);
			AppFixture.OnMain (() => app.Core.AddPaths (new [] { video }));
			app.Finished (video);
			var before = File.ReadAllBytes (video);
			var c = OpenEmbedWindow (video);
			Assert.Equal (Path.Combine (folder, "movie.en.srt"), AppFixture.OnMain (() => c.SubtitleFilename));

			var mark = Tee.Length;
			// Choosing the source video itself as output must be refused with a printed message,
			// leaving no output, the source bytes unchanged and the Embed button usable again.
			Embed (c, video, false);
			AppFixture.WaitUntil (() => Tee.Since (mark).Contains ("Cannot overwrite the original video when embedding subtitles"));
			AppFixture.WaitUntil (() => !AppFixture.OnMain (() => c.IsWorking));
			Assert.Null (AppFixture.OnMain (() => c.OutputFilename));
			Assert.Equal (before, File.ReadAllBytes (video));
			Assert.True (AppFixture.OnMain (() => Outlet<NSButton> (c, "EmbedButton").Enabled));

			// The backend names a SHA-1 the downloaded executable does not have.
			var sha1 = typeof (Subtitles2.SubtitleManager).GetField ("ffmpegSha1", BindingFlags.NonPublic | BindingFlags.Instance);
			// The download details are fetched first so the private field holds the backend's
			// SHA-1 before it is saved and replaced.
			Assert.NotNull (AppFixture.OnMain (() => app.Core.GetFfmpegDownloadAsync ()).Result);
			var right = AppFixture.OnMain (() => sha1.GetValue (app.Core));
			var shaFile = Path.Combine (InstallFolder, "ffmpeg.sha1");
			// The current install's recorded SHA-1, or null when there is none, is compared after
			// the failed download to show the install was not touched.
			var installed = File.Exists (shaFile) ? File.ReadAllText (shaFile) : null;
			var output = Path.Combine (folder, "movie-out.mp4");
			try {
				// Forty hex digits, the length of a SHA-1, are set on the main thread; the finally
				// block puts the backend's value back.
				AppFixture.OnMain (() => sha1.SetValue (app.Core, new string ('0', 40)));
				mark = Tee.Length;
				Embed (c, output, false);
				AppFixture.WaitUntil (() => Tee.Since (mark).Contains ("Error encoding video — Could not download required files"), 60);
				AppFixture.WaitUntil (() => !AppFixture.OnMain (() => c.IsWorking));
			} finally {
				AppFixture.OnMain (() => sha1.SetValue (app.Core, right));
			}
			// The archive was fetched with status 200, so the failure comes from the SHA-1 check
			// and not from the transfer.
			Assert.Contains ("GET /download/ffmpeg.gz -> 200", Tee.Since (mark));
			Assert.False (File.Exists (output));
			Assert.Equal (installed, File.Exists (shaFile) ? File.ReadAllText (shaFile) : null);
			Assert.True (AppFixture.OnMain (() => Outlet<NSButton> (c, "EmbedButton").Enabled));
			AppFixture.OnMain (() => c.Window.PerformClose (null));
		}

		[Fact]
		public void StopEndsFfmpegAfterProgressAndTimeRemainingShow ()
		{
			var folder = AppFixture.NewFolder ("embed-stop");
			// Ten seconds of noise take ffmpeg long enough to encode that progress can be seen and
			// the run stopped midway.
			var video = MakeVideo (folder, "long.mp4", 10, true);
			var srt = AppFixture.Srt (folder, "long.en.srt", "Hello");
			var output = Path.Combine (folder, "long-burned.mp4");
			var c = OpenEmbedWindow (video);
			ChooseSubtitle (c, srt);

			var mark = Tee.Length;
			Embed (c, output, true);
			var label = Outlet<NSTextField> (c, "ProgressLabel");
			// Up to 90 s for the label to show a percentage and a remaining time, which appear
			// only once encoding output is being read.
			AppFixture.WaitUntil (() => Regex.IsMatch (AppFixture.OnMain (() => label.StringValue), @"^Encoding\.\.\. \d+% — .+ remaining$"), 90);
			var fraction = AppFixture.OnMain (() => Outlet<NSProgressIndicator> (c, "ProgressIndicator").DoubleValue);
			Assert.InRange (fraction, 0.001, 0.999);
			// The ffmpeg process is recognised by the output path among its arguments.
			Assert.True (FfmpegRunning (output));

			AppFixture.OnMain (() => Outlet<NSButton> (c, "StopButton").PerformClick (null));
			// Stopping clears IsWorking at once, before the process has gone.
			Assert.False (AppFixture.OnMain (() => c.IsWorking));
			AppFixture.WaitUntil (() => !FfmpegRunning (output));
			// Killed, not left to finish: what it wrote is no playable video.
			Assert.Null (Probe (output));
			// The progress area fades out, so the wait ends when its alpha reaches zero.
			AppFixture.WaitUntil (() => AppFixture.OnMain (() => Outlet<NSView> (c, "ProgressContainerView").AlphaValue) == 0);
			Assert.True (AppFixture.OnMain (() => Outlet<NSButton> (c, "EmbedButton").Enabled));
			Assert.DoesNotContain ("Error encoding video", Tee.Since (mark));
			Assert.Null (Notification (output));
			AppFixture.OnMain (() => c.Window.PerformClose (null));
		}

		static EmbedWindowController OpenEmbedWindow (string video)
		{
			// The answer is queued before the menu click, so the open panel the item shows returns
			// this video.
			NSOpenPanel.QueueAnswer (video);
			return AppFixture.OnMain (() => {
				MenuItem (NSApplication.SharedApplication.MainMenu, "Embed Subtitles…").ClickAsUser ();
				// The newest embed window for this video is taken, since earlier tests may leave
				// other embed windows open.
				var controller = NSApplication.SharedApplication.Windows.Select (w => w.WindowController).OfType<EmbedWindowController> ().Last (w => w.Url.Path == video);
				Assert.True (controller.Window.IsKeyWindow);
				return controller;
			});
		}

		static void ChooseSubtitle (EmbedWindowController c, string srt)
		{
			NSOpenPanel.QueueAnswer (srt);
			AppFixture.OnMain (() => Outlet<NSButton> (c, "SelectSubtitleButton").PerformClick (null));
			// Choosing the file completes after the click, so the test waits until the controller
			// holds the path.
			AppFixture.WaitUntil (() => AppFixture.OnMain (() => c.SubtitleFilename) == srt);
		}

		static void Embed (EmbedWindowController c, string output, bool burn)
		{
			NSSavePanel.QueueAnswer (output);
			AppFixture.OnMain (() => {
				var burnButton = Outlet<NSButton> (c, "BurnSubtitleButton");
				// The burn checkbox is clicked only when its state differs from the wanted one, so
				// the call sets it either way.
				if ((burnButton.State == NSCellStateValue.On) != burn)
					burnButton.PerformClick (null);
				Outlet<NSButton> (c, "EmbedButton").PerformClick (null);
			});
		}

		/// <summary>
		/// Depth-first through submenus; the first item with the title wins and null comes back
		/// when there is none.
		/// </summary>
		static NSMenuItem MenuItem (NSMenu menu, string title) =>
			menu.Items.Select (i => i.Title == title ? i : i.Submenu == null ? null : MenuItem (i.Submenu, title)).FirstOrDefault (i => i != null);

		/// <summary>
		/// Outlets are non-public properties; a wrong name gives null from GetProperty and so an
		/// exception here.
		/// </summary>
		static T Outlet<T> (EmbedWindowController c, string name) where T : class =>
			(T) typeof (EmbedWindowController).GetProperty (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (c);

		static NSUserNotification Notification (string output) =>
			NSUserNotificationCenter.DefaultUserNotificationCenter.DeliveredNotifications.LastOrDefault (n => n.UserInfo?.ObjectForKey (new NSString ("filename"))?.ToString () == output);

		static NSUserNotification WaitForNotification (string output, double seconds)
		{
			AppFixture.WaitUntil (() => Notification (output) != null, seconds);
			return Notification (output);
		}

		/// <summary>Whether an ffmpeg process writing this output is running.</summary>
		static bool FfmpegRunning (string output) =>
			Directory.GetDirectories ("/proc").Any (d => {
				try {
					return File.ReadAllText (Path.Combine (d, "cmdline")).Split ('\0').Contains (output);
				} catch (Exception) {
					return false;
				}
			});

		/// <summary>A short black picture, or noise that takes ffmpeg long to encode.</summary>
		static string MakeVideo (string folder, string name, int seconds, bool noise = false)
		{
			var path = Path.Combine (folder, name);
			// Both pictures are 320x240 lavfi sources with a sine tone of the same length; the
			// noise filter changes every frame, which makes encoding slow.
			var picture = noise ? "color=c=gray:s=320x240:d=" + seconds + ",noise=alls=60:allf=t" : "color=c=black:s=320x240:d=" + seconds;
			Assert.NotNull (Run ("ffmpeg", "-v", "error", "-y", "-f", "lavfi", "-i", picture, "-f", "lavfi", "-i", "sine=duration=" + seconds, "-shortest", "-c:v", "mpeg4", path));
			return path;
		}

		/// <summary>Serves the bytes at the url once, in eight parts 0.4 s apart as over a slow link; answers its own url.</summary>
		static string SlowCopy (string url)
		{
			// Port 0 lets the system pick a free port, read back from LocalEndpoint for the
			// returned URL.
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			new Thread (() => {
				using (var client = listener.AcceptTcpClient ())
				using (var stream = client.GetStream ()) {
					var reader = new StreamReader (stream);
					// Request lines are read up to the blank line ending the headers and otherwise
					// ignored.
					while (!string.IsNullOrEmpty (reader.ReadLine ())) { }
					// The whole real body is fetched before the response starts, so Content-Length
					// is exact.
					var bytes = new HttpClient ().GetByteArrayAsync (url).Result;
					stream.Write (Encoding.ASCII.GetBytes ("HTTP/1.1 200 OK\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n"));
					for (int i = 0; i < 8; i++) {
						Thread.Sleep (400);
						// Part i covers bytes i*n/8 up to (i+1)*n/8, so the parts meet with no
						// gap; for n = 10 the bounds are 0,1,2,3,5,6,7,8,10.
						stream.Write (bytes, i * bytes.Length / 8, (i + 1) * bytes.Length / 8 - i * bytes.Length / 8);
					}
				}
				// Only one connection is served; a second request would find the port closed.
				listener.Stop ();
			}) { IsBackground = true }.Start ();
			// The path is never read by the server; any request gets the same bytes.
			return "http://127.0.0.1:" + ((IPEndPoint) listener.LocalEndpoint).Port + "/ffmpeg.gz";
		}

		/// <summary>The streams ffprobe finds in a video, null when it is no playable video.</summary>
		static string [] Probe (string path) =>
			Run ("ffprobe", "-v", "error", "-show_entries", "stream=codec_name,codec_type:stream_tags=language", "-of", "csv=p=0", path)
				?.Split ('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

		static string Run (string file, params string [] args)
		{
			// Only standard output is captured; the result is null whenever the tool exits with a
			// non-zero code.
			var info = new ProcessStartInfo (file) { RedirectStandardOutput = true };
			args.ToList ().ForEach (info.ArgumentList.Add);
			using (var process = Process.Start (info)) {
				// Reading to the end before WaitForExit keeps a full output pipe from blocking the
				// child forever.
				var text = process.StandardOutput.ReadToEnd ();
				process.WaitForExit ();
				return process.ExitCode == 0 ? text : null;
			}
		}

		/// <summary>Keeps what the program and the service stand-in write to standard output.</summary>
		sealed class Tee : TextWriter
		{
			/// <summary>
			/// Static, so the buffer is shared by every Tee and read by the static Length and
			/// Since.
			/// </summary>
			static readonly StringBuilder text = new StringBuilder ();
			readonly TextWriter inner;

			public Tee (TextWriter inner) => this.inner = inner;

			public override Encoding Encoding => inner.Encoding;

			public static int Length {
				get { lock (text) return text.Length; }
			}

			public static string Since (int start)
			{
				lock (text)
					return text.ToString (start, text.Length - start);
			}

			/// <summary>
			/// TextWriter sends its other Write and WriteLine overloads through these two, so both
			/// record and forward every character.
			/// </summary>
			public override void Write (char value)
			{
				lock (text)
					text.Append (value);
				inner.Write (value);
			}

			public override void Write (string value)
			{
				lock (text)
					text.Append (value);
				inner.Write (value);
			}
		}
	}
}
