using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Subtitles
{
	[Register ("SubtitleDoneView")]
	public class SubtitleDoneView : NSView
	{
		NSTextField textLabel;
		string K;

		public SubtitleDoneView (IntPtr aa) : base (aa)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public SubtitleDoneView (NSCoder aa) : base (aa)
		{
			Initialize ();
		}

		public NSTextField GetTextLabel ()
		{
			return textLabel;
		}

		public void SetTextLabel (NSTextField aa)
		{
			textLabel = aa;
		}

		void Initialize ()
		{
		}

		/// <summary>
		/// One tracking area is rebuilt per button that has a tooltip, so hovering over it can show
		/// the tooltip in the text label.
		/// </summary>
		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			foreach (var v in TrackingAreas ()) {
				RemoveTrackingArea (v);
			}
			foreach (var aa in Subviews) {
				if (aa is NSButton && !string.IsNullOrEmpty (aa.ToolTip)) {
					var ab = NSDictionary.FromObjectAndKey (aa, new NSString ("button"));
					NSTrackingArea ac = new NSTrackingArea (aa.Frame,
						global::AppKit.NSTrackingAreaOptions.ActiveAlways | global::AppKit.NSTrackingAreaOptions.MouseEnteredAndExited, this, ab);
					AddTrackingArea (ac);
				}
			}
		}

		/// <summary>
		/// Saves the label text so MouseExited can restore it; an empty string is used if nothing
		/// was saved.
		/// </summary>
		public override void MouseEntered (NSEvent aa)
		{
			NSButton ab = (NSButton)aa.TrackingArea.UserInfo ["button"];
			K = GetTextLabel ().StringValue;
			GetTextLabel ().StringValue = ab.ToolTip;
			base.MouseEntered (aa);
		}

		public override void MouseExited (NSEvent aa)
		{
			GetTextLabel ().StringValue = K ?? string.Empty;
			base.MouseExited (aa);
		}
	}
}
