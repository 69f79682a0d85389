/*
 * Shows a sheet that lists language codes sorted by display name, each with its native name in
 * gray, and reports the chosen code to an ILanguagesWindowListener. The nested table source holds
 * the sorted codes and enables the Add button once a row is selected. Return or Enter,
 * double-click and the Add button all go through DoAdd. Every Close ends the sheet and then tells
 * the listener the window closed. LanguageRowView recolours the name part of a row's text as
 * selection changes, and WindowHeaderView draws a rounded gradient header with chevrons.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace Subtitles
{
	[Register ("LanguagesWindow")]
	public class LanguagesWindow : NSWindow
	{
		public LanguagesWindow (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public LanguagesWindow (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}

	/// <summary>
	/// Sheet that lets the user pick one language; the choice, or just the closing, is reported to
	/// the listener.
	/// </summary>
	[Register ("LanguagesWindowController")]
	public class LanguagesWindowController : NSWindowController
	{
		LanguageTableSource tableSource;
		ILanguagesWindowListener listener;

		public LanguagesWindowController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public LanguagesWindowController (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Loads the nib named LanguagesWindow; the table source is created here so Languages can
		/// be set before the nib's outlets are connected.
		/// </summary>
		public LanguagesWindowController (ILanguagesWindowListener listener) : base ("LanguagesWindow")
		{
			this.listener = listener;
			tableSource = new LanguageTableSource (this);
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			ControlLayoutExtensions.ResizeToFit (AddButton, new NSView [] { CancelButton });
			ControlLayoutExtensions.ResizeToFit (CancelButton, new NSView [] { AddButton });
			// Stays disabled until SelectionDidChange sees a selected row.
			AddButton.Enabled = false;
			TableView.Source = tableSource;
			TableView.DoubleClick += OnTableDoubleClick;
			CancelButton.Activated += OnCancelClick;
			AddButton.Activated += OnAddClick;
		}

		/// <summary>
		/// The sheet is ended before the window closes. The listener hears of the close after any
		/// OnLanguageAdded call, since every add path calls DoAdd before Close.
		/// </summary>
		public override void Close ()
		{
			NSApplication.SharedApplication.EndSheet (Window);
			base.Close ();
			listener.OnLanguagesWindowClosed (this);
		}

		public override void KeyDown (NSEvent theEvent)
		{
			// Key codes 36 and 76 are the macOS Return and keypad Enter keys. The sheet closes
			// only if a language was actually reported; otherwise the key goes to the base
			// handler.
			if ((theEvent.KeyCode == 36 || theEvent.KeyCode == 76) && DoAdd ()) {
				Close ();
			} else {
				base.KeyDown (theEvent);
			}
		}

		bool DoAdd ()
		{
			// Rejects -1 (no selection) and an index past the end, which can happen after
			// Languages is replaced with a shorter array.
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
		/// The getter returns the sorted copy, so row indices from the table map straight into it.
		/// The setter reloads the table only once the outlet is connected; before that, the table
		/// reads the data when it first loads.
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

		/// <summary>
		/// Disposes each connected outlet and nulls it, so later null checks see it as gone.
		/// </summary>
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

		void OnTableDoubleClick (object sender, EventArgs e)
		{
			if (DoAdd ()) {
				Close ();
			}
		}

		void OnCancelClick (object sender, EventArgs e)
		{
			Close ();
		}

		void OnAddClick (object sender, EventArgs e)
		{
			// Close runs even without a selection, but the button is only enabled while a row is
			// selected.
			DoAdd ();
			Close ();
		}

		class LanguageTableSource : NSTableViewSource
		{
			string[] languages;

			LanguagesWindowController controller;

			public LanguageTableSource (LanguagesWindowController controller)
			{
				this.controller = controller;
			}

			public string[] GetLanguages ()
			{
				return languages;
			}

			public void SetLanguages (string[] value)
			{
				// A null array stays null, so GetRowCount reports zero rows. Otherwise a sorted
				// copy is stored, leaving the caller's array in its original order.
				string[] sorted = value;
				if (sorted != null) {
					List<string> list = new List<string> (sorted);
					list.Sort (CompareByName);
					sorted = list.ToArray ();
				}
				languages = sorted;
			}

			public override nint GetRowCount (NSTableView tableView)
			{
				return GetLanguages () == null ? 0 : GetLanguages ().Length;
			}

			public override nfloat GetRowHeight (NSTableView tableView, nint row)
			{
				// Every row has a fixed height of 21 points.
				return 21;
			}

			public override NSTableRowView GetRowView (NSTableView tableView, nint row)
			{
				// A custom row view, so the text colour follows selection.
				return new LanguageRowView ();
			}

			public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
			{
				// Reuses the nib's cell view with the identifier LanguageCell.
				NSTableCellView cell = (NSTableCellView)tableView.MakeView ("LanguageCell", this);
				string code = GetLanguages () [(int)row];
				string name = FileRevealer.LanguageNameForCode (code);
				string nativeName = FileRevealer.GetNativeName (code);
				// With no native name, the plain display name is shown. Otherwise the text is
				// "name — native": the name keeps the field's font and colour, and the native part
				// uses the same font in light gray.
				if (string.IsNullOrEmpty (nativeName)) {
					cell.TextField.StringValue = name;
				} else {
					NSStringAttributes nameAttributes = new NSStringAttributes ();
					nameAttributes.Font = cell.TextField.Font;
					nameAttributes.ForegroundColor = cell.TextField.TextColor;
					NSMutableAttributedString text = new NSMutableAttributedString (name, nameAttributes.Dictionary);
					text.Append (new NSAttributedString (" — "));
					NSStringAttributes nativeAttributes = new NSStringAttributes ();
					nativeAttributes.ForegroundColor = NSColor.LightGray;
					nativeAttributes.Font = nameAttributes.Font;
					NSAttributedString nativeText = new NSAttributedString (nativeName, nativeAttributes);
					text.Append (nativeText);
					cell.TextField.AttributedStringValue = text;
				}
				return cell;
			}

			public override void SelectionDidChange (Foundation.NSNotification notification)
			{
				NSTableView tableView = (NSTableView)notification.Object;
				controller.AddButton.Enabled = tableView.SelectedRow != -1;
			}

			static int CompareByName (string code1, string code2)
			{
				// Orders codes by their display names with string.CompareTo, which is a
				// culture-sensitive comparison, not by the codes themselves.
				return FileRevealer.LanguageNameForCode (code1).CompareTo (FileRevealer.LanguageNameForCode (code2));
			}
		}
	}

	[Register ("LanguageRowView")]
	public class LanguageRowView : NSTableRowView
	{
		public LanguageRowView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public LanguageRowView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public LanguageRowView ()
		{
		}

		void Initialize ()
		{
		}

		public override bool Selected {
			get {
				return base.Selected;
			}
			set {
				base.Selected = value;
				// Guards against a row view that has no columns yet.
				if (NumberOfColumns > 0) {
					NSTableCellView cell = (NSTableCellView)ViewAtColumn (0);
					NSAttributedString text = cell.TextField.AttributedStringValue;
					if (text != null) {
						NSRange range;
						// Copies only the first attribute run, starting at index 0. Range receives
						// that run's extent, which is the name part when the text was built as
						// name plus native name.
						var attributes = (NSMutableDictionary)text.GetAttributes (0, out range).MutableCopy ();
						// White on a selected row, opaque black otherwise. Only the first run is
						// recoloured, so the gray native name keeps its colour.
						NSColor color = value ? NSColor.White : NSColor.FromCalibratedWhite (0, 1);
						attributes.SetValueForKey (color, NSStringAttributeKey.ForegroundColor);
						var recoloured = (NSMutableAttributedString) text.MutableCopy ();
						recoloured.SetAttributes (attributes, range);
						cell.TextField.AttributedStringValue = recoloured;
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

		/// <summary>
		/// Frame and Bounds setters force a redraw because the drawing depends on the view's size.
		/// </summary>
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

		/// <summary>
		/// Not flipped, so y = 0 is the bottom edge and ae in DrawRect is the top.
		/// </summary>
		public override bool IsFlipped {
			get {
				return false;
			}
		}

		public override void DrawRect (CoreGraphics.CGRect aa)
		{
			const int ab = 5;
			const int ac = ab * 2;

			base.DrawRect (aa);
			NSBezierPath ad = new NSBezierPath ();
			nfloat ae = Bounds.Height;
			nfloat af = Bounds.Width;
			// With ab = 5, ac is 10 and ag is 5, the radius of the two rounded top corners; the
			// bottom corners stay square.
			nfloat ag = ac / 2;
			ad.MoveTo (new CoreGraphics.CGPoint (0, 0));
			ad.LineTo (new CoreGraphics.CGPoint (0, ae - ag));
			ad.AppendPathWithArc (new CoreGraphics.CGPoint (0, ae), new CoreGraphics.CGPoint (ag, ae), ag);
			ad.LineTo (new CoreGraphics.CGPoint (af - ag, ae));
			ad.AppendPathWithArc (new CoreGraphics.CGPoint (af, ae), new CoreGraphics.CGPoint (af, ae - ag), ag);
			ad.LineTo (new CoreGraphics.CGPoint (af, 0));
			ad.ClosePath ();
			// Vertical gradient between two grays, 36/255 and 85/255, filled inside the outline;
			// the outline is then stroked in black.
			NSGradient ai = new NSGradient (new NSColor [] { NSColor.FromCalibratedWhite (36f / 255f, 1), NSColor.FromCalibratedWhite (85f / 255f, 1) });
			ai.DrawInBezierPath (ad, 90);
			NSColor.Black.Set ();
			ad.Stroke ();
			// Seven chevron pairs, measured in from the right edge at offsets 5, 44, 83 and so on
			// up to 239, 39 points apart.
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

		/// <summary>
		/// The two calls draw the upper and lower halves of one right-pointing chevron whose tip is
		/// ab points in from the right edge.
		/// </summary>
		void DrawChevrons (CoreGraphics.CGRect aa, nfloat ab)
		{
			DrawChevron (aa, ab, 9);
			DrawChevron (aa, ab, -9);
		}

		void DrawChevron (CoreGraphics.CGRect aa, nfloat ab, nfloat ac)
		{
			NSBezierPath ad = new NSBezierPath ();
			// A positive ac draws the half above the middle line and a negative one the half
			// below. Each half is shifted 0.5 points away from the middle. The shape runs from the
			// tip at the middle, out 9 points left and ac points up or down, along 18 points, and
			// back to the middle 18 points left of the tip.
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
