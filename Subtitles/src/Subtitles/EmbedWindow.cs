/*
 * A window class registered under EmbedWindow for storyboard loading, adding no behaviour beyond
 * NSWindow.
 */
using System;

using Foundation;
using AppKit;

using CoreGraphics;

namespace Subtitles
{
	[Register("EmbedWindow")]
	public class EmbedWindow : NSWindow
	{
		public EmbedWindow(IntPtr handle) : base (handle)
		{
		}

		[Export("initWithCoder:")]
		public EmbedWindow(NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
