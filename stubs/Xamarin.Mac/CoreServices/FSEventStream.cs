// Stand-in for CoreServices.FSEventStream of Xamarin.Mac (headless): FileSystemWatchers over the
// paths and their subfolders; changes are coalesced per path over the latency and delivered on the
// run loop the stream is scheduled on (the main thread). FileSystemWatcher cannot tell which
// process made a change, so IgnoreSelf has no effect here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation;

namespace CoreServices
{
	/// <summary>
	/// Start watches each existing directory in the paths with one FileSystemWatcher, and only
	/// after ScheduleWithRunLoop; until then it returns false. Add folds changes into one pending
	/// entry per path, and Flush sends them as one batch after the latency.
	/// </summary>
	[Flags]
	public enum FSEventStreamCreateFlags : uint
	{
		None = 0,
		IgnoreSelf = 0x08,
		FileEvents = 0x10,
	}

	[Flags]
	public enum FSEventStreamEventFlags : uint
	{
		None = 0,
		ItemCreated = 0x100,
		ItemRemoved = 0x200,
		ItemRenamed = 0x800,
		ItemModified = 0x1000,
		ItemIsFile = 0x10000,
		ItemIsDir = 0x20000,
	}

	public struct FSEvent
	{
		public ulong Id { get; internal set; }
		public string Path { get; internal set; }
		public FSEventStreamEventFlags Flags { get; internal set; }
	}

	public sealed class FSEventStreamEventsArgs : EventArgs
	{
		internal FSEventStreamEventsArgs (FSEvent [] events)
		{
			Events = events;
		}

		public FSEvent [] Events { get; }
	}

	public delegate void FSEventStreamEventsHandler (object sender, FSEventStreamEventsArgs args);

	public class FSEventStream : IDisposable
	{
		static ulong lastId;
		readonly string [] paths;
		readonly TimeSpan latency;
		readonly FSEventStreamCreateFlags flags;
		readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher> ();
		// Pending changes in arrival order, one entry per path with its flags combined.
		readonly List<(string path, FSEventStreamEventFlags flags)> pending = new List<(string, FSEventStreamEventFlags)> ();
		NSRunLoop runLoop;
		bool flushScheduled;

		public FSEventStream (string [] pathsToWatch, TimeSpan latency, FSEventStreamCreateFlags flags)
		{
			paths = pathsToWatch ?? throw new ArgumentNullException (nameof (pathsToWatch));
			this.latency = latency;
			this.flags = flags;
		}

		public event FSEventStreamEventsHandler Events;

		public void ScheduleWithRunLoop (NSRunLoop runLoop)
		{
			this.runLoop = runLoop;
		}

		public bool Start ()
		{
			if (runLoop == null)
				return false;
			foreach (var p in paths.Where (Directory.Exists)) {
				var w = new FileSystemWatcher (p) {
					IncludeSubdirectories = true,
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size,
				};
				w.Created += (s, e) => Add (e.FullPath, FSEventStreamEventFlags.ItemCreated);
				w.Changed += (s, e) => Add (e.FullPath, FSEventStreamEventFlags.ItemModified);
				w.Deleted += (s, e) => Add (e.FullPath, FSEventStreamEventFlags.ItemRemoved);
				w.Renamed += (s, e) => {
					Add (e.OldFullPath, FSEventStreamEventFlags.ItemRenamed);
					Add (e.FullPath, FSEventStreamEventFlags.ItemRenamed);
				};
				w.EnableRaisingEvents = true;
				watchers.Add (w);
			}
			return true;
		}

		void Add (string path, FSEventStreamEventFlags change)
		{
			if ((flags & FSEventStreamCreateFlags.FileEvents) != 0) {
				change |= Directory.Exists (path) ? FSEventStreamEventFlags.ItemIsDir : FSEventStreamEventFlags.ItemIsFile;
			} else {
				// Without file events the stream reports only the folder that changed.
				path = System.IO.Path.GetDirectoryName (path);
				change = FSEventStreamEventFlags.None;
			}
			lock (pending) {
				int i = pending.FindIndex (x => x.path == path);
				if (i >= 0)
					pending [i] = (path, pending [i].flags | change);
				else
					pending.Add ((path, change));
				if (flushScheduled)
					return;
				flushScheduled = true;
			}
			runLoop.Schedule (latency, Flush);
		}

		void Flush ()
		{
			FSEvent [] events;
			lock (pending) {
				flushScheduled = false;
				// Ids here count up from 1 within each process, unlike macOS, whose event ids come
				// from a system-wide counter that persists across restarts.
				events = pending.Select (x => new FSEvent { Id = ++lastId, Path = x.path, Flags = x.flags }).ToArray ();
				pending.Clear ();
			}
			if (events.Length > 0 && watchers.Count > 0)
				Events?.Invoke (this, new FSEventStreamEventsArgs (events));
		}

		public void Stop ()
		{
			foreach (var w in watchers)
				w.Dispose ();
			watchers.Clear ();
		}

		public void Dispose ()
		{
			Stop ();
		}
	}
}
