/*
 * Table view that draws a dark background with a vertical divider and shows a right-click menu
 * offering Clear and Clear All, forwarding each choice to ActionTarget.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;
namespace Subtitles
{
	[Register("RequestsView")]
	public class RequestsView : NSTableView
	{
		public RequestsView(IntPtr handle) : base(handle)
		{
			this.Initialize();
		}
		
		[Export ("initWithCoder:")]
		public RequestsView(NSCoder coder) : base(coder)
		{
			this.Initialize ();
		}
		
		private void Initialize()
		{
		}
		
		public IRequestsMenuTarget ActionTarget { get; set; }

		#region Drawing

		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect(dirtyRect);
			MainWindow.DarkBackgroundColor.Set();
			// The fill is drawn after base.DrawRect, so it covers whatever the base drew in the
			// dirty area.
			NSBezierPath.FillRect(dirtyRect);
			NSBezierPath path = new NSBezierPath();
			// The divider sits one default row height in from the right edge and spans the full
			// height.
			nfloat x = Bounds.Width - MainWindow.DefaultRowHeight;
			path.MoveTo(new CGPoint(x, 0));
			path.LineTo(new CGPoint(x, Bounds.Height));
			path.LineWidth = 2;
			MainWindow.LightTextColor.Set();
			path.Stroke();
		}

		#endregion
		#region Input Handling

		public override void RightMouseDown (NSEvent theEvent)
		{
			base.RightMouseDown (theEvent);

			if (RowCount == 0)
				return;

			var menu = new NSMenu ();
			var row = -1;
			var location = ConvertPointFromView (theEvent.LocationInWindow, null);

			// Hit-tests the cell frames of column 0; row stays -1 when the click lands outside
			// every row.
			for (int r = 0; r < RowCount; r++) {
				var rect = GetCellFrame (0, r);

				if (IsMouseInRect (location, rect)) {
					row = r;
					break;
				}
			}

            // Clear appears only when the target accepts the index, so CanClear must reject
            // -1.
            if (ActionTarget != null && ActionTarget.CanClear(row))
			{
                menu.AddItem(new NSMenuItem(Localizer.Localize("Clear"), (_, __) => {
                    if (ActionTarget != null)
                        ActionTarget.Clear(row);
                }));
			}

			// The separator is added only when Clear was added above it; Clear All is always
			// offered.
			if (menu.Count > 0)
				menu.AddItem (NSMenuItem.SeparatorItem);

            menu.AddItem(new NSMenuItem(Localizer.Localize("Clear All"), (_, __) => {
                if (ActionTarget != null)
                    ActionTarget.ClearAll();
            }));

			NSMenu.PopUpContextMenu (menu, theEvent, this);
		}

		#endregion
	}
}
