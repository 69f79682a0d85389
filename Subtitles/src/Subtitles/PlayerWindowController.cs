/*
 * Runs a window, shown as a sheet, that lists candidate applications for opening the file at
 * Filename and opens it with the one the user picks. Apps must be set before the nib awakes,
 * because AwakeFromNib copies and sorts it into an AppTableSource that then owns the displayed
 * order. Double-clicking a row or pressing Open calls TableOpen, which launches the selected app
 * on the file and closes the sheet; Cancel only closes it.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using ObjCRuntime;
using System.IO;

namespace Subtitles
{
	[Register ("PlayerWindowController")]
	public class PlayerWindowController : AppKit.NSWindowController
	{
		public PlayerWindowController (IntPtr handle) : base (handle)
		{
		}
		
		[Export ("initWithCoder:")]
		public PlayerWindowController (NSCoder coder) : base (coder)
		{
		}
		
		public PlayerWindowController () : base ("PlayerWindow")
		{
		}
		
		public string Filename { get; set; }
		public string[] Apps { get; set; }

		[Outlet]
		NSButton CancelButton { get; set; }

		[Outlet]
		NSButton OpenButton { get; set; }

		[Outlet]
		NSTableView TableView { get; set; }

		[Outlet]
		NSTextField TitleLabel { get; set; }
		
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			// The NSTableViewSource is the datasource and delegate for the NSTableView.
			// We--re using a custom subclass that has the list of items to show passed in the
			// the constructor.
            TableView.Source = new AppTableSource(this, SortStrings());
			// Double-click and Open share TableOpen, which does nothing when no row is selected.
			TableView.DoubleClick += TableDoubleClicked;
			CancelButton.Activated += CancelClicked;
			OpenButton.Activated += OpenClicked;
		}
		
		public override void Close ()
		{
			// Ends the sheet session attached to this window before closing it.
			NSApplication.SharedApplication.EndSheet (Window);
			base.Close ();
		}
		
		//strongly typed window accessor
        public new PlayerWindow Window
		{
			get {
				return (PlayerWindow)base.Window;
			}
		}

        #region Tables

        class AppTableSource : NSTableViewSource
        {
            PlayerWindowController _playerWindowController;
            public string[] apps;

            public AppTableSource(PlayerWindowController playerWindowController, string[] strings)
            {
                _playerWindowController = playerWindowController;
                apps = strings;
            }

            public override nint GetRowCount(NSTableView tableView)
            {
                // The row count comes from the sorted copy, not from Apps.
                return apps.Length;
            }

            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                // This pattern allows you to reuse existing views when they are no-longer in use.
                NSTableCellView view = (NSTableCellView)tableView.MakeView("AppCell", this);
                // Each cell shows the entry's name without extension, e.g.
                // /Applications/Player.app displays as Player, plus the workspace icon for that
                // path.
                var item = apps[(int)row];
                view.TextField.StringValue = Path.GetFileNameWithoutExtension(item);
                view.ImageView.Image = NSWorkspace.SharedWorkspace.IconForFile(item);
                return view;
            }

            public override void SelectionDidChange(NSNotification notification)
            {
                NSTableView table = (NSTableView)notification.Object;
                // SelectedRow is -1 when nothing is selected, so Open is enabled only while a row
                // is selected.
                _playerWindowController.OpenButton.Enabled = (table.SelectedRow != -1);
            }
        }
		
		void TableOpen ()
		{
			var r = (int)TableView.SelectedRow;
			if (r > -1) {
				// Reads from the source's sorted array rather than Apps, so the row index maps to
				// the shown entry; the app is then passed by name without extension.
				var app = ((AppTableSource)TableView.Source).apps[r];
                NSWorkspace.SharedWorkspace.OpenFile(Filename, Path.GetFileNameWithoutExtension(app));
				this.Close();
			}
		}
		
		void DisposeChildReferences()
		{
			if (TitleLabel != null) {
				TitleLabel.Dispose ();
				TitleLabel = null;
			}
			if (TableView != null) {
				TableView.Dispose ();
				TableView = null;
			}
			if (CancelButton != null) {
				CancelButton.Dispose ();
				CancelButton = null;
			}
			if (OpenButton != null) {
				OpenButton.Dispose ();
				OpenButton = null;
			}
		}
		
		void TableDoubleClicked (object sender, EventArgs e)
		{
			TableOpen ();
		}
		
		void CancelClicked (object sender, EventArgs e)
		{
			Close ();
		}
		
		void OpenClicked (object sender, EventArgs e)
		{
			TableOpen ();
		}
		
		private string[] SortStrings ()
		{
			// new List<string>(Apps) throws ArgumentNullException if Apps is still null.
			var items = new List<string> (Apps);
			items.Sort (delegate(string o, string o1) {
				// Orders by name without extension using string.CompareTo, which compares
				// culture-sensitively, so directory and extension never affect the order.
				return Path.GetFileNameWithoutExtension(o).CompareTo (Path.GetFileNameWithoutExtension (o1));
			});
			
			return items.ToArray ();
		}

        #endregion
	}
}
