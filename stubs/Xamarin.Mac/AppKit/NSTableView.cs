// Stand-in for NSTableView and its parts (source, columns, cell and row views, pasteboard, drag
// info) of Xamarin.Mac (headless): the table asks its Source for rows as AppKit does, keeps the
// row views it made (all rows count as visible), keeps the selection, and offers *AsUser hooks
// for double-click, right-click and drag-to-reorder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSTableViewSource : NSObject
	{
		public NSTableViewSource () { }
		public NSTableViewSource (IntPtr handle) : base (handle) { }

		public virtual nint GetRowCount (NSTableView tableView) => 0;
		public virtual NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
		public virtual nfloat GetRowHeight (NSTableView tableView, nint row) => tableView.RowHeight;
		public virtual bool IsGroupRow (NSTableView tableView, nint row) => false;
		public virtual bool ShouldSelectRow (NSTableView tableView, nint row) => true;
		public virtual void SelectionDidChange (NSNotification notification) { }
		public virtual NSTableRowView GetRowView (NSTableView tableView, nint row) => null;
		public virtual INSPasteboardWriting GetPasteboardWriterForRow (NSTableView tableView, nint row) => null;
		public virtual NSDragOperation ValidateDrop (NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation) => NSDragOperation.None;
		public virtual bool AcceptDrop (NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation) => false;
	}

	public class NSTableColumn : NSObject
	{
		public NSTableColumn () { }
		public NSTableColumn (string identifier) { Identifier = identifier; }
		public NSTableColumn (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSTableColumn (NSCoder coder) : base (coder)
		{
			var e = coder?.Element;
			if (e == null)
				return;
			Identifier = (string) e.Attribute ("identifier");
			Width = (nfloat) NibLoader.Double (e, "width", 100);
			Title = (string) e.Element ("tableHeaderCell")?.Attribute ("title") ?? string.Empty;
			foreach (var p in e.Elements ("prototypeCellViews").Elements ())
				Prototypes [(string) p.Attribute ("identifier") ?? string.Empty] = p;
			Loader = NibLoader.For (coder);
		}

		public string Identifier { get; set; }
		public string Title { get; set; } = string.Empty;
		public nfloat Width { get; set; } = 100;
		public NSTableView TableView { get; internal set; }
		internal readonly Dictionary<string, XElement> Prototypes = new Dictionary<string, XElement> ();
		internal NibLoader Loader;
	}

	public class NSTableCellView : NSView
	{
		public NSTableCellView () { }
		public NSTableCellView (CGRect frameRect) : base (frameRect) { }
		public NSTableCellView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSTableCellView (NSCoder coder) : base (coder) { }

		public virtual NSTextField TextField { get; set; }
		public virtual NSImageView ImageView { get; set; }
		public virtual NSObject ObjectValue { get; set; }
	}

	public class NSTableRowView : NSView
	{
		public NSTableRowView () { }
		public NSTableRowView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSTableRowView (NSCoder coder) : base (coder) { }

		public virtual bool Selected { get; set; }
		public virtual bool GroupRowStyle { get; set; }
		/// <summary>
		/// Columns are counted by subviews here, so a column for which the Source gave no view
		/// shifts every later column down one place in ViewAtColumn. AppKit keeps one position per
		/// table column.
		/// </summary>
		public virtual nint NumberOfColumns => Subviews.Length;
		public virtual NSView ViewAtColumn (nint column) => column >= 0 && column < Subviews.Length ? Subviews [(int) column] : null;
	}

	[Register ("NSTableView", true)]
	public class NSTableView : NSControl
	{
		readonly List<NSTableColumn> columns = new List<NSTableColumn> ();
		readonly Dictionary<string, NSNib> nibs = new Dictionary<string, NSNib> ();
		// One entry per row: the row view made for it, or null until it is made.
		readonly List<NSTableRowView> rows = new List<NSTableRowView> ();
		// Cell views of rows that went away, by identifier, for MakeView to hand out again.
		readonly Dictionary<string, Queue<NSView>> reusable = new Dictionary<string, Queue<NSView>> ();
		NSTableViewSource source;
		int updates;

		public NSTableView () { }
		public NSTableView (CGRect frameRect) : base (frameRect) { }
		protected NSTableView (NSObjectFlag t) : base (t) { }
		public NSTableView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSTableView (NSCoder coder) : base (coder)
		{
			var e = coder?.Element;
			if (e == null)
				return;
			RowHeight = (nfloat) NibLoader.Double (e, "rowHeight", 17);
			var loader = NibLoader.For (coder);
			foreach (var c in e.Elements ("tableColumns").Elements ("tableColumn"))
				if (loader.Create (c) is NSTableColumn column)
					AddColumn (column);
		}

		public event EventHandler DoubleClick;

		public virtual nfloat RowHeight { get; set; } = 17;
		public virtual nint SelectedRow { get; private set; } = -1;
		public virtual nint ClickedRow { get; private set; } = -1;
		public virtual nint RowCount => rows.Count;
		public virtual NSTableColumn[] TableColumns () => columns.ToArray ();

		public void AddColumn (NSTableColumn tableColumn)
		{
			columns.Add (tableColumn);
			tableColumn.TableView = this;
		}

		/// <summary>Setting the source reloads the table, as setting the data source does.</summary>
		public virtual NSTableViewSource Source {
			get => source;
			set {
				source = value;
				ReloadData ();
			}
		}

		[Export ("registerNib:forIdentifier:")]
		public virtual void RegisterNib (NSNib nib, string identifier) => nibs [identifier] = nib;

		/// <summary>A reusable view with the identifier, else a new one from the registered nib or the column's prototype cell.</summary>
		public virtual NSView MakeView (string identifier, NSObject owner)
		{
			if (reusable.TryGetValue (identifier, out var queue) && queue.Count > 0)
				return queue.Dequeue ();
			NSView view = null;
			if (nibs.TryGetValue (identifier, out var nib))
				view = nib.Instantiate (owner).OfType<NSView> ().FirstOrDefault ();
			else {
				var column = columns.FirstOrDefault (c => c.Prototypes.ContainsKey (identifier));
				if (column != null)
					view = NibLoader.InstantiatePrototype (column.Prototypes [identifier], column.Loader, owner) as NSView;
			}
			if (view != null)
				view.Identifier = identifier;
			return view;
		}

		public virtual void ReloadData ()
		{
			foreach (var r in rows)
				Recycle (r);
			rows.Clear ();
			var count = source != null ? (int) source.GetRowCount (this) : 0;
			for (int i = 0; i < count; i++)
				rows.Add (null);
			if (SelectedRow >= count)
				SetSelection (-1);
			Layout ();
		}

		public virtual void ReloadData (NSIndexSet rowIndexes, NSIndexSet columnIndexes)
		{
			foreach (var i in Indexes (rowIndexes))
				if (i < rows.Count && rows [i] != null) {
					Recycle (rows [i]);
					rows [i] = null;
				}
			Layout ();
		}

		public virtual void BeginUpdates () => updates++;

		public virtual void EndUpdates ()
		{
			if (updates > 0)
				updates--;
			Layout ();
		}

		public virtual void InsertRows (NSIndexSet indexes, NSTableViewAnimation withAnimation)
		{
			foreach (var i in Indexes (indexes)) {
				rows.Insert (Math.Min (i, rows.Count), null);
				if (SelectedRow >= i)
					SelectedRow++;
			}
			Layout ();
		}

		public virtual void RemoveRows (NSIndexSet indexes, NSTableViewAnimation withAnimation)
		{
			foreach (var i in Indexes (indexes).OrderByDescending (x => x)) {
				if (i >= rows.Count)
					continue;
				Recycle (rows [i]);
				rows.RemoveAt (i);
				if (SelectedRow == i)
					SetSelection (-1);
				else if (SelectedRow > i)
					SelectedRow--;
			}
			Layout ();
		}

		public virtual void MoveRow (nint oldIndex, nint newIndex)
		{
			var r = rows [(int) oldIndex];
			rows.RemoveAt ((int) oldIndex);
			rows.Insert ((int) newIndex, r);
			if (SelectedRow == oldIndex)
				SelectedRow = newIndex;
			else if (SelectedRow > oldIndex && SelectedRow <= newIndex)
				SelectedRow--;
			else if (SelectedRow < oldIndex && SelectedRow >= newIndex)
				SelectedRow++;
			Layout ();
		}

		void Recycle (NSTableRowView row)
		{
			if (row == null)
				return;
			row.RemoveFromSuperview ();
			foreach (var view in row.Subviews.Where (v => v.Identifier != null)) {
				view.RemoveFromSuperview ();
				if (!reusable.TryGetValue (view.Identifier, out var queue))
					reusable [view.Identifier] = queue = new Queue<NSView> ();
				queue.Enqueue (view);
			}
		}

		static IEnumerable<int> Indexes (NSIndexSet set) => set == null ? new int[0] : set.ToArray ().Select (i => (int) i).ToArray ();

		/// <summary>Every row is visible: outside Begin/EndUpdates each row gets its views and its place.</summary>
		void Layout ()
		{
			if (updates > 0 || source == null)
				return;
			nfloat y = 0;
			for (int i = 0; i < rows.Count; i++) {
				var r = GetRowView (i, true);
				var h = source.GetRowHeight (this, i);
				if (r != null) {
					r.Frame = new CGRect (0, y, Frame.Width, h);
					r.Selected = i == SelectedRow;
				}
				y += h;
			}
		}

		public virtual NSTableRowView GetRowView (nint row, bool makeIfNecessary)
		{
			if (row < 0 || row >= rows.Count)
				return null;
			if (rows [(int) row] == null && makeIfNecessary && source != null) {
				var rowView = source.GetRowView (this, row) ?? new NSTableRowView ();
				// With no columns, this stub still asks the Source for one view per row and passes
				// a new column with no identifier; AppKit asks for no cell views when a table has
				// no columns.
				foreach (var column in columns.Count > 0 ? columns.ToArray () : new [] { new NSTableColumn () }) {
					var view = source.GetViewForItem (this, column, row);
					if (view != null)
						rowView.AddSubview (view);
				}
				rowView.GroupRowStyle = source.IsGroupRow (this, row);
				rows [(int) row] = rowView;
				AddSubview (rowView);
			}
			return rows [(int) row];
		}

		public virtual NSView GetView (nint column, nint row, bool makeIfNecessary) => GetRowView (row, makeIfNecessary)?.ViewAtColumn (column);

		/// <summary>
		/// This stub gives the whole row's rectangle and ignores the column, whereas AppKit gives
		/// the cell's own rectangle within its column.
		/// </summary>
		public virtual CGRect GetCellFrame (nint column, nint row) => RectOfRow (row);

		/// <summary>
		/// Rows here are stacked with no intercell spacing, so each row is exactly its Source
		/// height tall. AppKit's row rectangles add the table's intercell spacing to each row
		/// height.
		/// </summary>
		public virtual CGRect RectOfRow (nint row)
		{
			nfloat y = 0;
			for (int i = 0; i < row && source != null; i++)
				y += source.GetRowHeight (this, i);
			var h = source != null && row >= 0 && row < rows.Count ? source.GetRowHeight (this, row) : 0;
			return new CGRect (0, y, Frame.Width, h);
		}

		/// <summary>Selects the row as a click does: the Source may refuse it, and is told of a change.</summary>
		public virtual void SelectRow (nint row, bool byExtendingSelection)
		{
			// byExtendingSelection is ignored: this stub keeps one selected row and replaces it.
			// AppKit adds the row to the selection when the argument is true and multiple
			// selection is allowed.
			if (row < 0 || row >= rows.Count || row == SelectedRow)
				return;
			// AppKit does not ask the delegate whether a row may be selected when the selection is
			// set from code. This stub asks ShouldSelectRow on every call.
			if (source != null && !source.ShouldSelectRow (this, row))
				return;
			SetSelection (row);
		}

		public virtual void DeselectAll (NSObject sender) => SetSelection (-1);
		public virtual void DeselectRow (nint row)
		{
			if (row == SelectedRow)
				SetSelection (-1);
		}

		void SetSelection (nint row)
		{
			if (row == SelectedRow)
				return;
			var old = SelectedRow;
			SelectedRow = row;
			if (old >= 0 && old < rows.Count && rows [(int) old] != null)
				rows [(int) old].Selected = false;
			if (row >= 0 && rows [(int) row] != null)
				rows [(int) row].Selected = true;
			source?.SelectionDidChange (NSNotification.FromName ("NSTableViewSelectionDidChangeNotification", this));
		}

		/// <summary>Test hook: the user double-clicks the row (selecting it when allowed).</summary>
		public void DoubleClickRowAsUser (nint row)
		{
			ClickedRow = row;
			SelectRow (row, false);
			DoubleClick?.Invoke (this, EventArgs.Empty);
		}

		/// <summary>Test hook: the user right-clicks in the middle of the row.</summary>
		public void RightClickRowAsUser (nint row)
		{
			ClickedRow = row;
			var r = RectOfRow (row);
			var inTable = new CGPoint (r.X + r.Width / 2, r.Y + r.Height / 2);
			RightMouseDown (new NSEvent { LocationInWindow = ConvertPointToView (inTable, null) });
		}

		/// <summary>
		/// Test hook: the user drags row <paramref name="fromRow"/> and drops it above row
		/// <paramref name="aboveRow"/> (RowCount for the end); true when the Source accepted the drop.
		/// </summary>
		public bool DragRowAsUser (nint fromRow, nint aboveRow)
		{
			if (!(source?.GetPasteboardWriterForRow (this, fromRow) is NSPasteboardWriting writer))
				return false;
			var pasteboard = new NSPasteboard ();
			foreach (var type in writer.GetWritableTypesForPasteboard (pasteboard))
				pasteboard.SetPropertyListForType (writer.GetPasteboardPropertyListForType (type), type);
			var info = new NSDraggingInfo (pasteboard, this);
			if (source.ValidateDrop (this, info, aboveRow, NSTableViewDropOperation.Above) == NSDragOperation.None)
				return false;
			return source.AcceptDrop (this, info, aboveRow, NSTableViewDropOperation.Above);
		}
	}

	public interface INSPasteboardWriting : INativeObject
	{
	}

	public class NSPasteboardWriting : NSObject, INSPasteboardWriting
	{
		public NSPasteboardWriting () { }
		public NSPasteboardWriting (IntPtr handle) : base (handle) { }

		public virtual string[] GetWritableTypesForPasteboard (NSPasteboard pasteboard) => new string[0];
		public virtual NSPasteboardWritingOptions GetWritingOptionsForType (string type, NSPasteboard pasteboard) => 0;
		public virtual NSObject GetPasteboardPropertyListForType (string type) => null;
	}

	/// <summary>A pasteboard kept in memory: types mapped to property lists.</summary>
	public class NSPasteboard : NSObject
	{
		readonly Dictionary<string, NSObject> items = new Dictionary<string, NSObject> ();

		public static readonly string NSFilenamesType = "NSFilenamesPboardType";
		public static readonly string NSStringType = "NSStringPboardType";
		/// <summary>
		/// This pasteboard lives in memory in this process only, unlike AppKit's general
		/// pasteboard, which is the system clipboard shared with other applications.
		/// </summary>
		public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard ();

		public string[] Types => items.Keys.ToArray ();

		public nint ClearContents ()
		{
			items.Clear ();
			// This stub always returns 0, whereas AppKit returns the pasteboard's change count,
			// which goes up each time the contents are cleared.
			return 0;
		}

		public bool SetPropertyListForType (NSObject plist, string type)
		{
			items [type] = plist;
			return true;
		}

		public NSObject GetPropertyListForType (string dataType) => items.TryGetValue (dataType, out var v) ? v : null;
		public bool SetStringForType (string str, string type) => SetPropertyListForType (new NSString (str), type);
		public string GetStringForType (string type) => GetPropertyListForType (type)?.ToString ();
	}

	/// <summary>What a drag carries: its pasteboard and source; a test builds one to drop.</summary>
	public class NSDraggingInfo : NSObject
	{
		public NSDraggingInfo (NSPasteboard pasteboard, NSObject source)
		{
			DraggingPasteboard = pasteboard;
			DraggingSource = source;
		}

		public NSPasteboard DraggingPasteboard { get; }
		public NSObject DraggingSource { get; }
		public NSDragOperation DraggingSourceOperationMask { get; set; } = NSDragOperation.Every;
		public CGPoint DraggingLocation { get; set; }
		public bool AnimatesToDestination { get; set; }
	}
}
