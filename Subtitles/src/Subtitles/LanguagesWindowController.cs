using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace Subtitles
{
	[Register ("LanguagesWindow")]
	public class LanguagesWindow : NSWindow
	{
		public LanguagesWindow (IntPtr aa) : base (aa)
		{
		}

		[Export ("initWithCoder:")]
		public LanguagesWindow (NSCoder aa) : base (aa)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}

	/// <summary>
	/// Sheet that lets the user pick one language; the choice, or just the closing, is reported to
	/// the move handler.
	/// </summary>
	[Register ("LanguagesWindowController")]
	public class LanguagesWindowController : NSWindowController
	{
		LanguageTableSource tableSource;
		ILanguagesWindowListener listener;

		public LanguagesWindowController (IntPtr aa) : base (aa)
		{
		}

		[Export ("initWithCoder:")]
		public LanguagesWindowController (NSCoder aa) : base (aa)
		{
		}

		/// <summary>
		/// Loads the "LanguagesWindow" nib; the table source exists before AwakeFromNib so it can
		/// be attached there.
		/// </summary>
		public LanguagesWindowController (ILanguagesWindowListener listener) : base ("LanguagesWindow")
		{
			this.listener = listener;
			tableSource = new LanguageTableSource (this);
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// Each button is sized against the other so both end up fitting their localized
			// titles.
			ControlLayoutExtensions.ResizeToFit (AddButton, new NSView [] { CancelButton });
			ControlLayoutExtensions.ResizeToFit (CancelButton, new NSView [] { AddButton });
			// Stays disabled until the table reports a selection.
			AddButton.Enabled = false;
			TableView.Source = tableSource;
			TableView.DoubleClick += OnTableDoubleClick;
			CancelButton.Activated += OnCancelClick;
			AddButton.Activated += OnAddClick;
		}

		/// <summary>
		/// Ends the sheet before closing; the handler is told after the window is gone, with no
		/// language, whether or not one was added.
		/// </summary>
		public override void Close ()
		{
			NSApplication.SharedApplication.EndSheet (Window);
			base.Close ();
			listener.OnLanguagesWindowClosed (this);
		}

		public override void KeyDown (NSEvent aa)
		{
			// Key codes 36 and 76 are Return and keypad Enter; they close only when a valid row
			// was added, otherwise the key passes on.
			if ((aa.KeyCode == 36 || aa.KeyCode == 76) && DoAdd ()) {
				Close ();
			} else {
				base.KeyDown (aa);
			}
		}

		/// <summary>
		/// Reports the selected language and returns true, or returns false when no row is selected
		/// or the row is out of range.
		/// </summary>
		bool DoAdd ()
		{
			if (TableView.SelectedRow >= 0 && Languages != null && TableView.SelectedRow < Languages.Length) {
				listener.OnLanguageAdded (this, Languages [TableView.SelectedRow]);
				return true;
			}
			return false;
		}

		public new LanguagesWindow Window {
			get { return (LanguagesWindow) base.Window; }
		}

		[Outlet]
		NSButton AddButton { get; set; }

		[Outlet]
		NSButton CancelButton { get; set; }

		[Outlet]
		NSTableView TableView { get; set; }

		/// <summary>
		/// Setting sorts the list by display name; the table reloads only once the outlet is
		/// connected, since AwakeFromNib attaches the source later.
		/// </summary>
		public string[] Languages {
			get { return tableSource.GetLanguages (); }
			set {
				tableSource.SetLanguages (value);
				if (TableView != null) {
					TableView.ReloadData ();
				}
			}
		}

		void ReleaseDesignerOutlets ()
		{
			if (TableView != null) {
				TableView.Dispose ();
				TableView = null;
			}
			if (AddButton != null) {
				AddButton.Dispose ();
				AddButton = null;
			}
			if (CancelButton != null) {
				CancelButton.Dispose ();
				CancelButton = null;
			}
		}

		void OnTableDoubleClick (object aa, EventArgs ab)
		{
			if (DoAdd ()) {
				Close ();
			}
		}

		void OnCancelClick (object aa, EventArgs ab)
		{
			Close ();
		}

		/// <summary>
		/// Closes even when nothing was added, unlike double-click and Return.
		/// </summary>
		void OnAddClick (object aa, EventArgs ab)
		{
			DoAdd ();
			Close ();
		}

		class LanguageTableSource : NSTableViewSource
		{
			string[] languages;

			LanguagesWindowController controller;

			public LanguageTableSource (LanguagesWindowController aa)
			{
				controller = aa;
			}

			public string[] GetLanguages ()
			{
				return languages;
			}

			/// <summary>
			/// A null list is kept as null and shows zero rows; otherwise a sorted copy is stored,
			/// leaving the caller's array unchanged.
			/// </summary>
			public void SetLanguages (string[] aa)
			{
				string[] ab = aa;
				if (ab != null) {
					List<string> ac = new List<string> (ab);
					ac.Sort (CompareByName);
					ab = ac.ToArray ();
				}
				languages = ab;
			}

			public override nint GetRowCount (NSTableView aa)
			{
				return GetLanguages () == null ? 0 : GetLanguages ().Length;
			}

			public override nfloat GetRowHeight (NSTableView aa, nint ab)
			{
				return 21;
			}

			public override NSTableRowView GetRowView (NSTableView aa, nint ab)
			{
				return new LanguageRowView ();
			}

			public override NSView GetViewForItem (NSTableView aa, NSTableColumn ab, nint ac)
			{
				// The nib cell "LanguageCell" is reused; when a native name exists the row reads
				// "name — native name" with the native part in light gray.
				NSTableCellView ad = (NSTableCellView)aa.MakeView ("LanguageCell", this);
				string ae = GetLanguages () [(int)ac];
				string af = FileRevealer.LanguageNameForCode (ae);
				string ag = FileRevealer.GetNativeName (ae);
				if (string.IsNullOrEmpty (ag)) {
					ad.TextField.StringValue = af;
				} else {
					NSStringAttributes ah = new NSStringAttributes ();
					ah.Font = ad.TextField.Font;
					ah.ForegroundColor = ad.TextField.TextColor;
					NSMutableAttributedString ai = new NSMutableAttributedString (af, ah.Dictionary);
					ai.Append (new NSAttributedString (" — "));
					NSStringAttributes aj = new NSStringAttributes ();
					aj.ForegroundColor = NSColor.LightGray;
					aj.Font = ah.Font;
					NSAttributedString ak = new NSAttributedString (ag, aj);
					ai.Append (ak);
					ad.TextField.AttributedStringValue = ai;
				}
				return ad;
			}

			public override void SelectionDidChange (Foundation.NSNotification aa)
			{
				NSTableView ab = (NSTableView)aa.Object;
				// SelectedRow is -1 when nothing is selected.
				controller.AddButton.Enabled = ab.SelectedRow != -1;
			}

			static int CompareByName (string aa, string ab)
			{
				// Ordered by display name rather than by code.
				return FileRevealer.LanguageNameForCode (aa).CompareTo (FileRevealer.LanguageNameForCode (ab));
			}
		}
	}

	[Register ("LanguageRowView")]
	public class LanguageRowView : NSTableRowView
	{
		public LanguageRowView (IntPtr aa) : base (aa)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public LanguageRowView (NSCoder aa) : base (aa)
		{
			Initialize ();
		}

		public LanguageRowView ()
		{
		}

		void Initialize ()
		{
		}

		/// <summary>
		/// Recolours the text white when selected and black otherwise, using the attributes of the
		/// first run and applying them to that run only.
		/// </summary>
		public override bool Selected {
			get {
				return base.Selected;
			}
			set {
				base.Selected = value;
				if (NumberOfColumns > 0) {
					NSTableCellView ab = (NSTableCellView)ViewAtColumn (0);
					NSAttributedString ac = ab.TextField.AttributedStringValue;
					if (ac != null) {
						NSRange ad;
						var ae = (NSMutableDictionary)ac.GetAttributes (0, out ad).MutableCopy ();
						NSColor af = value ? NSColor.White : NSColor.FromCalibratedWhite (0, 1);
						ae.SetValueForKey (af, NSStringAttributeKey.ForegroundColor);
						var ag = (NSMutableAttributedString) ac.MutableCopy ();
						ag.SetAttributes (ae, ad);
						ab.TextField.AttributedStringValue = ag;
					}
				}
			}
		}
	}

	[Register ("WindowHeaderView")]
	public class WindowHeaderView : NSView
	{
		public WindowHeaderView (IntPtr aa) : base (aa)
		{
		}

		[Export ("initWithCoder:")]
		public WindowHeaderView (NSCoder aa) : base (aa)
		{
		}

		public WindowHeaderView ()
		{
		}

		public override CoreGraphics.CGRect Frame {
			get {
				return base.Frame;
			}
			set {
				base.Frame = value;
				NeedsDisplay = true;
			}
		}

		public override CoreGraphics.CGRect Bounds {
			get {
				return base.Bounds;
			}
			set {
				base.Bounds = value;
				NeedsDisplay = true;
			}
		}

		public override bool IsFlipped {
			get {
				return false;
			}
		}

		/// <summary>
		/// Draws the header background, rounded only at the top corners with a radius of 5, then
		/// seven chevron pairs 39 points apart starting 5 points from the right edge, then a faint
		/// highlight line 2 points below the top.
		/// </summary>
		public override void DrawRect (CoreGraphics.CGRect aa)
		{
			const int ab = 5;
			const int ac = ab * 2;

			base.DrawRect (aa);
			NSBezierPath ad = new NSBezierPath ();
			nfloat ae = Bounds.Height;
			nfloat af = Bounds.Width;
			nfloat ag = ac / 2;
			ad.MoveTo (new CoreGraphics.CGPoint (0, 0));
			ad.LineTo (new CoreGraphics.CGPoint (0, ae - ag));
			ad.AppendPathWithArc (new CoreGraphics.CGPoint (0, ae), new CoreGraphics.CGPoint (ag, ae), ag);
			ad.LineTo (new CoreGraphics.CGPoint (af - ag, ae));
			ad.AppendPathWithArc (new CoreGraphics.CGPoint (af, ae), new CoreGraphics.CGPoint (af, ae - ag), ag);
			ad.LineTo (new CoreGraphics.CGPoint (af, 0));
			ad.ClosePath ();
			NSGradient ai = new NSGradient (new NSColor [] { NSColor.FromCalibratedWhite (36f / 255f, 1), NSColor.FromCalibratedWhite (85f / 255f, 1) });
			// An angle of 90 runs the gradient vertically.
			ai.DrawInBezierPath (ad, 90);
			NSColor.Black.Set ();
			ad.Stroke ();
			int aj = 5;
			for (int ak = 0; ak < 7; ak++) {
				DrawChevrons (Bounds, aj);
				aj += 39;
			}

			NSBezierPath al = new NSBezierPath ();
			al.MoveTo (new CoreGraphics.CGPoint (ag / 2, ae - 2));
			al.LineTo (new CoreGraphics.CGPoint (af - ag / 2, ae - 2));
			NSColor.FromDeviceWhite (1, 0.2f).Set ();
			al.Stroke ();
		}

		void DrawChevrons (CoreGraphics.CGRect aa, nfloat ab)
		{
			DrawChevron (aa, ab, 9);
			DrawChevron (aa, ab, -9);
		}

		void DrawChevron (CoreGraphics.CGRect aa, nfloat ab, nfloat ac)
		{
			NSBezierPath ad = new NSBezierPath ();
			// The upper and lower halves are offset by half a point so they meet at the midline
			// without overlapping.
			nfloat ae = aa.Height / 2 + (ac > 0 ? 0.5f : -0.5f);
			ad.MoveTo (new CoreGraphics.CGPoint (aa.Width - ab, ae));
			ad.LineTo (new CoreGraphics.CGPoint (aa.Width - ab - 9, ae + ac));
			ad.LineTo (new CoreGraphics.CGPoint (aa.Width - ab - 9, ae + ac));
			ad.LineTo (new CoreGraphics.CGPoint (aa.Width - ab - 9 - 18, ae + ac));
			ad.LineTo (new CoreGraphics.CGPoint (aa.Width - ab - 18, ae));
			ad.ClosePath ();
			NSColor.FromDeviceWhite (213f / 255f, 1).Set ();
			ad.Fill ();
		}
	}
}
