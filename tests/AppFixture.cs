using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AppKit;
using Foundation;
using Subtitles;
using Subtitles2;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Subtitles.Tests
{
	/// <summary>
	/// One running program per test run, started the way a user starts it (its entry point, through
	/// NSApplication.Main and MainMenu.xib), pointed at the service stand-in, with its own HOME.
	/// </summary>
	public sealed class AppFixture
	{
		public static readonly string Root = Path.Combine (Path.GetTempPath (), "subtitles-tests-" + Environment.ProcessId);
		public static readonly string Home = Path.Combine (Root, "home");
		public static readonly string Catalogue = Path.Combine (Root, "catalogue");
		/// <summary>A video the program is opened with at launch, as Finder's Open With does.</summary>
		public static readonly string OpenedAtLaunch = Path.Combine (Root, "launch", "Known.Movie.2010.mp4");
		public static int Port { get; private set; }

		static AppFixture instance;

		public static AppFixture Instance {
			get {
				lock (typeof (AppFixture))
					return instance ?? (instance = new AppFixture ());
			}
		}

		public AppDelegate Delegate { get; private set; }

		AppFixture ()
		{
			Directory.CreateDirectory (Home);
			Directory.CreateDirectory (Catalogue);
			Environment.SetEnvironmentVariable ("HOME", Home);
			Video (Catalogue, "Known.Movie.2010.mp4", 1);
			Srt (Catalogue, "Known.Movie.2010.en.srt", "Known movie");
			Srt (Catalogue, "Known.Movie.2010.fr.srt", "Film connu");
			File.WriteAllText (Path.Combine (Catalogue, "catalogue.json"), "{ \"accounts\": { \"alice\": \"secret\" }, " +
				"\"replacements\": { \"text\": [ { \"regexp\": false, \"search\": \"Visit ads.example\", \"replacement\": \"\", \"delete_block\": true } ], \"timing\": [] } }");
			Directory.CreateDirectory (Path.GetDirectoryName (OpenedAtLaunch));
			File.Copy (Path.Combine (Catalogue, "Known.Movie.2010.mp4"), OpenedAtLaunch);
			StartServices ();
			Exception failure = null;
			var thread = new Thread (() => {
				try {
					typeof (AppDelegate).Assembly.EntryPoint.Invoke (null, new object [] { new [] { OpenedAtLaunch } });
				} catch (Exception e) {
					failure = e;
				}
			}) { IsBackground = true };
			thread.Start ();
			WaitUntil (() => failure != null || NSApplication.SharedApplication.Delegate is AppDelegate d && d.Core != null, 120);
			if (failure != null)
				throw failure;
			Delegate = (AppDelegate) NSApplication.SharedApplication.Delegate;
		}

		static void StartServices ()
		{
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			Port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop ();
			var services = System.Reflection.Assembly.Load ("Services");
			new Thread (() => services.EntryPoint.Invoke (null, new object [] { new [] { Port.ToString (), Catalogue } })) { IsBackground = true }.Start ();
			var url = "http://127.0.0.1:" + Port + "/";
			Environment.SetEnvironmentVariable ("SUBTITLES_API_URL", url + "api/");
			Environment.SetEnvironmentVariable ("OPENSUBTITLES_URL", url + "xml-rpc");
			Environment.SetEnvironmentVariable ("SUBTITLESIO_URL", url + "sio/api/v2");
			WaitUntil (() => {
				try {
					using (var client = new System.Net.Http.HttpClient ())
						return client.GetAsync (url + "api/").Result.IsSuccessStatusCode;
				} catch (Exception) {
					return false;
				}
			}, 120);
		}

		public SubtitleManager Core => Delegate.Core;

		/// <summary>Runs on the program's main thread, as the user's actions do.</summary>
		public static T OnMain<T> (Func<T> func) => MainLoop.Invoke (func);

		public static void OnMain (Action action) => MainLoop.Invoke (action);

		public static void WaitUntil (Func<bool> condition, double seconds = 20)
		{
			var end = DateTime.UtcNow.AddSeconds (seconds);
			while (!condition ()) {
				if (DateTime.UtcNow > end)
					throw new TimeoutException ("condition not met in " + seconds + " s");
				Thread.Sleep (50);
			}
		}

		/// <summary>Drags the paths over the main window and drops them, as the user does; true when it took them.</summary>
		public bool Drop (params string [] paths) => OnMain (() => {
			var board = new NSPasteboard ();
			board.SetPropertyListForType (NSArray.FromStrings (paths), NSPasteboard.NSFilenamesType);
			return Delegate.MainWindowController.DropView.DropAsUser (new NSDraggingInfo (board, null));
		});

		/// <summary>Waits until the program's row for the video has finished, done or failed.</summary>
		public SourceFile Finished (string video, double seconds = 20)
		{
			SourceFile row = null;
			WaitUntil (() => (row = OnMain (() => Core.GetItems ().LastOrDefault (i => i.SourcePath () == video))) != null && OnMain (() => row.IsFinished ()), seconds);
			return row;
		}

		/// <summary>A folder of its own for a test's videos.</summary>
		public static string NewFolder (string name)
		{
			var path = Path.Combine (Root, name + "-" + Guid.NewGuid ().ToString ("N").Substring (0, 6));
			Directory.CreateDirectory (path);
			return path;
		}

		/// <summary>A stand-in video: bytes of its own, so its hash is its own.</summary>
		public static string Video (string folder, string name, int seed, int size = 200000)
		{
			var bytes = new byte [size];
			new Random (seed).NextBytes (bytes);
			var path = Path.Combine (folder, name);
			Directory.CreateDirectory (Path.GetDirectoryName (path));
			File.WriteAllBytes (path, bytes);
			return path;
		}

		public static string Srt (string folder, string name, string text)
		{
			var path = Path.Combine (folder, name);
			File.WriteAllText (path, "1\r\n00:00:01,000 --> 00:00:02,000\r\n" + text + "\r\n\r\n");
			return path;
		}
	}
}
