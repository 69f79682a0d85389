/*
 * Watches one directory through an FSEventStream and turns file-level events into FileChange
 * callbacks. The constructor starts the stream at once. Stop tears it down only once and clears
 * the callback, and the finalizer calls Stop as a fallback. Events for names starting with a dot
 * and for non-file items are dropped. A rename reports Save, a creation Load and a modification
 * Process, checked in that order.
 */
using System;
using System.IO;
using CoreServices;
using Foundation;
using Subtitles2;

namespace Subtitles
{
	public class FolderWatcher
	{
		FSEventStream stream;
		Action<FileChange> callback;

		public FolderWatcher (string dir, Action<FileChange> callback)
		{
			this.callback = callback;
			// Events are batched by the stream for up to one second before OnEventsOccurred runs.
			TimeSpan latency = TimeSpan.FromSeconds (1);
			stream = new FSEventStream (new [] { dir }, latency, FSEventStreamCreateFlags.IgnoreSelf | FSEventStreamCreateFlags.FileEvents);
			stream.Events += OnEventsOccurred;
			// Events are delivered on whichever run loop is current when the watcher is
			// constructed.
			stream.ScheduleWithRunLoop (NSRunLoop.Current);
			stream.Start ();
		}

		public void Stop ()
		{
			if (stream != null) {
				stream.Stop ();
				stream.Events -= OnEventsOccurred;
				stream.Dispose ();
				stream = null;
				callback = null;
			}
		}

		~FolderWatcher ()
		{
			Stop ();
		}

		void OnEventsOccurred (object sender, FSEventStreamEventsArgs e)
		{
			if (callback == null) {
				return;
			}
			foreach (FSEvent fsEvent in e.Events) {
				string filename = Path.GetFileName (fsEvent.Path);
				if (string.IsNullOrEmpty (filename) || filename [0] == '.') {
					continue;
				}
				var flags = fsEvent.Flags;
				if ((flags & FSEventStreamEventFlags.ItemIsFile) == 0) {
					continue;
				}
				// One event can carry several flags; Created|Renamed reports Save because the
				// rename test wins.
				if ((flags & FSEventStreamEventFlags.ItemRenamed) != 0) {
					callback (new FileChange (fsEvent.Path, FileChangeKind.Save));
				} else if ((flags & FSEventStreamEventFlags.ItemCreated) != 0) {
					callback (new FileChange (fsEvent.Path, FileChangeKind.Load));
				} else if ((flags & FSEventStreamEventFlags.ItemModified) != 0) {
					callback (new FileChange (fsEvent.Path, FileChangeKind.Process));
				}
			}
		}
	}
}
