/*
 * Backs the watched-folders table with the folder list stored in owner.Preferences, and keeps the
 * remove segment of FoldersSegmentedControl in step with the table's selection.
 */
using System;
using System.Runtime.CompilerServices;
using AppKit;
using Foundation;
using Subtitles;

namespace App.Embedding
{
    /// <summary>
    /// Folders
    /// </summary>
	public partial class SettingsWindowController
	{
		
		private class FoldersTableSource : NSTableViewSource
		{
			public SettingsWindowController owner;
			public FoldersTableSource(SettingsWindowController owner) { this.owner = owner; }
			
			/// <summary>
			/// Snapshot of the stored folders, refreshed each time the table asks for its row
			/// count, so a ReloadData picks up changes; cell views index into this snapshot.
			/// </summary>
			private string[] folders;

            public override nint GetRowCount(NSTableView tableView)
            {
                this.folders = null;
                if (this.owner.Preferences != null) {
                    this.folders = this.owner.Preferences.GetWatchedFolders();
                }

                return (this.folders != null) ? this.folders.Length : 0;
            }

            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                // Fetches the snapshot if a cell is requested before any row count has been asked
                // for.
                if (this.folders == null) {
                    this.GetRowCount(tableView);
                }

                // テーブルViewの取得
                var nstableCellView = (NSTableCellView)tableView.MakeView("FolderCell", this);
                // The full path stays in preferences; only the displayed text is shortened, with
                // the home folder written as ~.
                var text = folders[(int)row];
                // tableに表示するtextを、対応する文字列にして渡す
                nstableCellView.TextField.StringValue = new NSString(text).AbbreviateTildeInPath();
                nstableCellView.ImageView.Image = NSImage.ImageNamed(NSImageName.Folder);
                
                // tableの内容を返す
                return nstableCellView;
            }

            public override void SelectionDidChange(NSNotification notification)
            {
                var nstableView = (NSTableView)notification.Object;
                // Segment 1 is removal, so it is usable only while a row is selected.
                this.owner.FoldersSegmentedControl.SetEnabled(nstableView.SelectedRow != -1L, 1);
            }
		}
	}
}
