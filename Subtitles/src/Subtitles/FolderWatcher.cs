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

		/// <summary>
		/// Events are coalesced over 1 second; file-level events are requested and the process's
		/// own changes are ignored.
		/// </summary>
		public FolderWatcher (string dir, Action<FileChange> wa)
		{
			callback = wa;
			TimeSpan s = TimeSpan.FromSeconds (1);
			stream = new FSEventStream (new [] { dir }, s, FSEventStreamCreateFlags.IgnoreSelf | FSEventStreamCreateFlags.FileEvents);
			stream.Events += OnEventsOccurred;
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

		/// <summary>
		/// The finalizer stops the stream if Stop was not called.
		/// </summary>
		~FolderWatcher ()
		{
			Stop ();
		}

		void OnEventsOccurred (object aa, FSEventStreamEventsArgs ab)
		{
			// Stop clears the callback, so events already queued are dropped.
			if (callback == null) {
				return;
			}
			foreach (FSEvent v in ab.Events) {
				string filename = Path.GetFileName (v.Path);
				// Hidden files, whose names begin with a dot, and directories are skipped.
				if (string.IsNullOrEmpty (filename) || filename [0] == '.') {
					continue;
				}
				var b = v.Flags;
				if ((b & FSEventStreamEventFlags.ItemIsFile) == 0) {
					continue;
				}
				// A rename takes precedence over create, and create over modify, when one event
				// carries several flags.
				if ((b & FSEventStreamEventFlags.ItemRenamed) != 0) {
					callback (new FileChange (v.Path, FileChangeKind.Save));
				} else if ((b & FSEventStreamEventFlags.ItemCreated) != 0) {
					callback (new FileChange (v.Path, FileChangeKind.Load));
				} else if ((b & FSEventStreamEventFlags.ItemModified) != 0) {
					callback (new FileChange (v.Path, FileChangeKind.Process));
				}
			}
		}
	}
}
