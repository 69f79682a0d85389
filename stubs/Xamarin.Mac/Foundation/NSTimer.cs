// Stand-in for Foundation.NSTimer and NSRunLoop of Xamarin.Mac (headless): timers are scheduled on
// the one main-thread queue (MainLoop); the main run loop is that queue.
using System;

namespace Foundation
{
	[Register ("NSTimer", true)]
	public partial class NSTimer : NSObject
	{
		readonly TimeSpan interval;
		readonly bool repeats;
		readonly Action<NSTimer> block;
		long scheduled;

		public NSTimer (IntPtr handle) : base (handle)
		{
		}

		NSTimer (TimeSpan interval, bool repeats, Action<NSTimer> block)
		{
			this.interval = interval < TimeSpan.Zero ? TimeSpan.Zero : interval;
			this.repeats = repeats;
			this.block = block;
			IsValid = true;
			Schedule ();
		}

		void Schedule ()
		{
			scheduled = MainLoop.Schedule (interval, () => {
				if (!IsValid)
					return;
				if (repeats)
					Schedule ();
				else
					IsValid = false;
				block (this);
			});
		}

		public bool IsValid { get; private set; }

		public static NSTimer CreateScheduledTimer (TimeSpan when, Action<NSTimer> block) => new NSTimer (when, false, block);

		public static NSTimer CreateScheduledTimer (double seconds, Action<NSTimer> block) => new NSTimer (TimeSpan.FromSeconds (seconds), false, block);

		public static NSTimer CreateRepeatingScheduledTimer (TimeSpan when, Action<NSTimer> block) => new NSTimer (when, true, block);

		public static NSTimer CreateRepeatingScheduledTimer (double seconds, Action<NSTimer> block) => new NSTimer (TimeSpan.FromSeconds (seconds), true, block);

		public void Invalidate ()
		{
			IsValid = false;
			MainLoop.Cancel (scheduled);
		}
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

		public static NSRunLoop Main => main;

		/// <summary>There is one run loop, the main thread's queue.</summary>
		public static NSRunLoop Current => main;

		/// <summary>Runs the action on this loop's thread after the delay.</summary>
		internal long Schedule (TimeSpan delay, Action action)
		{
			return MainLoop.Schedule (delay, action);
		}
	}
}
