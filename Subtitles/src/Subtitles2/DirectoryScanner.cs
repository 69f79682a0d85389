/*
 * Scans a folder tree for video files that the manager accepts and that lack a subtitle beside
 * them, collecting their paths in a locked list. Each folder runs as its own task, and subfolder
 * tasks attach to their parent, so the root task finishes only after the whole tree does.
 * StartScan launches the root task once and hands the wait to the thread pool. The completed
 * callback runs when that wait ends, including after cancellation.
 */
using App.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Subtitles2 {
    internal class DirectoryScanner {
        private readonly object syncRoot = new object();
        private readonly string rootPath;

        public DirectoryScanner(string rootPath, SubtitleManager manager, HashSet<string> excludedPaths, Action<DirectoryScanner> completed) {
            this.rootPath = rootPath;
            this.manager = manager;
            this.excludedPaths = excludedPaths;
            this.completed = completed;
        }

        public string GetRootPath() {
            return rootPath;
        }

        /// <summary>
        /// Guarded by its own lock, and GetFoundVideos returns a copy so callers never see it
        /// change.
        /// </summary>
        private readonly List<string> foundPaths = new List<string>();

        public string[] GetFoundVideos() {
            lock (foundPaths) {
                return foundPaths.ToArray();
            }
        }

        private readonly SubtitleManager manager;
        private readonly HashSet<string> excludedPaths;
        private readonly Action<DirectoryScanner> completed;
        private System.Threading.Tasks.Task<DirectoryScanner> scanTask;
        private CancellationTokenSource cancelSource;

        /// <summary>
        /// Returns true only when the root task ended canceled, and false before any scan starts.
        /// </summary>
        public bool IsScanCanceled() {
            return scanTask != null && scanTask.IsCanceled;
        }

        /// <summary>
        /// Only the first call starts a scan, and the lock makes concurrent calls start just one.
        /// </summary>
        public void StartScan() {
            lock (syncRoot)
                if (scanTask == null) {
                    cancelSource = new CancellationTokenSource();
                    scanTask = ScanFolder(rootPath, cancelSource.Token);
                    System.Threading.Tasks.Task.Run(WaitForScan);
                }
        }

        /// <summary>
        /// Before StartScan there is no source, so the call does nothing and a scan started later
        /// is not canceled.
        /// </summary>
        public void CancelScan() {
            lock (syncRoot) {
                if (cancelSource != null) {
                    cancelSource.Cancel();
                }
            }
        }

        /// <summary>
        /// With startAsync false, AttachedToParent ties the new task to the folder task that
        /// creates it, so waiting on the root also waits for every subfolder.
        /// </summary>
        private System.Threading.Tasks.Task<DirectoryScanner> ScanFolder(string folderPath, CancellationToken cancel, bool startAsync = true) {
            TaskCreationOptions options = TaskCreationOptions.None;
            if (!startAsync) {
                options |= TaskCreationOptions.AttachedToParent;
            }

            return
                System.Threading.Tasks.Task.Factory.StartNew(
                () => {
                    // Each folder task checks the token before listing, and tasks still queued at
                    // cancel time never start.
                    cancel.ThrowIfCancellationRequested();
                    string[] localVideos = manager.ListFiles(folderPath);
                    var videos = new List<string>();
                    var subFolders = new List<string>();
                    foreach (string v in localVideos) {
                        string baseName = System.IO.Path.GetFileName(v);
                        // Names that are empty, whitespace or begin with a dot are skipped,
                        // whether they are files or folders.
                        if (string.IsNullOrWhiteSpace(baseName) || baseName[0] == '.') continue; // skip system dirs/files: .DS_Store etc.
                        if (manager.IsFolder(v)) {
                            subFolders.Add(v);

                        } else if (manager.IsVideoFile(v) && manager.IsCandidate(v, false) && !manager.HasSubtitleFor(v, localVideos)) {
                            // Get unique videos
                            videos.Add(v);
                        }
                    }

                    // Exclusions are exact matches under the set's comparer and are applied after
                    // the video checks.
                    foreach (string v in videos) {
						if (excludedPaths != null && excludedPaths.Contains(v)) {
							continue;
						}
						lock (foundPaths) {
							foundPaths.Add(v);
						}
					}

                    foreach (string sub in subFolders)
					{
						// A folder named "sample", in any case, is skipped only while fewer than 3
						// videos have been found across the whole scan so far. Because other
						// folder tasks run in parallel, that count depends on timing.
						if (foundPaths.Count < 3 && System.IO.Path.GetFileName(sub).ToLower() == "sample") {
							continue;
						}
						ScanFolder(sub, cancel, false);
                    }

                    return this;
                }, cancel, options, System.Threading.Tasks.TaskScheduler.Default);
        }

        /// <summary>
        /// Drops the extension and lower-cases the rest, so "/x/Movie.MKV" gives "/x/movie".
        /// </summary>
        private static string GetPathWithoutExtension(string p) {
			string extension = System.IO.Path.GetExtension(p);
			return p.Substring(0, p.Length - extension.Length).ToLower();
        }

		/// <summary>
		/// The callback sits in finally, so it fires however the wait ends.
		/// </summary>
		void WaitForScan() {
			try {
				scanTask.Wait();
			}
			catch (TaskCanceledException) {
			}
            finally {
                if (completed != null) { completed(this); }
			}
		}
}
}
