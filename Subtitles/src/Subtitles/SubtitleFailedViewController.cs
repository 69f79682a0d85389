/*
 * Shows the error for a failed subtitle request, with Ignore and Retry buttons whose presses go to
 * a listener. The controller loads the SubtitleFailedView nib, and AwakeFromNib attaches the
 * button handlers and then reassigns Request so the setter can fill the outlets. The Request
 * setter sets Ignore's visibility from the request, writes the error message and makes the view
 * taller when the message needs more room.
 */
using System;
using Foundation;
using AppKit;
using Subtitles2;

namespace Subtitles
{
	[Register ("SubtitleFailedView")]
	public class SubtitleFailedView : NSView
	{
		public SubtitleFailedView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public SubtitleFailedView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
	}

	[Register ("SubtitleFailedViewController")]
	public class SubtitleFailedViewController : NSViewController
	{
		ISubtitleFailedListener listener;
		SourceFile request;

		public SubtitleFailedViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public SubtitleFailedViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public SubtitleFailedViewController () : base ("SubtitleFailedView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public new SubtitleFailedView View {
			get { return (SubtitleFailedView)base.View; }
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			IgnoreButton.Activated += OnIgnoreActivated;
			RetryButton.Activated += OnRetryActivated;
			// Reapplies the value set before the nib loaded, now that the outlets exist.
			Request = Request;
		}

		public ISubtitleFailedListener Listener {
			get { return listener; }
			set { listener = value; }
		}

		/// <summary>
		/// Ignore is shown only for loaded requests; the view grows by the extra height the error
		/// text needs, measured against a 100000-point-tall box, and it is never shrunk.
		/// </summary>
		public SourceFile Request {
			get { return request; }
			set {
				request = value;
				// When the setter runs before the nib has loaded, the outlets are null, so these
				// checks skip the outlet updates.
				if (IgnoreButton != null) {
					// Ignore is visible only when the request comes from a watched folder.
					IgnoreButton.Hidden = !request.IsFromWatchedFolder ();
				}
				string message = RequestErrorExtensions.GetErrorMessage (request);
				if (ErrorLabel != null) {
					ErrorLabel.StringValue = message;
					CoreGraphics.CGRect bounds = ErrorLabel.Bounds;
					// The very large height lets CellSizeForBounds measure the wrapped message at
					// the label's current width with no height limit.
					bounds.Height = 100000;
					CoreGraphics.CGSize size = ErrorLabel.Cell.CellSizeForBounds (bounds);
					if (size.Height > ErrorLabel.Bounds.Height) {
						// The growth is rounded up to whole points. For example, text needing 41.3
						// pt in a 34 pt label adds 8 pt to the view.
						double extraHeight = Math.Ceiling (size.Height - ErrorLabel.Bounds.Height);
						{
							CoreGraphics.CGRect frame = View.Frame;
							frame.Height += (nfloat)extraHeight;
							View.Frame = frame;
						}
					}
				}
			}
		}

		[Outlet]
		NSTextField ErrorLabel { get; set; }

		[Outlet]
		NSButton IgnoreButton { get; set; }

		[Outlet]
		NSButton RetryButton { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ErrorLabel != null) {
				ErrorLabel.Dispose ();
				ErrorLabel = null;
			}
			if (IgnoreButton != null) {
				IgnoreButton.Dispose ();
				IgnoreButton = null;
			}
			if (RetryButton != null) {
				RetryButton.Dispose ();
				RetryButton = null;
			}
		}

		/// <summary>
		/// Ignore and Retry are reported to the listener; nothing happens without one.
		/// </summary>
		void OnIgnoreActivated (object sender, EventArgs e)
		{
			if (Listener != null) {
				Listener.OnIgnore (this);
			}
		}

		void OnRetryActivated (object sender, EventArgs e)
		{
			if (Listener != null) {
				Listener.OnRetry (this);
			}
		}
	}
}
