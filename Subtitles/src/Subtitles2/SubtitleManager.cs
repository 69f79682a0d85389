/*
 * Finds video files, searches subtitle services for them and writes the chosen subtitle next to
 * each video. Videos join the shared item list through AddPaths/ScanPaths or through watched
 * folders. In a watched folder a DirectoryScanner does the first sweep, and later file-change
 * events wait on per-path timers before they take the same ScanPaths route, which hands each new
 * item to ProcessItem. ProcessItemAsync opens a video, SearchAsync asks the OpenSubtitles client
 * and then the second client while configured languages still lack candidates, and the outcome
 * becomes the item's state and error. DownloadSubtitleAsync fetches a gzip subtitle, blanks blocks
 * hit by the downloaded replacement rules, may re-encode it, writes it under a free name and tags
 * files with extended attributes. Callbacks that touch the list or listener go through
 * platform.Run, and SyncWithPlatform needs the OpenSubtitles client to exist first because it sets
 * that client's languages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Globalization;
using App.Embedding;
using App.Logging;

namespace Subtitles2
{
    public partial class SubtitleManager
    {
        /// <summary>
        /// Extended-attribute name set on the video file. It holds only the file name of the
        /// subtitle written for it, without the directory, and FindSubtitleFile joins it back with
        /// the video's directory.
        /// </summary>
        private const string SubtitlesFileKey = "com.subtitlesapp.SubtitlesFile";
        /// <summary>
        /// Attribute name for the subtitle's encoding string. It is written on the subtitle file
        /// and, when tagging, on the video, and a null encoding is stored as an empty string.
        /// </summary>
        private const string SubtitlesEncodingKey = "com.subtitlesapp.SubtitlesEncoding";
        /// <summary>
        /// Attribute name for the language code; GetLanguageFromName prefers this value over
        /// parsing the file name.
        /// </summary>
        private const string SubtitlesLangKey = "com.subtitlesapp.SubtitlesLang";
        /// <summary>
        /// Attribute name used by the embedded-flag methods: "1" marks a file as embedded and an
        /// empty value clears the mark.
        /// </summary>
        private const string SubtitlesEmbeddedKey = "com.subtitlesapp.SubtitlesEmbedded";
        /// <summary>
        /// Placed before the extension by BuildSubtitleName and recognised by HasEmbeddedFlag, so a
        /// name like Movie.en.subs.mkv counts as embedded.
        /// </summary>
        private const string EmbeddedSuffix = ".subs";

        private ILogWriter logWriter;
        private OpenSubtitlesClient openSubtitles;
        private SubtitlesClient subtitlesClient;
        /// <summary>
        /// Supplies settings, the file-access object returned by GetSettings(), folder watching and
        /// the Run dispatcher; it is assigned once in the constructor.
        /// </summary>
        private readonly IUpdateStore platform;
        /// <summary>
        /// Folder list from the last SyncWithPlatform call, including folders that did not exist at
        /// that time; the next call compares against it to decide what to watch or unwatch.
        /// </summary>
        private string[] watchedPaths;
        /// <summary>
        /// When true, BuildTargetPath takes the first candidate name even if a file is already
        /// there, so downloads overwrite it.
        /// </summary>
        private bool allowReplace;
        /// <summary>
        /// Rules fetched by LoadReplacements; while null, ApplyReplacements returns the data
        /// unchanged.
        /// </summary>
        private ReplacementRules replacements;
        /// <summary>
        /// One UTF-8 pattern per entry of replacements.Text at the same index, which
        /// ApplyReplacements relies on when it pairs rule r with pattern r.
        /// </summary>
        private byte[][] replacementPatterns;
        /// <summary>
        /// Read by CreateApiSession for the user agent and by IsOpenSubtitlesDisabled for the
        /// provider list; while null, neither check uses it.
        /// </summary>
        private AuthTokenResponse authToken;
        /// <summary>
        /// Cached by GetFfmpegDownloadAsync together with the hash below; a new fetch happens only
        /// while either one is empty.
        /// </summary>
        private string ffmpegUrl;
        private string ffmpegSha1;
        /// <summary>
        /// Shared list of added videos; several methods change it under lock(items), and GetItems
        /// hands out array snapshots.
        /// </summary>
        private List<SourceFile> items = new List<SourceFile>();
        /// <summary>
        /// Holds at most one running scanner per watched root; HandleScanResult removes the entry
        /// when the scan reports back, canceled or not.
        /// </summary>
        private Dictionary<string, DirectoryScanner> scanners = new Dictionary<string, DirectoryScanner>();
        /// <summary>
        /// Pending timers keyed by video path, so repeated change events for one file keep only the
        /// latest timer.
        /// </summary>
        private Dictionary<string, DelayedCancellation> pendingTimers = new Dictionary<string, DelayedCancellation>();
        /// <summary>
        /// SyncWithPlatform replaces this set as a whole, and each scanner keeps the set it was
        /// given when created.
        /// </summary>
        private HashSet<string> excludedPaths = new HashSet<string>();
        private readonly SemaphoreSlim downloadLimiter = new SemaphoreSlim(10);
        private readonly SemaphoreSlim searchLock = new SemaphoreSlim(1);

        /// <summary>
        /// Validates the platform, then creates the OpenSubtitles client before anything else
        /// because the Languages setter used by SyncWithPlatform writes to it. It then stores the
        /// platform, applies its settings and starts InitializeAsync without awaiting it. authToken
        /// is still null when CreateApiSession runs here, so this first client is passed a null
        /// token.
        /// </summary>
        public SubtitleManager(IUpdateStore platform, IListSink listener)
        {
            if (platform == null)
            {
                throw new ArgumentNullException("platform");
            }

            if (platform.GetSettings() == null)
            {
                throw new ArgumentException("platform.FileSystem is null");
            }

            if (platform.GetTransform() == null)
            {
                throw new ArgumentException("platform.Signer is null");
            }

            this.openSubtitles = this.CreateApiSession(false);

            this.Listener = listener;

            this.platform = platform;
            this.SyncWithPlatform();
            this.InitializeAsync();
        }

        /// <summary>
        /// Overload with no listener; Listener can still be assigned later.
        /// </summary>
        public SubtitleManager(IUpdateStore platform) : this(platform, null) { }

        public IListSink Listener { get; set; }

        public FilenameStyle LanguageNameMode { get; set; }

        public bool DownloadAllLanguages { get; set; }

        public ITextEncodingConverter EncodingConverter { get; set; }

        public SubtitleEncoding TextEncoding { get; set; }

        public HearingImpairedPreference HearingImpairedPreference { get; set; }

        public OpenSubtitlesClient Api
        {
            get
            {
                return this.openSubtitles;
            }
        }

        /// <summary>
        /// Reads the languages from the OpenSubtitles client. Setting null or an empty array stores
        /// { "en" } instead, and the same array also goes to the second client when one exists.
        /// </summary>
        public string[] Languages
        {
            get
            {
                return this.openSubtitles.Languages;
            }

            set
            {
                if (value == null || value.Length == 0)
                {
                    value = new string[] { "en" };
                }

                this.openSubtitles.Languages = value;

                if (this.subtitlesClient != null)
                {
                    this.subtitlesClient.Languages = value;
                }
            }
        }

        /// <summary>
        /// Returns a copy, so callers can iterate it while the live list changes.
        /// </summary>
        public SourceFile[] GetItems()
        {
            return this.items.ToArray();
        }

        /// <summary>
        /// Setting a writer wraps it in one LoggerAdapter shared by both clients; setting null
        /// clears the logger on both.
        /// </summary>
        public ILogWriter Logger
        {
            get
            {
                return this.logWriter;
            }

            set
            {
                this.logWriter = value;

                LoggerAdapter adapter = value == null ? null : new LoggerAdapter(value);
                this.openSubtitles.Logger = adapter;

                if (this.subtitlesClient != null)
                {
                    this.subtitlesClient.Logger = adapter;
                }
            }
        }

        /// <summary>
        /// Requests coupon.json with the lowercased platform version as the platform query value.
        /// Network errors and non-success responses are swallowed and give null, as does an empty
        /// body; otherwise the body is read as JSON into ProgressInfo.
        /// </summary>
        public async Task<ProgressInfo> GetCouponAsync()
        {
            using (HttpClient client = new HttpClient())
            {
                byte[] data = null;

                try
                {
                    string url = string.Format(SubtitleApi.BaseUrl + "coupon.json?platform={0}", this.platform.GetVersion().ToLower());
                    HttpResponseMessage response = await client.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        data = await response.Content.ReadAsByteArrayAsync();
                    }
                }
                catch (Exception) { }

                if (data != null && data.Length > 0)
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ProgressInfo));
                    return serializer.ReadObject(new MemoryStream(data)) as ProgressInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Applies the platform's languages, overwrite setting, ignored paths and watched folders.
        /// Ignored paths are handled first so that scanners started further down receive the new
        /// exclusion set.
        /// </summary>
        public void SyncWithPlatform()
        {
            this.Languages = this.platform.GetLanguages();
            this.allowReplace = this.platform.GetOverwriteExisting();

            HashSet<string> excluded = new HashSet<string>();
            string[] ignoredPaths = this.platform.GetIgnoredPaths();

            // An item matching an ignored path is dropped unless its state is On, with its own
            // ItemsRemoved call; every ignored path joins the new exclusion set either way.
            if (ignoredPaths != null)
            {
                // The index is keyed by source path, so when two items share a path only the last
                // one indexed can be removed here.
                Dictionary<string, SourceFile> index = new Dictionary<string, SourceFile>();
                foreach (SourceFile item in this.items)
                {
                    index[item.SourcePath()] = item;
                }

                foreach (string ignoredPath in ignoredPaths)
                {
                    SourceFile existing;

                    if (index.TryGetValue(ignoredPath, out existing) && existing.State() != RequestState.On)
                    {
                        this.items.Remove(existing);

                        if (this.Listener != null)
                        {
                            this.Listener.ItemsRemoved(new List<SourceFile> { existing });
                        }
                    }

                    excluded.Add(ignoredPath);
                }
            }

            // Replacing the whole set means paths no longer on the ignored list stop being
            // excluded.
            this.excludedPaths = excluded;

            string[] watchedFolders = this.platform.GetWatchedFolders();

            // Folders missing from the new platform list are unwatched, and a null new list
            // unwatches every old folder.
            if (this.watchedPaths != null)
            {
                foreach (string oldPath in this.watchedPaths)
                {
                    if (watchedFolders == null || Array.IndexOf(watchedFolders, oldPath) < 0)
                    {
                        this.UnwatchPath(oldPath);
                    }
                }
            }

            // A new folder is watched only if it exists now. watchedPaths still takes the full
            // list below, so a folder missing now is not tried again on later calls while it stays
            // on the list.
            if (watchedFolders != null)
            {
                foreach (string newPath in watchedFolders)
                {
                    if (this.watchedPaths == null || Array.IndexOf(this.watchedPaths, newPath) < 0)
                    {
                        if (this.platform.GetSettings().Exists(newPath))
                        {
                            this.WatchPath(newPath);
                        }
                    }
                }
            }

            this.watchedPaths = watchedFolders;
        }

        /// <summary>
        /// Only finished items are removed; the listener is told while the lock is still held.
        /// </summary>
        public void RemoveItem(SourceFile item)
        {
            if (item.IsFinished())
            {
                lock (this.items)
                {
                    this.items.Remove(item);
                    if (this.Listener != null)
                    {
                        this.Listener.ItemsRemoved(new List<SourceFile> { item });
                    }
                }
            }
        }

        /// <summary>
        /// Iterates a copy so items can be removed inside the loop. A single ItemsRemoved call with
        /// all removed items follows outside the lock, and no call at all when nothing was
        /// finished.
        /// </summary>
        public void RemoveCompleted()
        {
            List<SourceFile> removed = new List<SourceFile>();

            lock (this.items)
            {
                foreach (SourceFile item in this.items.ToArray())
                {
                    if (item.IsFinished())
                    {
                        removed.Add(item);
                        this.items.Remove(item);
                    }
                }
            }

            if (removed.Count > 0 && this.Listener != null)
            {
                this.Listener.ItemsRemoved(removed);
            }
        }

        /// <summary>
        /// Manual adds go through ScanPaths marked as not coming from a watched folder.
        /// </summary>
        public void AddPaths(string[] paths)
        {
            this.ScanPaths(paths, false);
        }

        /// <summary>
        /// Expands the paths to video files, creates one SourceFile per file, adds them all under
        /// the lock, raises one ItemsAdded and then processes each. Paths already in the list are
        /// not skipped here; the watched-folder callers filter those out before calling.
        /// </summary>
        public void ScanPaths(string[] paths, bool fromWatchedFolder)
        {
            List<string> files = this.CollectFiles(paths);
            List<SourceFile> added = new List<SourceFile>();

            foreach (string file in files)
            {
                SourceFile item = new SourceFile(file);
                item.SetFromWatchedFolder(fromWatchedFolder);

                added.Add(item);
            }

            lock (this.items)
            {
                this.items.AddRange(added);
            }

            if (this.Listener != null)
            {
                this.Listener.ItemsAdded(added);
            }

            foreach (SourceFile item in added)
            {
                this.ProcessItem(item);
            }
        }

        /// <summary>
        /// Reprocesses the item unless it is On. By default it then reprocesses every item in
        /// Forced state whose error is not Level4, which ProcessItemAsync sets when no results at
        /// all were found.
        /// </summary>
        public void UpdateItem(SourceFile item, bool retryOthers = true)
        {
            if (item.State() != RequestState.On)
            {
                this.ProcessItem(item);
            }

            if (retryOthers)
            {
                foreach (SourceFile other in this.items)
                {
                    if (other.State() == RequestState.Forced && other.Error() != RequestError.Level4)
                    {
                        this.ProcessItem(other);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the first sweep and registers a change callback that passes the watched root as
        /// the folder of every event.
        /// </summary>
        private void WatchPath(string path)
        {
            this.StartScanner(path);
            this.platform.WatchFolder(path, change => this.OnPathChanged(path, change));
        }

        /// <summary>
        /// Cancels a running scanner but leaves its entry; HandleScanResult removes it when the
        /// scanner reports back and then drops its results because the scan was canceled.
        /// </summary>
        private void UnwatchPath(string path)
        {
            DirectoryScanner scanner;

            lock (this.scanners)
            {
                if (this.scanners.TryGetValue(path, out scanner))
                {
                    scanner.CancelScan();
                }
            }

            this.platform.UnwatchFolder(path);
        }

        /// <summary>
        /// Ignores excluded paths, files that are not existing videos and sample-like names. It
        /// then delays the check by 3 seconds for Load and Save and 5 seconds for Process, and
        /// ignores any other kind.
        /// </summary>
        private void OnPathChanged(string folder, FileChange change)
        {
            if (this.excludedPaths.Contains(change.GetPath()) || !this.IsVideoFile(change.GetPath()) || !this.IsCandidate(change.GetPath(), false))
            {
                return;
            }

            switch (change.GetKind())
            {
                case FileChangeKind.Load:
                    this.ScheduleCheck(folder, change.GetPath(), 3f, false);
                    break;

                case FileChangeKind.Process:
                    this.ScheduleCheck(folder, change.GetPath(), 5f, false);
                    break;

                case FileChangeKind.Save:
                    this.ScheduleCheck(folder, change.GetPath(), 3f, false);
                    break;
            }
        }

        /// <summary>
        /// A pending timer for the path is disposed and replaced, so a burst of events leads to one
        /// check after the last delay. With onlyIfPending set, a new timer is created only when one
        /// was already pending; the calls shown all pass false.
        /// </summary>
        private void ScheduleCheck(string folder, string path, float delaySeconds, bool onlyIfPending)
        {
            lock (this.pendingTimers)
            {
                DelayedCancellation timer;
                bool wasPending = false;

                if (this.pendingTimers.TryGetValue(path, out timer))
                {
                    this.pendingTimers.Remove(path);

                    timer.Dispose();
                    wasPending = true;
                }

                if (!onlyIfPending || wasPending)
                {
                    timer = new DelayedCancellation(this.OnTimerElapsed, Tuple.Create(folder, path), TimeSpan.FromSeconds(delaySeconds));
                    this.pendingTimers[path] = timer;
                }
            }
        }

        /// <summary>
        /// Runs when a timer fires. It removes its entry and skips paths that are no longer videos
        /// or that already have a sibling .srt. A file that cannot be opened yet is checked again
        /// every 5 seconds until it can; an openable one is added on the platform dispatcher.
        /// </summary>
        private void OnTimerElapsed(object state)
        {
            Tuple<string, string> entry = (Tuple<string, string>)state;
            string folder = entry.Item1;
            string path = entry.Item2;

            lock (this.pendingTimers)
            {
                if (this.pendingTimers.ContainsKey(path))
                {
                    this.pendingTimers.Remove(path);
                }
            }

            if (this.IsVideoFile(path) && !this.HasSubtitleFor(path))
            {
                if (this.CanOpen(path))
                {
                    // The duplicate check runs inside the dispatched delegate, the same context in
                    // which ScanPaths then adds the item, so a path reported by both a scan and a
                    // timer is added once.
                    this.platform.Run(delegate
                    {
                        foreach (SourceFile item in this.GetItems())
                        {
                            if (item.SourcePath() == path)
                            {
                                this.Log("ignoring watched path {0}, already added", path);
                                return;
                            }
                        }

                        if (this.Listener != null)
                        {
                            this.Listener.VideoFound(folder, path);
                        }

                        this.ScanPaths(new string[] { path }, true);
                    });
                }
                else
                {
                    this.ScheduleCheck(folder, path, 5f, false);
                }
            }
        }

        /// <summary>
        /// A second call for a root whose scan is still running returns without starting another.
        /// The scanner receives the exclusion set current at this moment and reports to
        /// OnScanFinished.
        /// </summary>
        private void StartScanner(string path)
        {
            lock (this.scanners)
            {
                if (this.scanners.ContainsKey(path))
                {
                    return;
                }

                DirectoryScanner scanner = new DirectoryScanner(path, this, this.excludedPaths, this.OnScanFinished);

                this.scanners[path] = scanner;
                scanner.StartScan();
            }
        }

        /// <summary>
        /// Moves result handling onto the platform dispatcher, where the item list and listener are
        /// used.
        /// </summary>
        private void OnScanFinished(DirectoryScanner scanner)
        {
            this.platform.Run(delegate
            {
                this.HandleScanResult(scanner);
            });
        }

        /// <summary>
        /// Removes the scanner entry first so the root can be scanned again, then drops canceled
        /// scans without notifying the listener.
        /// </summary>
        private void HandleScanResult(DirectoryScanner scanner)
        {
            lock (this.scanners)
            {
                if (this.scanners.ContainsKey(scanner.GetRootPath()))
                {
                    this.scanners.Remove(scanner.GetRootPath());
                }
            }

            if (scanner.IsScanCanceled())
            {
                return;
            }

            List<string> found = new List<string>();

            if (scanner.GetFoundVideos() != null)
            {
                Dictionary<string, SourceFile> index = new Dictionary<string, SourceFile>();
                foreach (SourceFile item in this.GetItems())
                {
                    index[item.SourcePath()] = item;
                }

                // Videos already listed are skipped. Ones that cannot be opened yet get a 5-second
                // recheck keyed to their own directory rather than the root, and the rest are
                // collected and added together.
                foreach (string path in scanner.GetFoundVideos())
                {
                    if (index.ContainsKey(path))
                    {
                        this.Log("ignoring scan result {0}, already added", path);
                    }
                    else if (!this.CanOpen(path))
                    {
                        this.ScheduleCheck(Path.GetDirectoryName(path), path, 5f, false);
                    }
                    else
                    {
                        found.Add(path);
                    }
                }
            }

            // FolderScanned is raised even when nothing new was found, with an empty array.
            if (this.Listener != null)
            {
                this.Listener.FolderScanned(scanner.GetRootPath(), found.ToArray());
            }

            if (found != null && found.Count > 0)
            {
                this.ScanPaths(found.ToArray(), true);
            }
        }

        /// <summary>
        /// Opens the file and closes it at once; any exception means it counts as not openable.
        /// </summary>
        private bool CanOpen(string path)
        {
            try
            {
                using (Stream stream = this.platform.GetSettings().OpenRead(path))
                {
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Keeps video files as given and searches folders recursively, depth-first in ListFiles
        /// order; anything else is dropped. Null input gives an empty list, and no exclusion or
        /// sample filtering happens here.
        /// </summary>
        private List<string> CollectFiles(string[] paths)
        {
            List<string> files = new List<string>();

            if (paths != null)
            {
                foreach (string path in paths)
                {
                    // IsVideoFile is tested first, so an existing file with a video extension is
                    // never walked as a folder.
                    if (this.IsVideoFile(path))
                    {
                        files.Add(path);
                    }
                    else if (this.IsFolder(path))
                    {
                        this.CollectFiles(path, files);
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Recursive helper that appends matches to the caller's list instead of building its own.
        /// </summary>
        private void CollectFiles(string folder, List<string> files)
        {
            string[] entries = this.ListFiles(folder);

            foreach (string entry in entries)
            {
                if (this.IsVideoFile(entry))
                {
                    files.Add(entry);
                }
                else if (this.IsFolder(entry))
                {
                    this.CollectFiles(entry, files);
                }
            }
        }

        /// <summary>
        /// Opens the video, runs SearchAsync and sets the final state and error. A failed open sets
        /// Forced with Level2 and stops after the change notification, and any other error already
        /// on the item stops processing the same way.
        /// </summary>
        private async Task ProcessItemAsync(SourceFile item)
        {
            Stream stream = null;

            try
            {
                stream = this.platform.GetSettings().OpenRead(item.SourcePath());
            }
            catch (Exception ex)
            {
                this.LogWarning("opening file {0}: {1}", item.SourcePath(), ex);

                item.SetState(RequestState.Forced);
                item.SetError(RequestError.Level2);
            }

            this.NotifyChanged(item);

            if (item.Error() != RequestError.Level0)
            {
                stream?.Dispose();
                return;
            }

            // If the normal search applies nothing and the only result provider is Output, the
            // results are cleared and a forced search runs. That search skips OpenSubtitles and
            // uses only the second client's file search.
            if (!await this.SearchAsync(item, stream, false))
            {
                SubtitleProvider[] directions = item.GetResultProviders();

                if (directions != null && directions.Length == 1 && directions[0] == SubtitleProvider.Output)
                {
                    item.SetResults(null);

                    await this.SearchAsync(item, stream, true);
                }
            }

            if (stream != null)
            {
                stream.Dispose();
            }

            // HasEntry(null) decides the outcome. Without an entry the item becomes Forced; if no
            // other error or load error was recorded, Level4 marks no results at all and Level5
            // marks results that were not applied. With an entry the state is Auto.
            if (!item.HasEntry(null))
            {
                item.SetState(RequestState.Forced);

                if (item.Error() == RequestError.Level0 && item.LoadError() == null)
                {
                    if (item.Results() == null || item.Results().Count == 0)
                    {
                        item.SetError(RequestError.Level4);
                    }
                    else
                    {
                        item.SetError(RequestError.Level5);
                    }
                }
            }
            else
            {
                item.SetState(RequestState.Auto);
            }

            this.NotifyChanged(item);
        }

        /// <summary>
        /// Fills the item's results in up to three stages; each later stage runs only while
        /// IsMissingLanguages still reports a gap. It then sorts the candidates and returns what
        /// ApplyMatchesAsync reports.
        /// </summary>
        private async Task<bool> SearchAsync(SourceFile item, Stream stream, bool force)
        {
            SubtitleKinds flags = SubtitleKinds.None;

            // Automatic adds Verbose and Scheduled adds Debug; any other preference searches with
            // None.
            switch (this.HearingImpairedPreference)
            {
                case HearingImpairedPreference.Automatic:
                    flags = flags | SubtitleKinds.Verbose;
                    break;

                case HearingImpairedPreference.Scheduled:
                    flags = flags | SubtitleKinds.Debug;
                    break;
            }

            // Stage one: the stream search replaces the item's results outright. A failure is
            // stored as the load error and does not stop the later stages.
            if (!force && !this.IsOpenSubtitlesDisabled())
            {
                try
                {
                    Dictionary<string, List<SubtitleInfo>> results = await this.openSubtitles.SearchByStreamAsync(stream, item.SourcePath(), flags);
                    Dictionary<string, List<SubtitleModel>> candidates = SubtitleModel.ToViewModelMap(results);
                    item.SetResults(candidates);
                }
                catch (Exception ex)
                {
                    this.LogError("exception searching on OpenSubtitles: {0}", ex);
                    item.SetLoadError(ex);
                }

                // Stage two: the second client identifies the title from the file name alone. With
                // an IMDb id, a result of kind Final searches by its season and first episode and
                // anything else passes -1 for both; the hits are merged in.
                if (this.IsMissingLanguages(item) && this.subtitlesClient != null)
                {
                    try
                    {
                        MediaInfo info = await this.subtitlesClient.IdentifyAsync(Path.GetFileName(item.SourcePath()));
                        if (info != null && !string.IsNullOrEmpty(info.ImdbId))
                        {
                            int season = -1;
                            int episode = -1;

                            if (info.GetKind() == MediaKind.Final)
                            {
                                season = info.Season;
                                if (info.Episodes != null && info.Episodes.Length > 0)
                                {
                                    episode = info.Episodes[0];
                                }
                            }

                            Dictionary<string, List<SubtitleInfo>> results = await this.openSubtitles.SearchByImdbIdAsync(item.SourcePath(), info.ImdbId, season, episode, flags);
                            Dictionary<string, List<SubtitleModel>> candidates = SubtitleModel.ToViewModelMap(results);
                            this.MergeResults(item, candidates);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.LogError("exception searching on OpenSubtitles: {0}", ex);
                        item.SetLoadError(ex);
                    }
                }
            }

            // Stage three, and the only stage when force is set: a search of the second client by
            // file stream, merged into whatever results are already there.
            if (this.IsMissingLanguages(item) && this.subtitlesClient != null)
            {
                Dictionary<string, List<SubtitleModel>> found = null;
                try
                {
                    Dictionary<string, List<SubtitleModel>> candidates = SubtitleModel.ToViewModelMap(await this.subtitlesClient.SearchByFileAsync(stream, item.SourcePath()));
                    found = candidates;
                }
                catch (Exception ex)
                {
                    this.LogError("exception searching on subtitles.io: {0}", ex);
                    item.SetLoadError(ex);
                }

                if (found != null)
                {
                    this.MergeResults(item, found);
                }
            }

            this.SortCandidates(item);
            return await this.ApplyMatchesAsync(item);
        }

        /// <summary>
        /// True when there are no results or any configured language lacks a non-empty list; with
        /// languages en and fr and results only for en, it returns true.
        /// </summary>
        private bool IsMissingLanguages(SourceFile item)
        {
            if (item.Results() == null)
            {
                return true;
            }

            foreach (string language in this.Languages)
            {
                List<SubtitleModel> candidates;

                if (!item.Results().TryGetValue(language, out candidates) || candidates == null || candidates.Count == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null input changes nothing, and an item without results takes the input dictionary as
        /// its results. Otherwise each language list gains the candidates whose URL it does not yet
        /// hold. New entries join the list being checked, so duplicates within the input are
        /// dropped too.
        /// </summary>
        private void MergeResults(SourceFile item, Dictionary<string, List<SubtitleModel>> results)
        {
            if (results != null)
            {
                if (item.Results() == null)
                {
                    item.SetResults(results);
                }
                else
                {
                    foreach (KeyValuePair<string, List<SubtitleModel>> pair in results)
                    {
                        List<SubtitleModel> existing;

                        if (!item.Results().TryGetValue(pair.Key, out existing))
                        {
                            existing = new List<SubtitleModel>();
                            item.Results()[pair.Key] = existing;
                        }

                        foreach (SubtitleModel candidate in pair.Value)
                        {
                            bool duplicate = false;

                            foreach (SubtitleModel known in existing)
                            {
                                if (known.GetUrl() == candidate.GetUrl())
                                {
                                    duplicate = true;
                                    break;
                                }
                            }

                            if (!duplicate)
                            {
                                existing.Add(candidate);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Manual leaves the order alone. Automatic uses direction -1 so hearing-impaired entries
        /// come first, Scheduled uses 1 so they come last, and any other value sorts with a
        /// comparer that treats all entries as equal. List.Sort is not stable, so equal entries may
        /// change their relative order.
        /// </summary>
        private void SortCandidates(SourceFile item)
        {
            if (item.Results() == null)
            {
                return;
            }

            if (this.HearingImpairedPreference != HearingImpairedPreference.Manual)
            {
                int direction = 0;

                if (this.HearingImpairedPreference == HearingImpairedPreference.Automatic)
                {
                    direction = -1;
                }
                else if (this.HearingImpairedPreference == HearingImpairedPreference.Scheduled)
                {
                    direction = 1;
                }

                // Returns direction when only the first entry is hearing-impaired, its negation
                // when only the second is, and 0 when both match.
                Comparison<SubtitleModel> compare = delegate (SubtitleModel first, SubtitleModel second)
                {
                    if (first.IsHearingImpaired() != second.IsHearingImpaired())
                    {
                        if (first.IsHearingImpaired())
                        {
                            return direction;
                        }
                        else if (second.IsHearingImpaired())
                        {
                            return -direction;
                        }
                    }
                    return 0;
                };

                foreach (KeyValuePair<string, List<SubtitleModel>> pair in item.Results())
                {
                    pair.Value.Sort(compare);
                }
            }
        }

        /// <summary>
        /// Raises Changed through the platform dispatcher, reading the handler when the delegate
        /// runs.
        /// </summary>
        private void NotifyChanged(SourceFile item)
        {
            this.platform.Run(delegate
            {
                if (item.Changed != null)
                {
                    item.Changed(item, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Builds directory/name[.language].srt. Unless replacing is allowed, it appends -1, -2 and
        /// so on until the path is neither a file nor a folder. For /v/Movie.mkv with language en
        /// while Movie.en.srt exists, the result is /v/Movie.en-1.srt; with allowReplace the loop
        /// runs once.
        /// </summary>
        private string BuildTargetPath(SourceFile item, SubtitleModel subtitle)
        {
            string basePath = Path.Combine(Path.GetDirectoryName(item.SourcePath()), Path.GetFileNameWithoutExtension(item.SourcePath()));
            string language = FormatLanguage(subtitle.GetLanguage(), this.LanguageNameMode);

            if (!string.IsNullOrEmpty(language))
            {
                basePath = basePath + "." + language;
            }

            string path;
            int counter = 0;

            do
            {
                if (counter == 0)
                {
                    path = basePath + ".srt";
                }
                else
                {
                    path = basePath + "-" + Convert.ToString(counter) + ".srt";
                }

                counter++;
            } while (!this.allowReplace && (this.FileExists(path) || this.IsFolder(path)));

            return path;
        }

        /// <summary>
        /// Inflates the whole gzip payload into memory in 4096-byte chunks; input that is not gzip
        /// throws, and the caller treats that as a failed download.
        /// </summary>
        private static byte[] Decompress(byte[] data, HttpResponseMessage response)
        {
            using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                byte[] buffer = new byte[4096];

                using (MemoryStream output = new MemoryStream())
                {
                    int read;

                    do
                    {
                        read = gzip.Read(buffer, 0, 4096);

                        if (read > 0)
                        {
                            output.Write(buffer, 0, read);
                        }
                    } while (read > 0);

                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// Splits the buffer into lines at LF and finds SRT timing lines. It blanks the text block
        /// after a timing line when the times match a timing rule, or else when the block contains
        /// the pattern of a plain-text delete-block rule. Blanking overwrites bytes in place, so
        /// the returned array is the one passed in and its length never changes.
        /// </summary>
        private byte[] ApplyReplacements(byte[] data)
        {
            if (this.replacements == null)
            {
                return data;
            }

            List<ArraySegment<byte>> lines = new List<ArraySegment<byte>>();

            int start = 0;

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == '\n')
                {
                    ArraySegment<byte> line = new ArraySegment<byte>(data, start, i - start);
                    lines.Add(line);

                    start = i + 1;
                }
            }

            // A last line without a trailing LF is still included.
            if (start < data.Length)
            {
                ArraySegment<byte> line = new ArraySegment<byte>(data, start, data.Length - start);
                lines.Add(line);
            }

            for (int i = 0; i < lines.Count; i++)
            {
                ArraySegment<byte> line = lines[i];

                // A timing line is recognised by a colon as its third byte, as in 00:01:02,500 -->
                // 00:01:04,000. It must then split at --> into exactly two parts, and both must
                // parse.
                if (line.Count >= 3 && line.Array[line.Offset + 2] == ':')
                {
                    string text = Encoding.UTF8.GetString(data, line.Offset, line.Count);
                    // Only CR characters are trimmed before the split; ParseTime trims the spaces
                    // around each part.
                    string[] parts = text.Trim(new[] { '\r' }).Split(new[] { "-->" }, StringSplitOptions.None);

                    TimeSpan from;
                    TimeSpan to;

                    if (parts != null && parts.Length == 2 && ParseTime(parts[0], out from) && ParseTime(parts[1], out to))
                    {
                        // Timing rules take precedence; text rules are checked only when the
                        // timing does not match.
                        if (this.IsTimingMatch(from, to))
                        {
                            this.BlankBlock(lines, i + 1);
                        }
                        else if (this.replacements.Text != null)
                        {
                            // The block runs from the line after the timing line up to the next
                            // blank line, and rules flagged UseRegex are skipped in this loop.
                            ArraySegment<byte> block = GetBlock(lines, i + 1);

                            if (block.Count > 0)
                            {
                                for (int r = 0; r < this.replacements.Text.Length; r++)
                                {
                                    ReplaceRule rule = this.replacements.Text[r];

                                    if (rule.DeleteBlock && !rule.UseRegex && ByteSegmentExtensions.ContainsBytes(block, this.replacementPatterns[r]))
                                    {
                                        this.BlankBlock(lines, i + 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Overwrites every byte except CR and LF with a space, starting at firstLine and stopping
        /// at an empty line or one holding only CR, so the file keeps its length and line breaks.
        /// </summary>
        private void BlankBlock(List<ArraySegment<byte>> lines, int firstLine)
        {
            for (int i = firstLine; i < lines.Count; i++)
            {
                ArraySegment<byte> line = lines[i];

                if (line.Count == 0 || line.Count == 1 && line.Array[line.Offset] == '\r')
                {
                    break;
                }

                for (int p = line.Offset; p < line.Offset + line.Count; p++)
                {
                    if (line.Array[p] != '\r' && line.Array[p] != '\n')
                    {
                        line.Array[p] = (byte)' ';
                    }
                }
            }
        }

        /// <summary>
        /// Returns one segment from firstLine through the first blank line (empty or CR only), or
        /// to the end of the buffer when none follows; an index out of range gives an empty
        /// segment.
        /// </summary>
        private static ArraySegment<byte> GetBlock(IList<ArraySegment<byte>> lines, int firstLine)
        {
            if (firstLine >= 0 && firstLine < lines.Count)
            {
                ArraySegment<byte> first = lines[firstLine];

                for (int i = firstLine; i < lines.Count; i++)
                {
                    ArraySegment<byte> line = lines[i];

                    if (line.Count == 0 || line.Count == 1 && (line.Offset >= line.Array.Length || line.Array[line.Offset] == '\r'))
                    {
                        return new ArraySegment<byte>(first.Array, first.Offset, (line.Offset + line.Count) - first.Offset);
                    }
                }

                return new ArraySegment<byte>(first.Array, first.Offset, first.Array.Length - first.Offset);
            }

            return new ArraySegment<byte>(new byte[] { }, 0, 0);
        }

        /// <summary>
        /// Accepts hh:mm:ss with a comma or a dot before three fraction digits, in the invariant
        /// culture; 00:01:02,500 becomes 00:01:02.500 and parses to 62.5 seconds.
        /// </summary>
        private static bool ParseTime(string text, out TimeSpan time)
        {
            text = text.Trim().Replace(",", ".");

            return TimeSpan.TryParseExact(text, @"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture, out time);
        }

        /// <summary>
        /// Matches when the start time's millisecond component equals a rule's StartMillis and the
        /// duration lies within a millisecond of its Seconds; for 00:01:02,500 --&gt; 00:01:04,000
        /// the compared values are 500 and 1.5.
        /// </summary>
        private bool IsTimingMatch(TimeSpan from, TimeSpan to)
        {
            if (this.replacements == null || this.replacements.Timing == null)
            {
                return false;
            }

            TimeSpan duration = to.Subtract(from);

            int milliseconds = from.Milliseconds;
            double seconds = duration.TotalSeconds;

            foreach (TimingEntry entry in this.replacements.Timing)
            {
                if (entry.StartMillis == milliseconds && Math.Abs(seconds - entry.Seconds) <= 0.001)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Downloads, cleans, converts and writes one subtitle. It returns Level0 on success,
        /// Level5 when nothing usable was downloaded and Level6 when writing failed. With markBusy
        /// the item shows On during the work, and its state is then set to match the outcome.
        /// </summary>
        public async Task<RequestError> DownloadSubtitleAsync(SourceFile item, SubtitleModel subtitle, bool markBusy = false, bool tagVideo = true)
        {
            this.Log("downloading subtitle {0}", subtitle.GetUrl());

            if (markBusy)
            {
                item.SetState(RequestState.On);
                this.NotifyChanged(item);
            }

            HttpClient client = new HttpClient();

            HttpResponseMessage response;

            // A network exception is treated the same as a failed response.
            try
            {
                response = await client.GetAsync(subtitle.GetUrl());
            }
            catch (Exception)
            {
                response = null;
            }

            byte[] data = null;

            if (response != null && response.IsSuccessStatusCode)
            {
                try
                {
                    byte[] raw = await response.Content.ReadAsByteArrayAsync();

                    data = Decompress(raw, response);
                }
                catch (Exception) { }
            }

            // On failure the busy state is undone, to Forced if the item still has no entry and
            // otherwise to Auto; the error field is left as it was.
            if (data == null || data.Length == 0)
            {
                if (markBusy)
                {
                    item.SetState(!item.HasEntry(null) ? RequestState.Forced : RequestState.Auto);
                    this.NotifyChanged(item);
                }

                this.Log("downloading failed for {0}", subtitle.GetUrl());

                return RequestError.Level5;
            }

            // ApplyReplacements edits data in place and returns it, so the buffer later handed to
            // StartSync carries the same blanking but not the encoding conversion.
            byte[] content = this.ApplyReplacements(data);

            // Conversion needs a converter and a known target encoding, and runs only when the
            // subtitle's parsed encoding differs. An empty or null result keeps the original bytes
            // and encoding label.
            if (this.EncodingConverter != null && EncodingNames.IsKnown(this.TextEncoding))
            {
                SubtitleEncoding sourceEncoding = SubtitleEncoding.Valid;
                EncodingLookup.TryParseEncoding(subtitle.GetEncoding(), out sourceEncoding);

                if (sourceEncoding != this.TextEncoding)
                {
                    byte[] converted = this.EncodingConverter.Convert(content, sourceEncoding, this.TextEncoding);

                    if (converted != null && converted.Length > 0)
                    {
                        content = converted;
                        subtitle.SetEncoding(this.TextEncoding.ToString());
                    }
                }
            }

            string path = this.BuildTargetPath(item, subtitle);

            bool written;

            // A thrown write error is logged and handled the same as WriteBytes returning false.
            try
            {
                written = this.platform.GetSettings().WriteBytes(path, content);
            }
            catch (Exception ex)
            {
                this.LogError("writing file {0}: {1}", path, ex);

                written = false;
            }

            RequestError result = RequestError.Level0;

            if (written)
            {
                // The subtitle file gets language and encoding attributes. With tagVideo the video
                // gets them too, along with the subtitle's bare file name for FindSubtitleFile.
                item.Register(subtitle, path);

                this.platform.GetSettings().SetExtendedAttribute(path, SubtitlesLangKey, subtitle.GetLanguage());
                this.platform.GetSettings().SetExtendedAttribute(path, SubtitlesEncodingKey, subtitle.GetEncoding() ?? string.Empty);

                if (markBusy)
                {
                    item.SetState(RequestState.Auto);
                    item.SetError(RequestError.Level0);

                    this.NotifyChanged(item);
                }

                if (tagVideo)
                {
                    this.platform.GetSettings().SetExtendedAttribute(item.SourcePath(), SubtitlesFileKey, Path.GetFileName(path));
                    this.platform.GetSettings().SetExtendedAttribute(item.SourcePath(), SubtitlesLangKey, subtitle.GetLanguage());
                    this.platform.GetSettings().SetExtendedAttribute(item.SourcePath(), SubtitlesEncodingKey, subtitle.GetEncoding() ?? string.Empty);
                }
            }
            else
            {
                result = RequestError.Level6;

                if (markBusy)
                {
                    item.SetState(RequestState.Forced);
                    item.SetError(RequestError.Level6);

                    this.NotifyChanged(item);
                }
            }

            // Sync starts whether or not the write succeeded, unless the subtitle came from Output
            // or the video is flagged as embedded; the data check always holds here because empty
            // downloads returned earlier.
            if (data != null && data.Length > 0 && subtitle.GetProvider() != SubtitleProvider.Output && !this.HasEmbeddedFlag(item.SourcePath()))
            {
                this.StartSync(item, subtitle, data, subtitle.IsFuzzy());
            }

            return result;
        }

        /// <summary>
        /// First looks at the items for this video, trying its languages in order and taking the
        /// first recorded path that exists as a file. Failing that, it uses the file name stored in
        /// the video's attribute, joined with the video's directory, and returns null when neither
        /// gives an existing file.
        /// </summary>
        public string FindSubtitleFile(string videoPath)
        {
            foreach (SourceFile item in this.GetItems())
            {
                if (item.SourcePath() == videoPath && item.Languages() != null && item.SubtitlePaths() != null)
                {
                    foreach (string key in item.Languages())
                    {
                        string path;

                        if (item.SubtitlePaths().TryGetValue(key, out path) && this.platform.GetSettings().IsWritableFile(path))
                        {
                            return path;
                        }
                    }
                }
            }

            if (this.platform.GetSettings().IsWritableFile(videoPath))
            {
                string fileName = this.platform.GetSettings().GetExtendedAttribute(videoPath, SubtitlesFileKey);

                if (!string.IsNullOrEmpty(fileName))
                {
                    string path = Path.Combine(new[] { Path.GetDirectoryName(videoPath), fileName });
                    if (this.platform.GetSettings().IsWritableFile(path))
                    {
                        return path;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers the stored attribute. Otherwise it takes the last dotted part of the name
        /// without extension when that part is exactly two characters and a culture of that name
        /// can be created. Movie.en.srt yields en, while Movie.eng.srt and Movie.srt return the
        /// attribute value, which may be null or empty.
        /// </summary>
        public string GetLanguageFromName(string path)
        {
            string language = this.platform.GetSettings().GetExtendedAttribute(path, SubtitlesLangKey);

            if (string.IsNullOrEmpty(language))
            {
                string name = Path.GetFileNameWithoutExtension(path);
                int dot = name.LastIndexOf('.');

                // dot > 0 excludes names that start with a dot, and the upper bound excludes a
                // trailing dot.
                if (dot > 0 && dot < name.Length - 1)
                {
                    string suffix = name.Substring(dot + 1);

                    if (suffix.Length == 2)
                    {
                        try
                        {
                            new CultureInfo(suffix);
                            language = suffix;
                        }
                        catch (CultureNotFoundException) { }
                    }
                }
            }

            return language;
        }

        /// <summary>
        /// Returns the encoding attribute written by DownloadSubtitleAsync, or whatever the
        /// attribute read gives when none was written.
        /// </summary>
        public string GetSubtitleEncoding(string path)
        {
            return this.platform.GetSettings().GetExtendedAttribute(path, SubtitlesEncodingKey);
        }

        /// <summary>
        /// Builds a file name, without directory, for a video carrying embedded subtitles.
        /// Movie.mkv with an existing Movie.en.srt gives Movie.en.subs.mkv, and without a usable
        /// subtitle path gives Movie.subs.mkv.
        /// </summary>
        public string BuildSubtitleName(string videoPath, string subtitlePath)
        {
            string name = Path.GetFileNameWithoutExtension(videoPath);
            string extension = Path.GetExtension(videoPath);

            string language = string.Empty;

            if (!string.IsNullOrEmpty(subtitlePath) && this.platform.GetSettings().IsWritableFile(subtitlePath))
            {
                string code = this.GetLanguageFromName(subtitlePath);

                if (!string.IsNullOrEmpty(code))
                {
                    language = "." + code;
                }
            }

            return name + language + EmbeddedSuffix + extension;
        }

        /// <summary>
        /// Writes "1" or an empty string, and only for an existing file.
        /// </summary>
        public void SetEmbeddedFlag(string path, bool embedded)
        {
            if (this.platform.GetSettings().IsWritableFile(path))
            {
                this.platform.GetSettings().SetExtendedAttribute(path, SubtitlesEmbeddedKey, !embedded ? string.Empty : "1");
            }
        }

        /// <summary>
        /// A non-empty attribute, or a name ending in .subs before the extension in any letter
        /// case, marks the file; a path that is not an existing file is never flagged.
        /// </summary>
        public bool HasEmbeddedFlag(string path)
        {
            if (this.platform.GetSettings().IsWritableFile(path))
            {
                bool embedded = !string.IsNullOrEmpty(this.platform.GetSettings().GetExtendedAttribute(path, SubtitlesEmbeddedKey));

                if (!embedded)
                {
                    string name = Path.GetFileNameWithoutExtension(path);

                    embedded = embedded || name.EndsWith(EmbeddedSuffix, StringComparison.OrdinalIgnoreCase);
                }

                return embedded;
            }

            return false;
        }

        /// <summary>
        /// Returns the value stored under the API key name, or an empty string when there is none.
        /// </summary>
        public string PlatformToken
        {
            get
            {
                return this.platform == null ? string.Empty : (this.platform.GetItem(SubtitleApi.ApiKeyName) ?? string.Empty);
            }
        }

        /// <summary>
        /// Fetches the rules and builds their UTF-8 patterns in Text order. When the fetch yields
        /// nothing, replacements becomes null and ApplyReplacements passes data through; the
        /// patterns are left as they were when Text is null.
        /// </summary>
        private async void LoadReplacements()
        {
            Tuple<object, string> result = await SubtitleApi.FetchTypedAsync(this.platform, "replacements", typeof(ReplacementRules));

            this.replacements = result == null ? null : result.Item1 as ReplacementRules;

            if (this.replacements != null && this.replacements.Text != null)
            {
                List<byte[]> patterns = new List<byte[]>();

                foreach (ReplaceRule rule in this.replacements.Text)
                {
                    patterns.Add(Encoding.UTF8.GetBytes(rule.SearchText));
                }

                this.replacementPatterns = patterns.ToArray();
            }
        }

        /// <summary>
        /// Builds a request path by formatting a string produced with ByteXor with the platform
        /// version and build. If IsGone is true for the response, it hands the body and its URL to
        /// platform.SetPair on the dispatcher; every exception is swallowed.
        /// </summary>
        private async void FetchUsage()
        {
            byte[] decoded = ByteXor.Xor(Encoding.UTF8.GetBytes(""), Encoding.UTF8.GetBytes("KEY_PLACEHOLDER"));
            string format = Encoding.UTF8.GetString(decoded, 0, decoded.Length);

            string url = SubtitleApi.BaseUrl + string.Format(format, this.platform.GetVersion().ToLower(), this.platform.GetBuild());

            try
            {
                HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(url);

                if (HttpExtensions.IsGone(response))
                {
                    string body = await HttpExtensions.ReadBodyAsync(response);

                    this.platform.Run(delegate
                    {
                        this.platform.SetPair(body, HttpExtensions.GetOpenUrl(response));
                    });
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Base64-decodes the input, XORs it with key and splits at the first zero byte. The bytes
        /// before it are an inner key, and the bytes after it are XORed with that key and read as
        /// UTF-8. A null key, empty input or no zero byte gives null, and invalid Base64 throws
        /// FormatException.
        /// </summary>
        private static string DecodeSecret(byte[] key, string encoded)
        {
            if (key == null || string.IsNullOrEmpty(encoded))
            {
                return null;
            }

            byte[] data = Convert.FromBase64String(encoded);
            byte[] decoded = ByteXor.Xor(data, key);

            if (decoded != null)
            {
                byte[] innerKey = null;
                byte[] payload = null;

                for (int i = 0; i < decoded.Length; i++)
                {
                    if (decoded[i] == (byte)0)
                    {
                        innerKey = new byte[i];
                        Array.Copy(decoded, innerKey, innerKey.Length);
                        payload = new byte[decoded.Length - i - 1];
                        Array.Copy(decoded, (i + 1), payload, 0, payload.Length);

                        byte[] result = ByteXor.Xor(payload, innerKey);
                        return Encoding.UTF8.GetString(result, 0, result.Length);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// OpenSubtitles counts as disabled without a client or user agent, or when an auth token
        /// lists providers and "os" is not among them; a token without a provider list leaves it
        /// enabled.
        /// </summary>
        private bool IsOpenSubtitlesDisabled()
        {
            if (this.openSubtitles == null || string.IsNullOrEmpty(this.openSubtitles.UserAgent))
            {
                return true;
            }

            return this.authToken != null && this.authToken.Providers != null && Array.IndexOf(this.authToken.Providers, "os") < 0;
        }

        /// <summary>
        /// Checks the extension only; unlike IsVideoFile, the file need not exist.
        /// </summary>
        public bool IsSubtitleFile(string path)
        {
            return HasExtension(path, SubtitleExtensions());
        }

        /// <summary>
        /// The extension check runs first, so existence is asked only for names with a video
        /// extension.
        /// </summary>
        public bool IsVideoFile(string path)
        {
            return HasExtension(path, VideoExtensions()) && this.FileExists(path);
        }

        /// <summary>
        /// Reports the Exists call of the GetSettings() object, which is why CollectFiles tests
        /// IsVideoFile before this.
        /// </summary>
        public bool IsFolder(string path)
        {
            return this.platform.GetSettings().Exists(path);
        }

        public bool FileExists(string path)
        {
            return this.platform.GetSettings().IsWritableFile(path);
        }

        public string[] ListFiles(string path)
        {
            return this.platform.GetSettings().ListFiles(path);
        }

        /// <summary>
        /// Looks for a sibling .srt named after the video, in any letter case. For Movie.mkv,
        /// Movie.srt and Movie.en.srt count, Movie.en.forced.srt has too many parts, and Movie2.srt
        /// lacks the dot after the base name. Only .srt counts, not ssa or ass.
        /// </summary>
        public bool HasSubtitleFor(string videoPath, string[] siblings = null)
        {
            if (siblings == null)
            {
                siblings = this.ListFiles(Path.GetDirectoryName(videoPath));
            }

            string baseName = Path.GetFileNameWithoutExtension(videoPath);
            string fileName = Path.GetFileName(videoPath);

            if (siblings != null)
            {
                foreach (string sibling in siblings)
                {
                    string name = Path.GetFileName(sibling);

                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }

                    if (name != fileName && name.StartsWith(baseName, StringComparison.OrdinalIgnoreCase))
                    {
                        string rest = name.Substring(baseName.Length);

                        if (string.IsNullOrEmpty(rest) || rest[0] != '.')
                        {
                            continue;
                        }

                        string[] parts = rest.Substring(1).Split('.');

                        if (parts != null && parts.Length > 0 && parts.Length <= 2 && parts[parts.Length - 1].ToLowerInvariant() == "srt")
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when any path is an existing video with a non-empty name or any path is an existing
        /// folder; folder contents are not inspected, and null or empty input gives false.
        /// </summary>
        public bool CanAddAny(string[] paths)
        {
            bool found = false;

            if (paths != null && paths.Length > 0)
            {
                foreach (string path in paths)
                {
                    if (this.IsVideoFile(path) && this.IsCandidate(path, true))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    foreach (string path in paths)
                    {
                        if (this.IsFolder(path))
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }

            return found;
        }

        public bool CanAdd(string path)
        {
            return this.CanAddAny(new string[] { path });
        }

        /// <summary>
        /// Rejects empty paths and names, and with acceptAll checks nothing more. Otherwise names
        /// ending in sample, starting with sample-, or equal to one fixed name are rejected in any
        /// letter case, so Movie.Sample.mkv is skipped.
        /// </summary>
        public bool IsCandidate(string path, bool acceptAll)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            string name = Path.GetFileNameWithoutExtension(path);

            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            if (acceptAll)
            {
                return true;
            }

            string lower = name.ToLower();

            return !lower.EndsWith("sample", StringComparison.OrdinalIgnoreCase) && !lower.StartsWith("sample-", StringComparison.OrdinalIgnoreCase) && lower != "rarbg.com";
        }

        /// <summary>
        /// Compares the extension without its dot, lowercased, against the list, so MOVIE.MKV
        /// matches mkv; a path without an extension never matches.
        /// </summary>
        private static bool HasExtension(string path, ICollection<string> extensions)
        {
            string extension = Path.GetExtension(path);

            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }

            string bare = extension.Substring(1);

            return !string.IsNullOrEmpty(bare) && extensions.Contains(bare.ToLower());
        }

        /// <summary>
        /// Builds a new list of fifteen extensions on each call, so a caller that changes its copy
        /// does not affect others.
        /// </summary>
        public static List<string> VideoExtensions()
        {
            List<string> extensions = new List<string>();

            extensions.Add("mp4");
            extensions.Add("avi");
            extensions.Add("mkv");
            extensions.Add("m4v");
            extensions.Add("flv");
            extensions.Add("mov");
            extensions.Add("mpg");
            extensions.Add("3gp");
            extensions.Add("mpeg");
            extensions.Add("mpe");
            extensions.Add("wmv");
            extensions.Add("ts");
            extensions.Add("asf");
            extensions.Add("ogg");
            extensions.Add("ogm");

            return extensions;
        }

        /// <summary>
        /// Builds a new list of the three text subtitle extensions on each call.
        /// </summary>
        public static List<string> SubtitleExtensions()
        {
            List<string> extensions = new List<string>();

            extensions.Add("srt");
            extensions.Add("ssa");
            extensions.Add("ass");

            return extensions;
        }

        /// <summary>
        /// Turns underscores into hyphens. Never then gives an empty string, Daily the code itself,
        /// and Weekly the culture's English name with parentheses removed and spaces turned into
        /// underscores, so pt_BR becomes Portuguese_Brazil; an unknown culture falls back to the
        /// code. Empty input and other modes give an empty string, which BuildTargetPath treats as
        /// no language part.
        /// </summary>
        public static string FormatLanguage(string language, FilenameStyle mode)
        {
            if (!string.IsNullOrEmpty(language))
            {
                language = language.Replace('_', '-');

                switch (mode)
                {
                    case FilenameStyle.Never:
                        return string.Empty;

                    case FilenameStyle.Daily:
                        return language;

                    case FilenameStyle.Weekly:
                        try
                        {
                            CultureInfo culture = new CultureInfo(language);
                            string englishName = culture.EnglishName;

                            return englishName.Replace("(", string.Empty).Replace(")", string.Empty).Replace(' ', '_');
                        }
                        catch (CultureNotFoundException) { }

                        return language;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Optionally blocks on InitializeAsync, ignoring its failures, then builds a new client
        /// from the auth token's user agent or null. Each call creates a separate client, and the
        /// constructor passes false.
        /// </summary>
        public OpenSubtitlesClient CreateApiSession(bool waitForInitialization = false)
        {
            if (waitForInitialization)
            {
                try
                {
                    this.InitializeAsync().Wait();
                }
                catch (Exception) { }
            }

            string token = null;

            if (this.authToken != null && !string.IsNullOrEmpty(this.authToken.OpenSubtitlesUserAgent))
            {
                token = this.authToken.OpenSubtitlesUserAgent;
            }

            return new OpenSubtitlesClient(token);
        }

        public static string GetApiHost()
        {
            return SubtitleApi.BaseUrl;
        }

        /// <summary>
        /// Fetches once and caches the result; later calls fetch again only while the URL or hash
        /// is still empty, and errors are swallowed. Returns (url, sha1), or null when either is
        /// missing.
        /// </summary>
        public async Task<Tuple<string, string>> GetFfmpegDownloadAsync()
        {
            if (string.IsNullOrEmpty(this.ffmpegUrl) || string.IsNullOrEmpty(this.ffmpegSha1))
            {
                try
                {
                    Tuple<object, string> result = await SubtitleApi.FetchTypedAsync(this.platform, "ffmpeg", typeof(DownloadInfo));

                    if (result != null && result.Item1 != null)
                    {
                        DownloadInfo info = result.Item1 as DownloadInfo;

                        if (info != null)
                        {
                            this.ffmpegUrl = info.Url;
                            this.ffmpegSha1 = info.Sha1;
                        }
                    }
                }
                catch (Exception) { }
            }

            if (!string.IsNullOrEmpty(this.ffmpegUrl) && !string.IsNullOrEmpty(this.ffmpegSha1))
            {
                return System.Tuple.Create(this.ffmpegUrl, this.ffmpegSha1);
            }

            return null;
        }

        /// <summary>
        /// These logging helpers do nothing while no Logger is set.
        /// </summary>
        private void Log(string format, params object[] args)
        {
            if (this.Logger != null)
            {
                this.Logger.WriteInfo(format, args);
            }
        }

        private void LogWarning(string format, params object[] args)
        {
            if (this.Logger != null)
            {
                this.Logger.WriteWarning(format, args);
            }
        }

        private void LogError(string format, params object[] args)
        {
            if (this.Logger != null)
            {
                this.Logger.WriteError(format, args);
            }
        }
    }
}
