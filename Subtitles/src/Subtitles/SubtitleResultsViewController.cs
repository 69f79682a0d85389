/*
 * Shows the results of a subtitle search in a table grouped by language and lets the user pick one
 * to download. The controller wires its Done and Download buttons and the table's double-click in
 * AwakeFromNib. It then installs a nested table source that flattens the request's results into
 * one list: a language-code header row, followed by that language's subtitles. Choices go out only
 * through the listener. UpdateDownloadState toggles the spinner and buttons and asks the source to
 * redraw rows whose chosen subtitle changed. Two cell classes supply the header row and a
 * vertically centered text cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using System.IO;

using Subtitles2;

namespace Subtitles
{
	#region Subtitle Results

	/// <summary>
	/// Root view class for the results nib; the controller's typed View property casts to it, so
	/// the nib's view must be of this class.
	/// </summary>
	[Register ("SubtitleResultsView")]
	public class SubtitleResultsView : NSView
	{
		public SubtitleResultsView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public SubtitleResultsView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}
	}

	[Register ("SubtitleResultsViewController")]
	public class SubtitleResultsViewController : NSViewController
	{
		#region Constructors

		// Called when created from unmanaged code
		public SubtitleResultsViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SubtitleResultsViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public SubtitleResultsViewController () : base ("SubtitleResultsView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		#endregion

		[Outlet]
		NSButton DoneButton { get; set; }

		[Outlet]
		NSButton DownloadButton { get; set; }

		[Outlet]
		NSProgressIndicator ProgressIndicator { get; set; }

		[Outlet]
		NSTableView TableView { get; set; }

		/// <summary>
		/// Disposes each outlet's managed wrapper and sets it to null, so later access sees null
		/// rather than a disposed object.
		/// </summary>
		private void CleanupOutlets ()
		{
			if (DoneButton != null) {
				DoneButton.Dispose ();
				DoneButton = null;
			}
			if (DownloadButton != null) {
				DownloadButton.Dispose ();
				DownloadButton = null;
			}
			if (TableView != null) {
				TableView.Dispose ();
				TableView = null;
			}
			if (ProgressIndicator != null) {
				ProgressIndicator.Dispose ();
				ProgressIndicator = null;
			}
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		//strongly typed view accessor
		public new SubtitleResultsView View {
			get {
				// Throws InvalidCastException if the loaded view is not a SubtitleResultsView.
				return (SubtitleResultsView)base.View;
			}
		}

		public ISubtitleResultsListener Listener {
			get;
			set;
		}

		/// <summary>
		/// Must be set before AwakeFromNib creates the table source, whose constructor reads the
		/// request's subtitles and results once.
		/// </summary>
		public SourceFile Request {
			get;
			set;
		}

		/// <summary>
		/// Identifier passed to MakeView for subtitle rows; it must match the cell view identifier
		/// in the nib.
		/// </summary>
		const string cellType = "SubtitleResultCell";

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// The body runs only while the table has no source, and it sets one, so a repeated
			// AwakeFromNib cannot attach the handlers twice.
			if (TableView.Source == null) {
				ControlLayoutExtensions.ResizeToFit (DoneButton, new NSView[] { DownloadButton });
				ControlLayoutExtensions.ResizeToFit (DownloadButton, new NSView[] { DoneButton });

				DownloadButton.Activated += HandleDownload;
				TableView.DoubleClick += HandleDoubleClick;
				DoneButton.Activated += HandleDone;

				// The header nib is registered only where the table supports
				// registerNib:forIdentifier:. GetViewForItem makes the same check to choose
				// between MakeView and loading the nib by hand.
				if (TableView.RespondsToSelector (new Selector ("registerNib:forIdentifier:"))) {
					TableView.RegisterNib (new NSNib ("LanguageHeaderCellView", NSBundle.MainBundle), LanguageHeaderCellView.CellIdentifier);
				}
				TableView.Source = new ResultsTableSource (this);
			}
		}

		/// <summary>
		/// Resizes the width of the view so that the longest Subtitle's filename doesn't clip when the
		/// hearing impaired icon is shown as well (very rare, but happens!)
		/// </summary>
		public void ResizeToFitWidth ()
		{
			nfloat leftRightPadding = 28;
			nfloat iconWidthIncludingPadding = 8;

			// Size 0 yields the system font at its default size, which is used to measure every
			// filename.
			var defaultMenuFont = NSFont.SystemFontOfSize (0);
			nfloat maxFilenameWidth = 0;
			if ((Request != null) && (Request.Results () != null)) {
				foreach (var pair in Request.Results ()) {
					if (pair.Value != null) {
						foreach (var subtitle in pair.Value) {
							var attrs = new NSMutableAttributedString (subtitle.GetFileName ());
							attrs.AddAttribute (NSStringAttributeKey.Font, defaultMenuFont, new NSRange (0, attrs.Length));
							var size = attrs.Size;
							if (subtitle.IsHearingImpaired ()) {
								size.Width += iconWidthIncludingPadding;
							}
							if (size.Width > maxFilenameWidth) {
								maxFilenameWidth = size.Width;
							}
						}
					}
				}
			}
			// A negative value means the widest name plus padding exceeds the table. For example,
			// with table width 300 and widest name 290: 300 - 28 - 290 = -18, so the view frame
			// grows by 18 points. The view is never shrunk.
			var widthChange = TableView.Bounds.Width - leftRightPadding - maxFilenameWidth;
			if (widthChange < 0) {
				var bounds = View.Frame;
				bounds.Width -= widthChange;
				View.Frame = bounds;
			}
		}

		public void UpdateDownloadState ()
		{
			// While the request is On, the spinner shows and both buttons stay disabled until a
			// later call finds it otherwise.
			if (Request.State () == RequestState.On) {
				ProgressIndicator.Hidden = false;
				ProgressIndicator.StartAnimation (this);
				DoneButton.Enabled = false;
				DownloadButton.Enabled = false;
				return;
			}
			ProgressIndicator.Hidden = true;
			ProgressIndicator.StopAnimation (this);
			DoneButton.Enabled = true;

			// Rows are refreshed only once the request is no longer On. Afterwards the Download
			// button follows the selection, which SyncRows may have cleared.
			var model = (ResultsTableSource)TableView.Source;
			model.SyncRows (TableView);

			DownloadButton.Enabled = (TableView.SelectedRow != -1);
		}

		void DoDownload ()
		{
			// Header rows yield null from GetResultAt, so double-clicking a language header does
			// nothing.
			nint index = TableView.SelectedRow;
			if (index > -1) {
				var model = (ResultsTableSource)TableView.Source;
				SubtitleModel file = model.GetResultAt ((int)index);
				if (file != null && Listener != null) {
					Listener.OnDownloadResult (this, file);
				}
			}
		}

		/// <summary>
		/// Found with ViewWithTag, so no other subview of a subtitle cell may carry this value.
		/// </summary>
		static readonly nint HearingImpairedIconTag = 42;

		void HandleDownload (object sender, EventArgs e)
		{
			DoDownload ();
		}

		void HandleDoubleClick (object sender, EventArgs e)
		{
			DoDownload ();
		}

		/// <summary>
		/// Done only notifies the listener; closing the view is left to it.
		/// </summary>
		void HandleDone (object sender, EventArgs e)
		{
			if (Listener != null) {
				Listener.OnResultsDone (this);
			}
		}

		/// <summary>
		/// Table source whose items list mixes language-code strings (header rows) with
		/// SubtitleModel rows; a row index is the list index.
		/// </summary>
		class ResultsTableSource : NSTableViewSource
		{
			SubtitleResultsViewController ownerController;
			List<Object> items;
			/// <summary>
			/// Snapshot of the request's Subtitles, from key to chosen subtitle. SyncRows diffs
			/// against it and updates it, so each change is redrawn once.
			/// </summary>
			readonly Dictionary<string, SubtitleModel> previousSubtitles;
			SourceFile request;

			public ResultsTableSource (SubtitleResultsViewController aController)
			{
				ownerController = aController;
				SetRequest (aController.Request);
				previousSubtitles = new Dictionary<string, SubtitleModel> (GetRequest ().Subtitles ());
				items = new List<object> ();
				// Languages follow WantedLanguages order, and one that is missing or has an empty
				// list gets no header. For example, wanted [en, fr] with en→2 subtitles and fr→0
				// gives items = ["en", s1, s2].
				if ((GetRequest ().Results () != null) && (GetRequest ().WantedLanguages () != null)) {
					foreach (string code in GetRequest ().WantedLanguages ()) {
						List<SubtitleModel> subtitles;
						if (GetRequest ().Results ().TryGetValue (code, out subtitles) && subtitles.Count > 0) {
							items.Add (code);
							items.AddRange (subtitles);
						}
					}
				}
			}

			public SourceFile GetRequest ()
			{
				return request;
			}

			void SetRequest (SourceFile value)
			{
				request = value;
			}

			public void SyncRows (NSTableView table)
			{
				table.BeginUpdates ();
				foreach (KeyValuePair<string, SubtitleModel> pair in GetRequest ().Subtitles ()) {
					SubtitleModel previousFile = null;
					previousSubtitles.TryGetValue (pair.Key, out previousFile);
					// Compares by reference. A new key leaves previousFile null, IndexOfResult
					// gives -1, and only the new row is redrawn.
					if (previousFile != pair.Value) {

						int oldRow = IndexOfResult (previousFile);
						int newRow = IndexOfResult (pair.Value);
						int[] rows = (oldRow < 0 ? new int[]{ newRow } : new int[]{ oldRow, newRow });
						foreach (int row in rows) {
							// Removing and reinserting the same index inside Begin/EndUpdates
							// keeps the row count but redraws the row with a fade, which refreshes
							// its status image.
							table.RemoveRows (new NSIndexSet (row), NSTableViewAnimation.Fade);
							table.InsertRows (new NSIndexSet (row), NSTableViewAnimation.Fade);
						}
						// A row that just became chosen can no longer be selected (see
						// ShouldSelectRow), so its selection is cleared.
						if (newRow == table.SelectedRow) {
							table.DeselectAll (this);
						}
						previousSubtitles[pair.Key] = pair.Value;
					}
				}

				// ToArray copies the matches first, because removing from previousSubtitles while
				// enumerating it would throw. The rows of dropped keys are redrawn so their status
				// image reverts.
				KeyValuePair<string, SubtitleModel>[] removals = previousSubtitles.Where (pair => { return !GetRequest ().Subtitles ().ContainsKey (pair.Key); }).ToArray ();
				if (removals != null) {
					foreach (KeyValuePair<string, SubtitleModel> pair in removals) {
						int oldRow = IndexOfResult (pair.Value);
						if (oldRow >= 0) {
							table.RemoveRows (new NSIndexSet (oldRow), NSTableViewAnimation.Fade);
							table.InsertRows (new NSIndexSet (oldRow), NSTableViewAnimation.Fade);
						}
						previousSubtitles.Remove (pair.Key);
					}
				}
				table.EndUpdates ();
			}

			public SubtitleModel GetResultAt (int row)
			{
				// "as" yields null for header rows, which callers use to skip them.
				return items [row] as SubtitleModel;
			}

			public int IndexOfResult (SubtitleModel subtitle)
			{
				return items.IndexOf (subtitle);
			}

			public override nint GetRowCount (NSTableView tableView)
			{
				return items.Count;
			}

			public override nfloat GetRowHeight (NSTableView tableView, nint row)
			{
				// Header rows use the fixed height from LanguageHeaderCellView; subtitle rows use
				// the table's own height.
				return (IsGroupRow (tableView, row) ? LanguageHeaderCellView.HeaderRowHeight () : tableView.RowHeight);
			}

			public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
			{
				if (IsGroupRow (tableView, row)) {
					string code = (string)items [(int)row];
					LanguageHeaderCellView view = null;
					// Without registration, the nib is loaded on each call with the source as
					// owner, and the first top-level LanguageHeaderCellView is taken.
					if (tableView.RespondsToSelector (new Selector ("registerNib:forIdentifier:"))) {
						view = (LanguageHeaderCellView)tableView.MakeView (LanguageHeaderCellView.CellIdentifier, this);
					} else {
						NSNib nib = new NSNib ("LanguageHeaderCellView", NSBundle.MainBundle);
						NSMutableArray topLevelObjects = new NSMutableArray();
						NSMutableDictionary options = new NSMutableDictionary ();
						options ["NSOwner"] = this;
						options ["NSTopLevelObjects"] = topLevelObjects;
						nib.InstantiateNib (options);
						for (nuint i = 0; i < topLevelObjects.Count; i++) {
							var nso = Runtime.GetNSObject (topLevelObjects.ValueAt (i));
							if ((view = nso as LanguageHeaderCellView) != null) {
								break;
							}
						}

					}
					// If the nib held no such view, null is returned as the row's view.
					if (view != null) {
						view.TextField.StringValue = FileRevealer.LanguageNameForCode (code);
						view.TextField.DrawsBackground = true;
						view.TextField.BackgroundColor = NSColor.Clear;
					}
					return view;
				}

				NSTableCellView cell = (NSTableCellView)tableView.MakeView (cellType, this);
				SubtitleModel file = (SubtitleModel)items [(int)row];
				// A file already in the request shows the available status; ShouldSelectRow uses
				// the same Contains test.
				var imageName = GetRequest ().Contains (file) ? "NSStatusAvailable" : "NSStatusNone";
				cell.ImageView.Image = NSImage.ImageNamed (imageName);
				cell.TextField.StringValue = Path.GetFileNameWithoutExtension (file.GetFileName ());
				cell.TextField.DrawsBackground = true;
				cell.TextField.BackgroundColor = NSColor.Clear;

				if (file.IsHearingImpaired ()) {
					// The tag marks the hearing-impaired icon, so a reused cell finds it again.
					NSImageView iconView = cell.ViewWithTag (HearingImpairedIconTag) as NSImageView;
					if (iconView == null) {
						iconView = new NSImageView ();
						iconView.Image = IconFactory.CreateSmallHearingImpairedIcon (NSColor.FromDeviceWhite ((nfloat)0.5882353f, 1));
						iconView.Tag = HearingImpairedIconTag;
						iconView.ToolTip = Localizer.Localize ("Hearing Impaired");
						iconView.AutoresizingMask = NSViewResizingMask.HeightSizable;
						cell.TextField.Superview.AddSubview (iconView);
					}
					NSImage image = iconView.Image;
					var rect = cell.TextField.Frame;
					// For example, with table width 400, a 16×16 icon and a text field 20 high: x
					// = 381, y = 2, and the text field becomes 356 wide.
					nfloat x = tableView.Frame.Width - image.Size.Width - 3;
					nfloat y = (rect.Height - image.Size.Height) / 2;
					iconView.Frame = new CGRect (x, y, image.Size.Width, image.Size.Height);
					rect.Width = x - 25;
					cell.TextField.Frame = rect;
				} else {
					// A reused cell may still hold the icon from an earlier hearing-impaired row,
					// so the text field is widened and the icon removed.
					NSView iconView = cell.ViewWithTag (HearingImpairedIconTag) as NSView;
					if (iconView != null) {
						CGRect rect = cell.TextField.Frame;
						rect.Width += iconView.Frame.Width;
						cell.TextField.Frame = rect;
						iconView.RemoveFromSuperview ();
					}
				}
				return cell;
			}

			public override bool IsGroupRow (NSTableView tableView, nint row)
			{
				object obj = items [(int)row];
				
				// Only language codes are stored as strings, so a string marks a header row.
				return (obj is String);
			}

			public override bool ShouldSelectRow (NSTableView tableView, nint row)
			{
				SubtitleModel file = GetResultAt ((int)row);
				// Header rows and subtitles already in the request cannot be selected.
				return (file != null) && !GetRequest ().Contains (file);
			}

			public override void SelectionDidChange (NSNotification notification)
			{
				var tableView = (NSTableView)notification.Object;
				// Same rule as UpdateDownloadState: Download is enabled only while a row is
				// selected.
				ownerController.DownloadButton.Enabled = (tableView.SelectedRow != -1);
			}
		}
	}

	[Register ("LanguageHeaderCellView")]
	public class LanguageHeaderCellView : NSTableCellView
	{
		public const string CellIdentifier = "LanguageHeaderCell";

		public LanguageHeaderCellView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		[Export ("initWithCoder:")]
		public LanguageHeaderCellView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		/// <summary>
		/// Used by GetRowHeight for header rows in place of the table's row height.
		/// </summary>
		public static nfloat HeaderRowHeight ()
		{
			return 34;
		}
	}

	/// <summary>
	/// Registered under the name TextFieldCell, which is how nibs refer to this class.
	/// </summary>
	[Register ("TextFieldCell")]
	public class VerticallyCenteredTextFieldCell : NSTextFieldCell
	{
		public VerticallyCenteredTextFieldCell (string handle) : base (handle)
		{
			Initialize ();
		}

		public VerticallyCenteredTextFieldCell (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public VerticallyCenteredTextFieldCell (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override string StringValue {
			get {
				return base.StringValue;
			}
			set {
				base.StringValue = value;
			}
		}

		public override CGRect TitleRectForBounds (CGRect theRect)
		{
			return centerRectVertically (base.TitleRectForBounds (theRect), theRect);
		}

		public override void DrawInteriorWithFrame (CGRect cellFrame, NSView inView)
		{
			// Draws only the attributed text in the centered rect instead of calling the base
			// interior drawing.
			var rect = TitleRectForBounds (cellFrame);
			AttributedStringValue.DrawInRect (rect);
		}

		CGRect centerRectVertically (CGRect aRect, CGRect bounds)
		{
			// For example, a title rect 30 high with a natural cell height of 17 gives delta 13.
			// The height becomes 17, and Y grows by Math.Round(6.5) = 6, since halves round to
			// even. A rect that is not taller is returned unchanged.
			var rect = CellSizeForBounds (bounds);
			var heightDelta = aRect.Height - rect.Height;
			if (heightDelta > 0) {
				heightDelta = (nfloat)Math.Round (heightDelta);
				aRect.Height -= heightDelta;
				aRect.Y += (nfloat)Math.Round (heightDelta / 2);
			}
			return aRect;
		}
	}
	#endregion
}
