// Stand-in for NSAlert, NSSavePanel, NSOpenPanel and NSWorkspace of Xamarin.Mac (headless): what
// the user would see is written to standard output. An alert is answered with its first button
// and a panel with Cancel unless a test queued an answer (QueueResponse / QueueAnswer); workspace
// actions are written and recorded in NSWorkspace.Actions instead of opening anything.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSAlert : NSObject
	{
		static readonly Queue<nint> responses = new Queue<nint> ();
		readonly List<NSButton> buttons = new List<NSButton> ();

		public NSAlert () { }
		public NSAlert (IntPtr handle) : base (handle) { }

		/// <summary>Test hook: the next alert is answered with this button return (1000 = first button).</summary>
		public static void QueueResponse (nint response)
		{
			lock (responses)
				responses.Enqueue (response);
		}

		public string MessageText { get; set; } = string.Empty;
		public string InformativeText { get; set; } = string.Empty;
		public NSAlertStyle AlertStyle { get; set; }
		public NSImage Icon { get; set; }
		public NSButton[] Buttons => buttons.ToArray ();
		public NSWindow Window { get; } = new NSWindow ();

		public NSButton AddButton (string title)
		{
			var b = new NSButton { Title = title, Tag = 1000 + buttons.Count };
			buttons.Add (b);
			return b;
		}

		/// <summary>Writes the alert and answers it: a queued response, else the first button.</summary>
		public nint RunModal ()
		{
			var titles = buttons.Count > 0 ? buttons.Select (b => b.Title) : new [] { "OK" };
			Console.WriteLine ("Alert: " + MessageText + " — " + InformativeText + " [" + string.Join (", ", titles) + "]");
			lock (responses)
				return responses.Count > 0 ? responses.Dequeue () : (nint) NSAlertButtonReturn.First;
		}

		public nint RunSheetModal (NSWindow window) => RunModal ();

		public void BeginSheet (NSWindow window) => BeginSheetForResponse (window, null);

		/// <summary>The answer reaches the handler later on the main queue, as a sheet's does.</summary>
		public void BeginSheetForResponse (NSWindow window, Action<nint> onEnded)
		{
			var response = RunModal ();
			if (onEnded == null)
				return;
			if (MainLoop.IsRunning)
				MainLoop.Post (() => onEnded (response));
			else
				onEnded (response);
		}
	}

	public delegate bool NSOpenSavePanelValidate (NSSavePanel panel, NSUrl url, out NSError outError);

	public class NSSavePanel : NSObject
	{
		static readonly Queue<string[]> answers = new Queue<string[]> ();

		public NSSavePanel () { }
		public NSSavePanel (IntPtr handle) : base (handle) { }

		public static NSSavePanel SavePanel => new NSSavePanel ();

		/// <summary>Test hook: the next save panel is confirmed with this path.</summary>
		public static void QueueAnswer (string path)
		{
			lock (answers)
				answers.Enqueue (new [] { path });
		}

		protected virtual string[] TakeAnswer ()
		{
			lock (answers)
				return answers.Count > 0 ? answers.Dequeue () : null;
		}

		public string Title { get; set; }
		public string Message { get; set; }
		public string Prompt { get; set; }
		public string[] AllowedFileTypes { get; set; }
		public bool AllowsOtherFileTypes { get; set; }
		public bool CanCreateDirectories { get; set; } = true;
		public bool ExtensionHidden { get; set; }
		public bool FloatingPanel { get; set; }
		public NSUrl DirectoryUrl { get; set; }
		public string NameFieldStringValue { get; set; } = string.Empty;
		public bool ShowsTagField { get; [Export ("setShowsTagField:")] set; }
		public NSOpenSavePanelValidate ValidateUrl { get; set; }
		public virtual NSUrl Url { get; protected set; }

		/// <summary>Writes the panel and answers it: 1 with a queued path the validator accepts, else 0 (Cancel).</summary>
		public nint RunModal ()
		{
			var paths = TakeAnswer ();
			Console.WriteLine ("Panel: " + GetType ().Name + " → " + (paths == null ? "Cancel" : string.Join (", ", paths)));
			if (paths == null)
				return 0;
			var urls = paths.Select (p => NSUrl.FromFilename (p)).ToArray ();
			if (ValidateUrl != null)
				foreach (var u in urls)
					if (!ValidateUrl (this, u, out var error)) {
						Console.WriteLine ("Panel: " + (error?.LocalizedDescription ?? "invalid") + " → Cancel");
						return 0;
					}
			Accept (urls);
			return 1;
		}

		protected virtual void Accept (NSUrl[] urls) => Url = urls.FirstOrDefault ();

		public void BeginSheet (NSWindow window, Action<nint> resultCallback)
		{
			var result = RunModal ();
			if (resultCallback == null)
				return;
			if (MainLoop.IsRunning)
				MainLoop.Post (() => resultCallback (result));
			else
				resultCallback (result);
		}
	}

	public class NSOpenPanel : NSSavePanel
	{
		static readonly Queue<string[]> answers = new Queue<string[]> ();

		public NSOpenPanel () { }
		public NSOpenPanel (IntPtr handle) : base (handle) { }

		public static NSOpenPanel OpenPanel => new NSOpenPanel ();

		/// <summary>Test hook: the next open panel is confirmed with these paths.</summary>
		public static void QueueAnswer (params string[] paths)
		{
			lock (answers)
				answers.Enqueue (paths);
		}

		protected override string[] TakeAnswer ()
		{
			lock (answers)
				return answers.Count > 0 ? answers.Dequeue () : null;
		}

		public bool CanChooseFiles { get; set; } = true;
		public bool CanChooseDirectories { get; set; }
		public bool AllowsMultipleSelection { get; set; }
		public bool ResolvesAliases { get; set; } = true;
		public NSUrl[] Urls { get; private set; } = new NSUrl[0];

		protected override void Accept (NSUrl[] urls)
		{
			Urls = urls;
			base.Accept (urls);
		}
	}

	public class NSWorkspace : NSObject
	{
		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace ();

		/// <summary>What the program asked the workspace to do, one line each, as written to standard output.</summary>
		public static readonly List<string> Actions = new List<string> ();

		static bool Record (string line)
		{
			lock (Actions)
				Actions.Add (line);
			Console.WriteLine ("Workspace: " + line);
			return true;
		}

		public bool OpenFile (string fullPath) => File.Exists (fullPath) || Directory.Exists (fullPath) ? Record ("open " + fullPath) : false;
		public bool OpenFile (string fullPath, string appName) => File.Exists (fullPath) || Directory.Exists (fullPath) ? Record ("open " + fullPath + " with " + appName) : false;
		public bool OpenUrl (NSUrl url) => Record ("open url " + url?.AbsoluteString);
		public bool SelectFile (string fullPath, string rootFullPath) => Record ("reveal " + fullPath);

		public NSImage IconForFile (string fullPath) => new NSImage (new CoreGraphics.CGSize (32, 32)) { Name = Path.GetExtension (fullPath) };
	}
}
