using System;

using Foundation;
using AppKit;

using CoreGraphics;

namespace Subtitles
{
	/// <summary>
	/// Adds no behaviour; it only registers the window class for the nib.
	/// </summary>
	[Register("EmbedWindow")]
	public class SubtitleWindow : NSWindow
	{
		public SubtitleWindow(IntPtr handle) : base (handle)
		{
		}

		[Export("initWithCoder:")]
		public SubtitleWindow(NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
