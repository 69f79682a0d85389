/*
 * Feeds the requests table from a local list of SourceFile items that SubtitleManager adds and
 * removes through IListSink, and turns row popover and context-menu actions back into calls on
 * Manager. The constructor registers itself as the table's source and action target and sets the
 * empty-list hint. Manager is assigned afterwards and must be set before any row or menu action,
 * since every such handler dereferences it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;
using App.Embedding;
using Subtitles2;

namespace Subtitles
{
	/// <summary>
	/// The main window's list of requests: the table's rows, what SubtitleManager reports, what a
	/// row's popover chooses and what the list's context menu asks.
	/// </summary>
	public class RequestsSource : NSTableViewSource, IListSink, IRequestCellListener, IRequestsMenuTarget
	{
		const string CellIdentifier = "RequestView";

		/// <summary>
		/// Row numbers are indexes into this list, in the order the items were added.
		/// </summary>
		readonly List<SourceFile> items = new List<SourceFile> ();
		readonly MainWindowController controller;
		readonly Platform platform;

		public RequestsSource (MainWindowController controller, Platform platform)
		{
			this.controller = controller;
			this.platform = platform;
			controller.RequestsView.Source = this;
			controller.RequestsView.ActionTarget = this;
			UpdateHint ();
		}

		public SubtitleManager Manager { get; set; }

		public override nint GetRowCount (NSTableView tableView)
		{
			return items.Count;
		}

		public override NSTableRowView GetRowView (NSTableView tableView, nint row)
		{
			return new RequestRowView ();
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// Cells come back from MakeView by identifier and can be reused, so the listener and
			// the request are set again on every call.
			var view = (RequestCellView) tableView.MakeView (CellIdentifier, this);
			view.Listener = this;
			view.Request = items [(int) row];
			return view;
		}

		void UpdateHint ()
		{
			// The hint is visible only while the list is empty.
			controller.HintView.Hidden = items.Count > 0;
		}

		#region IListSink

		public void ItemsAdded (List<SourceFile> added)
		{
			items.AddRange (added);
			controller.RequestsView.ReloadData ();
			UpdateHint ();
		}

		public void ItemsRemoved (List<SourceFile> removed)
		{
			foreach (var item in removed) {
				// List.Remove drops only the first equal entry and silently skips items that are
				// not present.
				items.Remove (item);
			}
			controller.RequestsView.ReloadData ();
			UpdateHint ();
		}

		public void FolderScanned (string folder, string[] found)
		{
			// A scan that found nothing, or gave null, posts no notification.
			if (found != null && found.Length > 0) {
				Notifications.Notify (Path.GetFileName (folder), string.Format (Localizer.Localize ("Found {0} new videos"), found.Length));
			}
		}

		public void VideoFound (string folder, string path)
		{
			Notifications.Notify (Localizer.Localize ("New video found"), Path.GetFileName (path));
		}

		#endregion

		#region IRequestCellListener

		public async void DownloadSubtitle (RequestCellView view, SubtitleModel subtitle)
		{
			await Manager.DownloadSubtitleAsync (view.Request, subtitle, true);
		}

		/// <summary>
		/// Ignore: the video joins the ignored paths, and syncing removes its row.
		/// </summary>
		public void Ignore (RequestCellView view)
		{
			// Nothing is removed here directly: the row disappears only when SyncWithPlatform
			// drops the now-ignored path.
			platform.AddIgnoredPath (view.Request.SourcePath ());
			Manager.SyncWithPlatform ();
		}

		/// <summary>
		/// Retry.
		/// </summary>
		public void Retry (RequestCellView view)
		{
			Manager.UpdateItem (view.Request);
		}

		#endregion

		#region IRequestsMenuTarget

		public bool CanClear (int index)
		{
			// Out-of-range indexes such as -1 give false instead of throwing, and only finished
			// requests can be cleared.
			return index >= 0 && index < items.Count && items [index].IsFinished ();
		}

		public void Clear (int index)
		{
			// Indexes items without a range check, so it relies on an index that CanClear
			// accepted.
			Manager.RemoveItem (items [index]);
		}

		public void ClearAll ()
		{
			Manager.RemoveCompleted ();
		}

		#endregion
	}
}
