/*
 * Defines the main window, whose static properties give gray shades and a row height, and its
 * controller, which receives drop zone, hint, requests and scroll views through Interface Builder
 * outlets backed by private fields. Three of those views are exposed read-only; the scroll view is
 * not. Outlets are filled when the window loads from its nib, so the getters return null before
 * that.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Subtitles
{
	[Register("MainWindow")]
	public class MainWindow : NSWindow
	{
		public MainWindow(IntPtr handle)
			: base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public MainWindow(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}
		
		/// <summary>
		/// Gray levels are fractions of 255: 15/255 here, 40/255 for the panel and 199/255 for
		/// text, all fully opaque.
		/// </summary>
		public static NSColor DarkBackgroundColor
		{
			get { return NSColor.FromCalibratedWhite(0.0588235296f, 1f); }
		}

		public static NSColor PanelColor
		{
			get { return NSColor.FromCalibratedWhite(0.156862751f, 1f); }
		}

		public static NSColor LightTextColor
		{
			get { return NSColor.FromCalibratedWhite(0.7803922f, 1f); }
		}
		public static float DefaultRowHeight
		{
			get { return 72f; }
		}
	}
	[Register("MainWindowController")]
	public class MainWindowController : NSWindowController
	{
		DropZoneView dropViewField;

		HintView hintViewField;

		RequestsView requestsViewField;

		NSScrollView scrollViewField;

		public MainWindowController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public MainWindowController(NSCoder coder)
			: base(coder)
		{
			Initialize();
		}

		/// <summary>
		/// Loads the window from the nib named MainWindow.
		/// </summary>
		public MainWindowController()
			: base("MainWindow")
		{
			Initialize();
		}

		void Initialize()
		{
		}

		public new MainWindow Window
		{
			// The cast throws if the loaded window is not a MainWindow.
			get { return (MainWindow) base.Window; }
		}
		public DropZoneView DropView
		{
			get
			{
				return dropView;
			}
		}
		public RequestsView RequestsView
		{
			get
			{
				return requestsView;
			}
		}
		public NSView HintView
		{
			get
			{
				return hintView;
			}
		}

		[Outlet]
		DropZoneView dropView
		{
			get
			{
				return dropViewField;
			}
			set
			{
				dropViewField = value;
			}
		}

		[Outlet]
		HintView hintView
		{
			get
			{
				return hintViewField;
			}
			set
			{
				hintViewField = value;
			}
		}

		[Outlet]
		RequestsView requestsView
		{
			get
			{
				return requestsViewField;
			}
			set
			{
				requestsViewField = value;
			}
		}

		[Outlet]
		NSScrollView scrollView
		{
			get
			{
				return scrollViewField;
			}
			set
			{
				scrollViewField = value;
			}
		}
	}
}
