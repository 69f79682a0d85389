// Stand-in for Foundation.NSTimer and NSRunLoop of Xamarin.Mac (headless): timers are scheduled on
// the one main-thread queue (MainLoop); the main run loop is that queue.
using System;

namespace Foundation
{
	[Register ("NSTimer", true)]
	public partial class NSTimer : NSObject
	{
		public NSTimer (IntPtr handle) : base (handle)
		{
		}

		NSTimer (TimeSpan when, Action<NSTimer> block)
		{
			MainLoop.Schedule (when < TimeSpan.Zero ? TimeSpan.Zero : when, () => block (this));
		}

		public static NSTimer CreateScheduledTimer (TimeSpan when, Action<NSTimer> block) => new NSTimer (when, block);
	}

	[Register ("NSRunLoop", true)]
	public partial class NSRunLoop : NSObject
	{
		static readonly NSRunLoop main = new NSRunLoop ();

		public NSRunLoop (IntPtr handle) : base (handle)
		{
		}

		NSRunLoop ()
		{
		}

		/// <summary>There is one run loop, the main thread's queue.</summary>
		public static NSRunLoop Current => main;

		/// <summary>Runs the action on this loop's thread after the delay.</summary>
		internal long Schedule (TimeSpan delay, Action action)
		{
			return MainLoop.Schedule (delay, action);
		}
	}
}
