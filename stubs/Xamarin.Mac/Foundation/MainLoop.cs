// Stand-in for the macOS main thread and its run loop: one queue of work items and timers, run
// by NSApplication.Main on the thread that calls it until Terminate (or Ctrl-C).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Foundation
{
	public static class MainLoop
	{
		static readonly object sync = new object ();
		static readonly Queue<Action> queue = new Queue<Action> ();
		static readonly List<(DateTime due, long seq, Action action)> timers = new List<(DateTime, long, Action)> ();
		static long timerSeq;
		static Thread mainThread;
		static bool stopRequested;

		/// <summary>True on the loop's thread, and anywhere before a loop has started.</summary>
		public static bool IsMainThread => mainThread == null || Thread.CurrentThread == mainThread;

		public static bool IsRunning { get; private set; }

		/// <summary>Raised on the loop's thread when an item throws; the loop goes on.</summary>
		public static event Action<Exception> UnhandledException;

		public static void Post (Action action)
		{
			lock (sync) {
				queue.Enqueue (action);
				Monitor.PulseAll (sync);
			}
		}

		/// <summary>Runs the action on the main thread and waits for it; exceptions come back to the caller.</summary>
		public static void Invoke (Action action)
		{
			if (IsMainThread || !IsRunning) {
				action ();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				Post (() => {
					try {
						action ();
					} catch (Exception e) {
						error = e;
					} finally {
						done.Set ();
					}
				});
				done.Wait ();
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (error).Throw ();
		}

		public static T Invoke<T> (Func<T> func)
		{
			T result = default (T);
			Invoke (() => { result = func (); });
			return result;
		}

		/// <summary>Schedules an action after a delay; the returned id cancels it.</summary>
		public static long Schedule (TimeSpan delay, Action action)
		{
			lock (sync) {
				var id = ++timerSeq;
				timers.Add ((DateTime.UtcNow + delay, id, action));
				Monitor.PulseAll (sync);
				return id;
			}
		}

		public static void Cancel (long id)
		{
			lock (sync)
				timers.RemoveAll (t => t.seq == id);
		}

		/// <summary>Runs items and due timers on the calling thread until Stop.</summary>
		public static void Run ()
		{
			mainThread = Thread.CurrentThread;
			stopRequested = false;
			IsRunning = true;
			SynchronizationContext.SetSynchronizationContext (new MainLoopSynchronizationContext ());
			try {
				while (true) {
					Action next = null;
					lock (sync) {
						while (next == null) {
							if (stopRequested)
								return;
							if (queue.Count > 0) {
								next = queue.Dequeue ();
								break;
							}
							var now = DateTime.UtcNow;
							int dueIndex = -1;
							DateTime earliest = DateTime.MaxValue;
							for (int i = 0; i < timers.Count; i++) {
								if (timers [i].due < earliest) {
									earliest = timers [i].due;
									dueIndex = i;
								}
							}
							if (dueIndex >= 0 && earliest <= now) {
								next = timers [dueIndex].action;
								timers.RemoveAt (dueIndex);
								break;
							}
							var wait = dueIndex >= 0 ? earliest - now : TimeSpan.FromMilliseconds (-1);
							if (wait > TimeSpan.FromSeconds (1))
								wait = TimeSpan.FromSeconds (1);
							Monitor.Wait (sync, wait);
						}
					}
					RunItem (next);
				}
			} finally {
				IsRunning = false;
			}
		}

		/// <summary>Runs what is queued now, for a modal wait that must not block the loop.</summary>
		public static void RunPending ()
		{
			while (true) {
				Action next;
				lock (sync) {
					if (queue.Count == 0)
						return;
					next = queue.Dequeue ();
				}
				RunItem (next);
			}
		}

		static void RunItem (Action next)
		{
			try {
				next ();
			} catch (Exception e) {
				Console.Error.WriteLine ("Unhandled exception on the main thread: " + e);
				UnhandledException?.Invoke (e);
			}
		}

		public static void Stop ()
		{
			lock (sync) {
				stopRequested = true;
				Monitor.PulseAll (sync);
			}
		}

		sealed class MainLoopSynchronizationContext : SynchronizationContext
		{
			public override void Post (SendOrPostCallback d, object state)
			{
				MainLoop.Post (() => d (state));
			}

			public override void Send (SendOrPostCallback d, object state)
			{
				MainLoop.Invoke (() => d (state));
			}

			public override SynchronizationContext CreateCopy ()
			{
				return this;
			}
		}
	}
}
