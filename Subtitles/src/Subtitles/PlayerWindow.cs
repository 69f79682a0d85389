using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace Subtitles
{
	/// <summary>
	/// The Register name must match the class name used in the XIB so the nib loader can
	/// instantiate this type.
	/// </summary>
	[Register ("PlayerWindow")]
	public class PlayerWindow : AppKit.NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public PlayerWindow (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public PlayerWindow (NSCoder coder) : base (coder)
		{
		}

		#endregion

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
