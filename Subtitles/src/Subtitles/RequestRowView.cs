/*
 * Draws table rows with a 2-point vertical line in the light text colour, placed one row-height in
 * from the right edge. This separates the status column that request cells reserve for their
 * spinner and button.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace Subtitles
{
	[Register("RequestsRowView")]
	public class RequestRowView : NSTableRowView
	{
		public RequestRowView()
		{
			Init ();
		}

		public RequestRowView(IntPtr handle) : base (handle)
		{
			Init ();
		}

		[Export("initWithCoder:")]
		public RequestRowView(NSCoder coder) : base (coder)
		{
			Init ();
		}

		void Init ()
		{
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect(dirtyRect);
			NSBezierPath path = new NSBezierPath ();
			nfloat x = Bounds.Width - MainWindow.DefaultRowHeight;
			path.MoveTo(new CGPoint(x, 0));
			path.LineTo(new CGPoint(x, Bounds.Height));
			path.LineWidth = 2;
			MainWindow.LightTextColor.Set();
			path.Stroke();
		}
	}
}
