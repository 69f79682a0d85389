/*
 * Provides a view that exposes a label outlet and a controller that loads that view from the
 * HintTextView nib. ResizeToFitLabel changes the view's width by the difference between the
 * label's current width and the width its text cell needs. This makes the view hug its text while
 * keeping the rest of the layout as it is.
 */
using System;
using System.Diagnostics;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Subtitles
{
	[Register("HintTextView")]
	public class HintTextView : NSView
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private NSTextField labelOutlet;

		public HintTextView(IntPtr handle) : base (handle)
		{
			Init ();
		}

		[Export("initWithCoder:")]
		public HintTextView(NSCoder coder) : base (coder)
		{
			Init ();
		}

		void Init ()
		{
		}

		public NSTextField Label
		{
			get
			{
				return label;
			}
		}

		[Outlet]
		private NSTextField label
		{
			get
			{
				return labelOutlet;
			}
			set
			{
				labelOutlet = value;
			}
		}

		void ReleaseDesignerOutlets()
		{
			if (label != null)
			{
				label.Dispose();
				label = null;
			}
		}
	}

	[Register("HintTextViewController")]
	public class HintTextViewController : NSViewController
	{
		public HintTextViewController(IntPtr handle) : base (handle)
		{
			Init ();
		}

		[Export("initWithCoder:")]
		public HintTextViewController(NSCoder coder) : base (coder)
		{
			Init ();
		}

		public HintTextViewController() : base("HintTextView", NSBundle.MainBundle)
		{
			Init ();
		}

		void Init ()
		{
		}

		public new HintTextView View
		{
			get
			{
				return base.View as HintTextView;
			}
		}

		public void ResizeToFitLabel()
		{
			var cellSize = View.Label.Cell.CellSize;
			// For example, if the label is 200 points wide and the text needs 150, the view
			// narrows by 50. A negative difference widens it instead.
			var extraWidth = View.Label.Bounds.Width - cellSize.Width;
			{
				var frame = View.Frame;
				frame.Width -= extraWidth;
				View.Frame = frame;
			}
		}
	}
}
