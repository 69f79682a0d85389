// Stand-in for NSApplication and NSApplicationDelegate of Xamarin.Mac (headless): Main loads the
// main nib named in Info.plist (which creates the delegate), sends the launch notifications, hands
// command-line paths to OpenFiles between them as macOS does, and runs the main-thread queue until
// Terminate or Ctrl-C.
// Sheets are written to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public interface INSApplicationDelegate : INativeObject
	{
	}

	public class NSApplicationDelegate : NSObject, INSApplicationDelegate
	{
		public NSApplicationDelegate () { }
		public NSApplicationDelegate (IntPtr handle) : base (handle) { }

		public virtual void WillFinishLaunching (NSNotification notification) { }
		public virtual void DidFinishLaunching (NSNotification notification) { }
		public virtual void DidBecomeActive (NSNotification notification) { }
		public virtual void WillTerminate (NSNotification notification) { }
		public virtual NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication sender) => NSApplicationTerminateReply.Now;
		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender) => false;
		public virtual bool ApplicationShouldHandleReopen (NSApplication sender, bool hasVisibleWindows) => true;
		public virtual bool OpenFile (NSApplication sender, string filename) => false;

		/// <summary>Without an override each file goes to OpenFile, as AppKit does.</summary>
		public virtual void OpenFiles (NSApplication sender, string[] filenames)
		{
			foreach (var f in filenames)
				OpenFile (sender, f);
		}
	}

	[Register ("NSApplication", true)]
	public class NSApplication : NSResponder
	{
		static NSApplication shared;
		readonly List<NSWindow> windows = new List<NSWindow> ();

		public NSApplication () { }
		public NSApplication (IntPtr handle) : base (handle) { }

		public static NSApplication SharedApplication => System.Threading.LazyInitializer.EnsureInitialized (ref shared, () => new NSApplication ());

		public static void Init () => _ = SharedApplication;

		public INSApplicationDelegate Delegate { get; set; }
		NSApplicationDelegate AppDelegate => Delegate as NSApplicationDelegate;

		public NSWindow KeyWindow { get; internal set; }
		public NSWindow MainWindow { get; internal set; }
		public NSMenu MainMenu { get; set; }
		public bool Active { get; private set; } = true;
		public NSWindow[] Windows => windows.ToArray ();

		/// <summary>Runs the program: loads the main nib, launches the delegate and runs the main loop until Terminate.</summary>
		public static void Main (string[] args)
		{
			var app = SharedApplication;
			app.windows.Clear ();
			app.KeyWindow = app.MainWindow = null;
			var loaded = NibLoader.Load (MainNibName (), null, app);
			if (app.Delegate == null)
				app.Delegate = loaded.OfType<INSApplicationDelegate> ().FirstOrDefault ();
			ConsoleCancelEventHandler onCancel = (s, e) => {
				e.Cancel = true;
				MainLoop.Post (() => app.Terminate (app));
			};
			Console.CancelKeyPress += onCancel;
			MainLoop.Post (() => {
				var d = app.AppDelegate;
				if (d == null)
					return;
				d.WillFinishLaunching (NSNotification.FromName ("NSApplicationWillFinishLaunchingNotification", app));
				var paths = (args ?? new string[0]).Where (a => File.Exists (a) || Directory.Exists (a)).Select (Path.GetFullPath).ToArray ();
				if (paths.Length > 0)
					d.OpenFiles (app, paths);
				d.DidFinishLaunching (NSNotification.FromName ("NSApplicationDidFinishLaunchingNotification", app));
			});
			try {
				MainLoop.Run ();
			} finally {
				Console.CancelKeyPress -= onCancel;
			}
		}

		static string MainNibName () => NSBundle.MainBundle.ObjectForInfoDictionary ("NSMainNibFile")?.ToString () ?? "MainMenu";

		/// <summary>Asks the delegate, tells it the program ends, and stops the main loop.</summary>
		[Export ("terminate:")]
		public void Terminate (NSObject sender)
		{
			var d = AppDelegate;
			if (d != null) {
				if (d.ApplicationShouldTerminate (this) == NSApplicationTerminateReply.Cancel)
					return;
				d.WillTerminate (NSNotification.FromName ("NSApplicationWillTerminateNotification", this));
			}
			MainLoop.Stop ();
		}

		public void ActivateIgnoringOtherApps (bool flag) => Active = true;

		/// <summary>Shows the window as a sheet on the parent; the sheet is written to standard output.</summary>
		public void BeginSheet (NSWindow sheet, NSWindow docWindow)
		{
			if (sheet == null)
				return;
			sheet.SheetParent = docWindow;
			if (docWindow != null)
				docWindow.AttachedSheet = sheet;
			sheet.MakeKeyAndOrderFront (this);
			Console.WriteLine ("Sheet: " + sheet.Title);
		}

		public void EndSheet (NSWindow sheet) => EndSheet (sheet, 0);

		public void EndSheet (NSWindow sheet, nint returnCode)
		{
			if (sheet == null)
				return;
			if (sheet.SheetParent != null && sheet.SheetParent.AttachedSheet == sheet)
				sheet.SheetParent.AttachedSheet = null;
			sheet.SheetParent = null;
		}

		/// <summary>Sends an action: to the target, or with none along the responder chain up to the delegate.</summary>
		public bool SendAction (Selector theAction, NSObject theTarget, NSObject sender)
		{
			var candidates = theTarget != null ? new NSObject[] { theTarget } : new NSObject[] {
				KeyWindow?.WindowController, KeyWindow, MainWindow?.WindowController, MainWindow, this, Delegate as NSObject };
			foreach (var target in candidates) {
				if (target == null)
					continue;
				var method = FindAction (target.GetType (), theAction.Name);
				if (method == null)
					continue;
				method.Invoke (target, method.GetParameters ().Length == 1 ? new object[] { sender } : new object[0]);
				return true;
			}
			return false;
		}

		static MethodInfo FindAction (Type t, string selector)
		{
			for (; t != null; t = t.BaseType)
				foreach (var m in t.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.GetCustomAttributes<ExportAttribute> (true).Any (e => e.Selector == selector))
						return m;
			return null;
		}

		internal void AddWindow (NSWindow w)
		{
			if (!windows.Contains (w))
				windows.Add (w);
		}

		internal void WindowHidden (NSWindow w)
		{
			var next = windows.LastOrDefault (x => x != w && x.IsVisible);
			if (KeyWindow == w)
				KeyWindow = next;
			if (MainWindow == w)
				MainWindow = windows.LastOrDefault (x => x != w && x.IsVisible && !x.IsSheet);
		}

		/// <summary>When the last visible window closes, the delegate may end the program.</summary>
		internal void WindowClosed (NSWindow w, bool wasVisible)
		{
			windows.Remove (w);
			if (wasVisible && !windows.Any (x => x.IsVisible) && AppDelegate != null && AppDelegate.ApplicationShouldTerminateAfterLastWindowClosed (this))
				MainLoop.Post (() => Terminate (this));
		}
	}
}
