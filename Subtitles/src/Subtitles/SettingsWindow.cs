/*
 * Registers an NSWindow subclass for Objective-C; both constructors only pass their handle or
 * coder to the base.
 */
using System;
using System.Timers;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Subtitles {
	[Register("SettingsWindow")]
	public class SettingsWindow : NSWindow {

		public SettingsWindow (IntPtr handle) : base(handle) {

		}

		[Export("initWithCoder:")]
		public SettingsWindow (NSCoder coder) : base(coder) {

		}
	}
}
