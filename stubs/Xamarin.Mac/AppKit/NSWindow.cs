// Stand-in for NSWindow, NSScreen, NSWindowController, NSViewController, NSPopover and NSToolbar of
// Xamarin.Mac (headless): windows and popovers keep their state (shown, key, frame, title) without
// being drawn; controllers load their .xib on first use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	/// <summary>
	/// Nothing in this file calls this delegate.
	/// </summary>
	public delegate bool NSObjectPredicate (NSObject sender);

	public class NSScreen : NSObject
	{
		/// <summary>
		/// The stub has one fixed screen, unlike AppKit, which reports the displays that are
		/// actually attached.
		/// </summary>
		public static NSScreen MainScreen { get; } = new NSScreen ();
		public static NSScreen[] Screens => new [] { MainScreen };
		/// <summary>
		/// The scale is always 1 here, while AppKit gives the display's real factor, which is 2 on
		/// a Retina screen.
		/// </summary>
		public nfloat BackingScaleFactor => 1;
		/// <summary>
		/// The frames are fixed sizes, not read from a display, so code that positions windows from
		/// them always sees the same screen.
		/// </summary>
		public CGRect Frame => new CGRect (0, 0, 1920, 1080);
		public CGRect VisibleFrame => new CGRect (0, 0, 1920, 1057);
	}

	[Register ("NSWindow", true)]
	public class NSWindow : NSResponder
	{
		CGRect frame;
		NSView contentView;
		readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton> ();

		public NSWindow () { }
		public NSWindow (IntPtr handle) : base (handle) { }
		protected NSWindow (NSObjectFlag t) : base (t) { }
		[Export ("initWithCoder:")]
		public NSWindow (NSCoder coder) : base (coder)
		{
			var e = coder?.Element;
			if (e == null)
				return;
			Title = (string) e.Attribute ("title") ?? string.Empty;
			frame = NibLoader.ReadRect (e, "contentRect");
			var content = e.Elements ().FirstOrDefault (c => (string) c.Attribute ("key") == "contentView");
			if (content != null)
				ContentView = NibLoader.For (coder).Create (content) as NSView;
		}

		public event EventHandler WillClose;

		/// <summary>Asked by PerformClose before the window closes; false keeps it open.</summary>
		public NSObjectPredicate WindowShouldClose { get; set; }

		public virtual string Title { get; set; } = string.Empty;
		public virtual CGRect Frame => frame;
		public virtual bool IsVisible { get; private set; }
		public virtual bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;
		public virtual NSToolbar Toolbar { get; set; }
		public virtual NSUrl RepresentedUrl { get; set; }
		public virtual string RepresentedFilename { get; set; }
		public virtual NSScreen Screen => NSScreen.MainScreen;
		public NSWindowController WindowController { get; set; }
		public NSWindow AttachedSheet { get; internal set; }
		public NSWindow SheetParent { get; internal set; }
		public bool IsSheet => SheetParent != null;
		/// <summary>
		/// The stub returns the window itself, so changes made through it apply at once, unlike
		/// AppKit, whose animator proxy animates them.
		/// </summary>
		public virtual NSWindow Animator => this;

		public override NSResponder NextResponder {
			get => base.NextResponder ?? WindowController;
			set => base.NextResponder = value;
		}

		public virtual NSView ContentView {
			get => contentView;
			set {
				if (contentView != null)
					contentView.window = null;
				contentView = value;
				if (value != null) {
					value.RemoveFromSuperview ();
					value.window = this;
					value.Frame = new CGRect (0, 0, frame.Width, frame.Height);
				}
			}
		}

		public virtual void SetFrame (CGRect frameRect, bool display)
		{
			frame = frameRect;
			if (contentView != null)
				contentView.Frame = new CGRect (0, 0, frame.Width, frame.Height);
		}

		/// <summary>
		/// The animate flag is dropped, and the display flag is dropped in the other overload, so
		/// the frame always changes at once.
		/// </summary>
		public virtual void SetFrame (CGRect frameRect, bool display, bool animate) => SetFrame (frameRect, display);

		/// <summary>
		/// This body is empty, so the window does not move, unlike AppKit, which centers the window
		/// on its screen.
		/// </summary>
		public virtual void Center () { }

		public virtual void SetTitleWithRepresentedFilename (string filename)
		{
			RepresentedFilename = filename;
			Title = string.IsNullOrEmpty (filename) ? string.Empty : Path.GetFileName (filename);
		}

		/// <summary>
		/// Any kind of button gets a new, detached NSButton made on first request, while AppKit
		/// gives the window's own button, or null when the window has none.
		/// </summary>
		public virtual NSButton StandardWindowButton (NSWindowButton b)
		{
			if (!buttons.TryGetValue (b, out var button))
				buttons [b] = button = new NSButton ();
			return button;
		}

		public virtual void MakeKeyAndOrderFront (NSObject sender)
		{
			OrderFront (sender);
			NSApplication.SharedApplication.KeyWindow = this;
			if (!IsSheet)
				NSApplication.SharedApplication.MainWindow = this;
		}

		public virtual void OrderFront (NSObject sender)
		{
			IsVisible = true;
			NSApplication.SharedApplication.AddWindow (this);
		}

		public virtual void OrderOut (NSObject sender)
		{
			IsVisible = false;
			NSApplication.SharedApplication.WindowHidden (this);
		}

		/// <summary>Closes as the close button does: WindowShouldClose may refuse.</summary>
		public virtual void PerformClose (NSObject sender)
		{
			// The stub closes even when the window has no close button, while AppKit only beeps in
			// that case.
			if (WindowShouldClose != null && !WindowShouldClose (this))
				return;
			Close ();
		}

		public virtual void Close ()
		{
			var wasVisible = IsVisible;
			WillClose?.Invoke (this, EventArgs.Empty);
			NSNotificationCenter.DefaultCenter.PostNotificationName ("NSWindowWillCloseNotification", this);
			OrderOut (null);
			NSApplication.SharedApplication.WindowClosed (this, wasVisible);
		}
	}

	[Register ("NSWindowController", true)]
	public class NSWindowController : NSResponder
	{
		NSWindow window;
		bool loadTried;

		public NSWindowController () { }
		public NSWindowController (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSWindowController (NSCoder coder) : base (coder) { }
		public NSWindowController (string windowNibName) { WindowNibName = windowNibName; }
		public NSWindowController (NSWindow window) { Window = window; }

		public string WindowNibName { get; }
		public bool IsWindowLoaded => window != null;

		/// <summary>The window, loaded from WindowNibName on first use.</summary>
		public virtual NSWindow Window {
			get {
				if (window == null && !loadTried && WindowNibName != null)
					LoadWindow ();
				return window;
			}
			set {
				window = value;
				if (value != null)
					value.WindowController = this;
			}
		}

		public virtual void LoadWindow ()
		{
			loadTried = true;
			WindowWillLoad ();
			NibLoader.Load (WindowNibName, null, this);
			WindowDidLoad ();
		}

		public virtual void WindowWillLoad () { }
		public virtual void WindowDidLoad () { }

		public virtual void ShowWindow (NSObject sender) => Window?.MakeKeyAndOrderFront (sender);

		public virtual void Close ()
		{
			if (IsWindowLoaded)
				window.Close ();
		}
	}

	[Register ("NSViewController", true)]
	public class NSViewController : NSResponder
	{
		NSView view;
		bool loadTried;

		public NSViewController () { }
		public NSViewController (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSViewController (NSCoder coder) : base (coder) { }
		public NSViewController (string nibNameOrNull, NSBundle nibBundleOrNull)
		{
			NibName = nibNameOrNull;
			NibBundle = nibBundleOrNull;
		}

		public string NibName { get; }
		public NSBundle NibBundle { get; }
		public bool IsViewLoaded => view != null;
		public virtual NSObject RepresentedObject { get; set; }
		public virtual string Title { get; set; }

		/// <summary>The view, loaded from NibName on first use.</summary>
		public virtual NSView View {
			get {
				if (view == null && !loadTried) {
					loadTried = true;
					LoadView ();
					if (view != null)
						ViewDidLoad ();
				}
				return view;
			}
			set => view = value;
		}

		public virtual void LoadView ()
		{
			if (NibName != null)
				NibLoader.Load (NibName, NibBundle, this);
		}

		public virtual void ViewDidLoad () { }
	}

	public class NSPopoverDelegate : NSObject
	{
		public virtual void WillClose (NSNotification notification) { }
		public virtual void DidClose (NSNotification notification) { }
	}

	public class NSPopover : NSResponder
	{
		NSViewController contentViewController;

		/// <summary>The popover shown last and still open, for a test to act in.</summary>
		public static NSPopover Current { get; private set; }

		public NSPopover () { }
		public NSPopover (IntPtr handle) : base (handle) { }

		public NSPopoverDelegate Delegate { get; set; }
		/// <summary>
		/// The behavior is stored but never acted on, so a transient popover does not close on an
		/// outside click as it does in AppKit.
		/// </summary>
		public NSPopoverBehavior Behavior { get; set; }
		public bool Animates { get; set; } = true;
		public CGSize ContentSize { get; set; }
		public bool Shown { get; private set; }
		public NSView PositioningView { get; private set; }
		public CGRect PositioningRect { get; private set; }

		public NSViewController ContentViewController {
			get => contentViewController;
			set {
				contentViewController = value;
				if (Shown && value != null)
					ContentSize = value.View?.Frame.Size ?? ContentSize;
			}
		}

		public void Show (CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge)
		{
			PositioningRect = relativeToRect;
			PositioningView = positioningView;
			Shown = true;
			Current = this;
			ContentSize = ContentViewController?.View?.Frame.Size ?? ContentSize;
		}

		public void Close ()
		{
			if (!Shown)
				return;
			Shown = false;
			if (Current == this)
				Current = null;
			// Both delegate calls get this did-close notification, while AppKit sends will-close
			// with its own will-close notification.
			var n = NSNotification.FromName ("NSPopoverDidCloseNotification", this);
			Delegate?.WillClose (n);
			Delegate?.DidClose (n);
		}

		public void PerformClose (NSObject sender) => Close ();
	}

	public class NSToolbarDelegate : NSObject
	{
		public virtual string[] AllowedItemIdentifiers (NSToolbar toolbar) => new string[0];
		public virtual string[] DefaultItemIdentifiers (NSToolbar toolbar) => new string[0];
		public virtual string[] SelectableItemIdentifiers (NSToolbar toolbar) => new string[0];
		public virtual NSToolbarItem WillInsertItem (NSToolbar toolbar, string itemIdentifier, bool willBeInserted) => null;
	}

	public class NSToolbar : NSObject
	{
		readonly List<NSToolbarItem> items = new List<NSToolbarItem> ();

		public NSToolbar (string identifier) { Identifier = identifier; }
		public NSToolbar (IntPtr handle) : base (handle) { }

		public string Identifier { get; }
		public NSToolbarDelegate Delegate { get; set; }
		public NSToolbarSizeMode SizeMode { get; set; }
		public NSToolbarDisplayMode DisplayMode { get; set; }
		public bool AllowsUserCustomization { get; set; }
		public bool Visible { get; set; } = true;
		public string SelectedItemIdentifier { get; set; }
		public NSToolbarItem[] Items => items.ToArray ();

		/// <summary>Inserts the item the delegate supplies for the identifier; nothing when it supplies none.</summary>
		public void InsertItem (string itemIdentifier, nint index)
		{
			var item = Delegate?.WillInsertItem (this, itemIdentifier, true);
			if (item == null)
				return;
			items.Insert ((int) Math.Min ((long) index, items.Count), item);
			item.Toolbar = this;
		}

		public void RemoveItem (nint index) => items.RemoveAt ((int) index);
	}

	public class NSToolbarItem : NSObject
	{
		public NSToolbarItem (string itemIdentifier) { Identifier = itemIdentifier; }
		public NSToolbarItem (IntPtr handle) : base (handle) { }

		public event EventHandler Activated;
		public string Identifier { get; }
		public string Label { get; set; }
		public string PaletteLabel { get; set; }
		public string ToolTip { get; set; }
		public NSImage Image { get; set; }
		public bool Enabled { get; set; } = true;
		public nint Tag { get; set; }
		public NSToolbar Toolbar { get; internal set; }

		/// <summary>Test hook: the user clicks the item; a selectable item becomes the selected one.</summary>
		public void ClickAsUser ()
		{
			if (!Enabled)
				return;
			if (Toolbar?.Delegate != null && Toolbar.Delegate.SelectableItemIdentifiers (Toolbar).Contains (Identifier))
				Toolbar.SelectedItemIdentifier = Identifier;
			Activated?.Invoke (this, EventArgs.Empty);
		}
	}
}
