/*
 * Wraps an XML-RPC subtitle service behind async search methods that return, for each language
 * code, a sorted list of SubtitleInfo. Every public search first goes through EnsureLoggedInAsync,
 * which reuses a cached session token (_token, _authenticationTime) until AuthenticationTimeout
 * has passed, then logs in again. A title-based search runs a cascade: by file hash, then by
 * filename tag, then by series/season/episode. Each later step runs only while ShouldSearch
 * reports that requested languages or kinds are still missing. Candidates from each step are
 * merged per language, then sorted by rank or download count and stripped down to SubtitleInfo by
 * Flatten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Subtitles2
{
    public partial class OpenSubtitlesClient
    {
        #region SubtitleMatch

        /// <summary>
        /// Holds one candidate subtitle together with the data used to order it; Flatten keeps only
        /// Subtitle once sorting is done.
        /// </summary>
        private class SubtitleMatch
        {
            public SubtitleInfo Subtitle
            {
                get;
                set;
            }

            /// <summary>
            /// Either -1, when no media tag was available while parsing, or the value of
            /// EpisodeTag.GetDistance for the subtitle filename; lower ranks sort first.
            /// </summary>
            public int Rank
            {
                get;
                set;
            }

            /// <summary>
            /// Taken from SubDownloadsCnt, or 0 when the server omits it; used as the sort key
            /// whenever either candidate is unranked, with higher counts first.
            /// </summary>
            public int Downloads
            {
                get;
                set;
            }
        }

        #endregion

        /// <summary>
        /// A cached token is reused for this long after the login that produced it; after that
        /// LogInAsync discards it and contacts the server again.
        /// </summary>
        static TimeSpan AuthenticationTimeout = TimeSpan.FromMinutes(5);

        readonly XmlRpcClient _client;
        /// <summary>
        /// Guards the expiry check on _token in LogInAsync.
        /// </summary>
        readonly object _syncAuth = new object();
        readonly SemaphoreSlim _requestLimiter = new SemaphoreSlim(10);
        string _userAgent;
        ILogSink _log;
        /// <summary>
        /// Null or empty means not logged in; both ClearToken and an expired timeout reset it.
        /// </summary>
        string _token;
        /// <summary>
        /// Local time (DateTime.Now) at which the current token was stored; compared against
        /// DateTime.Now in LogInAsync.
        /// </summary>
        DateTime _authenticationTime;

        #region API

        /// <summary>
        /// The property setter is used rather than the field so that the client's request headers
        /// are configured straight away.
        /// </summary>
        public OpenSubtitlesClient(string userAgent = null)
        {
            _client = new XmlRpcClient(DefaultEndpoint());

            UserAgent = userAgent;
        }

        public string UserName
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        /// <summary>
        /// ShouldSearch looks up results by these strings exactly as given, while ParseResults keys
        /// its groups by Language.Code, so a search cascade stops early only when the two spellings
        /// agree.
        /// </summary>
        public string[] Languages
        {
            get;
            set;
        }

        public string UserAgent
        {
            get { return _userAgent; }
            // A null or empty value sets the client's Headers to null, which drops the custom
            // header altogether; any other value sends exactly one User-Agent header.
            set
            {
                _userAgent = value;
                Dictionary<string, string> headers = null;

                if (!string.IsNullOrEmpty(value)) {
                    headers = new Dictionary<string, string> {
                        { "User-Agent", _userAgent }
                    };
                }

                _client.Headers = headers;
            }
        }

        public ILogSink Logger
        {
            get { return _log; }
            // Forwards the same sink to the XML-RPC client, so its request logging and this
            // class's search logging go to one place.
            set { _log = value; _client.Logger = value; }
        }

        /// <summary>
        /// Forces the next LogInAsync to call the server; _authenticationTime is left as is and is
        /// overwritten by the next successful login.
        /// </summary>
        public void ClearToken()
        {
            _token = null;
        }

        /// <summary>
        /// Success needs a non-empty "token" in the first returned dictionary, and an optional
        /// "status" that, when present and non-empty, contains "OK". For example, with a login at
        /// 10:00, a call at 10:04 returns true without any request, while a call at 10:06 clears
        /// the token and logs in again.
        /// </summary>
        public async Task<bool> LogInAsync()
        {
            lock (_syncAuth)
            {
                if (!string.IsNullOrEmpty(_token)) {
                    var time = _authenticationTime.Add(AuthenticationTimeout);
                    // A negative comparison means the expiry time (login time plus timeout) is
                    // already in the past.
                    if (time.CompareTo(DateTime.Now) < 0) {
                        _token = null;
                    } else {
                        return true;
                    }
                }
            }

            // Blank credentials are sent as empty strings rather than null, so the server always
            // receives four string arguments.
            var username = !string.IsNullOrWhiteSpace(UserName) ? UserName : string.Empty;
            var password = !string.IsNullOrWhiteSpace(Password) ? Password : string.Empty;
            var languageId = GetLanguageId();
            var userAgent = UserAgent ?? string.Empty;

            // The lock is released before this await, because C# does not allow awaiting inside a
            // lock; concurrent callers can therefore each reach the server.
            var result = await _client.CallAsync("LogIn", new object[] { username, password, languageId, userAgent });

            if (result != null && result.Length > 0) {
                var data = result[0] as IDictionary<string, object>;

                if (data != null && data.ContainsKey("token")) {
                    var token = data["token"] as string;

                    if (!string.IsNullOrEmpty(token)) {
                        if (data.ContainsKey("status")) {
                            var status = data["status"] as string;

                            // A missing or empty status counts as success; for example "200 OK"
                            // passes, any status without "OK" fails, and the token is then not
                            // stored.
                            if (!String.IsNullOrEmpty(status) && !status.Contains("OK")) {
                                return false;
                            }
                        }

                        _token = token;
                        _authenticationTime = DateTime.Now;

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// If a login with both credentials set fails, UserName and Password are cleared for good
        /// and one retry is made with empty credentials; later calls then keep using the empty
        /// ones.
        /// </summary>
        public async Task<bool> EnsureLoggedInAsync()
        {
            var authenticated = await LogInAsync();

            if (!authenticated && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password)) {
                UserName = null;
                Password = null;

                return await LogInAsync();
            }

            return authenticated;
        }

        /// <summary>
        /// Task.Run moves the provider's work off the caller's thread; Item1 is later sent as
        /// moviehash and Item2 as moviebytesize.
        /// </summary>
        public static async Task<Tuple<string, long>> ComputeVideoHashAsync(IValueProvider source)
        {
            return await Task.Run(() => new Tuple<string, long>(source.GetValue(), source.GetCount()));
        }

        /// <summary>
        /// A null stream skips the hash step, so only the title-based steps run.
        /// </summary>
        public async Task<Dictionary<string, List<SubtitleInfo>>> SearchByStreamAsync(Stream file, string title, SubtitleKinds types = SubtitleKinds.None)
        {
            Tuple<string, long> info = null;
            if (file != null) {
                info = await ComputeStreamHashAsync(file);
            }
            return await Search(info, title, types);
        }

        /// <summary>
        /// A null source skips the hash step, so only the title-based steps run.
        /// </summary>
        public async Task<Dictionary<string, List<SubtitleInfo>>> SearchByVideoAsync(IValueProvider source, string title, SubtitleKinds types = SubtitleKinds.None)
        {
            Tuple<string, long> info = null;
            if (source != null) {
                info = await ComputeVideoHashAsync(source);
            }
            return await Search(info, title, types);
        }

        /// <summary>
        /// With no title, only the hash step can run, because the tag and series steps need a file
        /// name.
        /// </summary>
        public async Task<Dictionary<string, List<SubtitleInfo>>> SearchByStreamNoQueryAsync(Stream file, SubtitleKinds types = SubtitleKinds.None)
        {
            return await SearchByStreamAsync(file, null, types);
        }

        public async Task<Dictionary<string, List<SubtitleInfo>>> SearchByVideoNoQueryAsync(IValueProvider source, SubtitleKinds types = SubtitleKinds.None)
        {
            return await SearchByVideoAsync(source, null, types);
        }

        /// <summary>
        /// With no hash, only the tag and series steps can run, and only when the title gives a
        /// non-empty file name.
        /// </summary>
        public async Task<Dictionary<string, List<SubtitleInfo>>> SearchByQueryAsync(string title, SubtitleKinds types = SubtitleKinds.None)
        {
            return await Search(null, title, types);
        }

        /// <summary>
        /// Returns null when login fails. An empty imdbId returns an empty dictionary, because no
        /// query is made. The file name from path is only used to filter candidates, not as a
        /// search term.
        /// </summary>
        public async Task<Dictionary<string, List<SubtitleInfo>>> SearchByImdbIdAsync(string path, string imdbId, int season = -1, int episode = -1, SubtitleKinds types = SubtitleKinds.None)
        {
            if (!await EnsureLoggedInAsync()) {
                return null;
            }

            var results = new Dictionary<string, List<SubtitleMatch>>();

            if (!string.IsNullOrEmpty(imdbId)) {
                // Strips the "tt" prefix, e.g. "tt0133093" becomes "0133093"; an id without the
                // prefix is sent unchanged.
                if (imdbId.StartsWith("tt", StringComparison.Ordinal)) {
                    imdbId = imdbId.Substring(2);
                }

                var query = new Dictionary<string, object> {
                    { "imdbid", imdbId }
                };

                // Negative season or episode values leave that key out of the query; these are
                // sent as strings, unlike the integers in the series query built by Search.
                if (season >= 0) {
                    query["season"] = season.ToString();
                }

                if (episode >= 0) {
                    query["episode"] = episode.ToString();
                }

                EpisodeTag mediaInfo = null;
                var file = string.Empty;

                if (!string.IsNullOrEmpty(path)) {
                    file = Path.GetFileNameWithoutExtension(path);
                    mediaInfo = new EpisodeTag(file);
                }

                var imdbResult = await Search(mediaInfo, query);
                LogSearch(file, "imdb", query, imdbResult);
                Merge(results, imdbResult);
            }

            // Every subtitle returned by this method is marked fuzzy.
            var flattened = Flatten(results);

            if (flattened != null) {
                foreach (var entry in flattened) {
                    if (entry.Value != null) {
                        foreach (var subtitle in entry.Value) {
                            subtitle.SetIsFuzzy(true);
                        }
                    }
                }
            }

            return flattened;
        }

        /// <summary>
        /// OPENSUBTITLES_URL overrides the built-in address; a value that is not a valid absolute
        /// URI makes the Uri constructor throw.
        /// </summary>
        public static Uri DefaultEndpoint()
        {
            return new Uri(Environment.GetEnvironmentVariable("OPENSUBTITLES_URL") ?? "https://api.opensubtitles.org/xml-rpc");
        }

        #endregion

        #region IMPLEMENTATION

        /// <summary>
        /// Returns null when login fails. Otherwise it returns a dictionary, which is empty when
        /// every step was skipped or found nothing.
        /// </summary>
        async Task<Dictionary<string, List<SubtitleInfo>>> Search(Tuple<string, long> fileInfo, string title, SubtitleKinds types)
        {
            if (!await EnsureLoggedInAsync()) {
                return null;
            }

            EpisodeTag mediaInfo = null;
            var file = string.Empty;

            if (!string.IsNullOrEmpty(title)) {
                // Only the file name without directory or extension is used, e.g.
                // "/videos/Show.S01E02.mkv" becomes "Show.S01E02"; it serves both as the tag
                // search term and as input for EpisodeTag.
                file = Path.GetFileNameWithoutExtension(title);

                if (!string.IsNullOrEmpty(file)) {
                    mediaInfo = new EpisodeTag(file);
                }
            }

            var results = new Dictionary<string, List<SubtitleMatch>>();

            if (fileInfo != null) {
                var query = new Dictionary<string, object> {
                        { "moviehash", fileInfo.Item1 },
                        { "moviebytesize", Convert.ToString(fileInfo.Item2) }
                    };

                var hashResult = await Search(mediaInfo, query);
                LogSearch(file, "hash", query, hashResult);
                Merge(results, hashResult);
            }

            // The tag step is skipped when there is no file name, or when the hash results already
            // cover every requested language and kind.
            if (file != string.Empty && ShouldSearch(results, types)) {
                var tagQuery = new Dictionary<string, object> {
                    { "tag", file }
                };

                var tagResult = await Search(mediaInfo, tagQuery);
                LogSearch(file, "tag", tagQuery, tagResult);
                Merge(results, tagResult);

                // The series step also needs EpisodeTag to have found a series name and
                // non-negative season and episode numbers in the file name.
                if (ShouldSearch(results, types) && mediaInfo != null &&
                    !string.IsNullOrEmpty(mediaInfo.SeriesName) &&
                    mediaInfo.Season >= 0 && mediaInfo.Episode >= 0) {

                    var seriesQuery = new Dictionary<string, object> {
                            { "query", mediaInfo.SeriesName },
                            { "season", mediaInfo.Season },
                            { "episode", mediaInfo.Episode }
                        };

                    var seriesResult = await Search(mediaInfo, seriesQuery);
                    LogSearch(file, "show", seriesQuery, seriesResult);
                    Merge(results, seriesResult);
                }
            }

            return Flatten(results);
        }

        /// <summary>
        /// Returns null when the reply does not have the expected shape (first element a dictionary
        /// with an enumerable "data"). An empty dictionary means a well-formed reply in which no
        /// candidate passed the filters.
        /// </summary>
        Dictionary<string, List<SubtitleMatch>> ParseResults(EpisodeTag mediaInfo, object[] result)
        {
            if (result == null || result.Length == 0) {
                return null;
            }

            var data = result[0] as IDictionary<string, object>;

            if (data == null) {
                return null;
            }

            object dataValue;
            var items = data.TryGetValue("data", out dataValue) ? dataValue as IEnumerable<object> : null;

            if (items == null) {
                return null;
            }

            var group = new Dictionary<string, List<SubtitleMatch>>();

            foreach (var i in items) {
                var item = i as IDictionary<string, object>;
                if (item == null) continue;

                Log("OS candidate for {0}: {1}", mediaInfo == null ? string.Empty : mediaInfo.Tag, Print(item));

                object value;

                // Only entries whose SubFormat is exactly "srt" are kept; the comparison is
                // case-sensitive.
                if (!item.TryGetValue("SubFormat", out value) || value as string != "srt") {
                    continue;
                }

                var enc = string.Empty;
                if (item.TryGetValue("SubEncoding", out value) && !string.IsNullOrEmpty(value as string)) {
                    enc = value as string;
                }

                string filename = null;
                if (item.TryGetValue("SubFileName", out value)) {
                    filename = (value as string ?? string.Empty).Trim();
                }

                if (string.IsNullOrEmpty(filename)) {
                    continue;
                }

                string downloadLink = null;
                if (item.TryGetValue("SubDownloadLink", out value)) {
                    downloadLink = value as string;
                }

                if (string.IsNullOrEmpty(downloadLink)) {
                    continue;
                }

                string langId = null;
                if (item.TryGetValue("SubLanguageID", out value)) {
                    langId = value as string;
                }

                if (string.IsNullOrEmpty(langId)) {
                    continue;
                }

                // Entries whose three-letter language id Language does not recognise are dropped,
                // so every group key comes from a known Language.Code.
                var lang = Language.FromThreeLetterCode(langId);
                if (lang == null) {
                    continue;
                }

                var movieReleaseName = string.Empty;
                if (item.TryGetValue("MovieReleaseName", out value)) {
                    movieReleaseName = (value as string ?? string.Empty).Trim();
                }

                // Without a media tag there is no name filter, and Rank stays -1, so sorting falls
                // back to download counts.
                int our_release_match = -1;
                if (mediaInfo != null) {
                    // With a media tag, candidates whose release name and filename do not match it
                    // are discarded entirely, not just ranked low.
                    var isNameMatch = mediaInfo.Matches(movieReleaseName, filename);
                    if (!isNameMatch) {
                        continue;
                    }

                    our_release_match = mediaInfo.GetDistance(filename);
                }

                var pair = new SubtitleMatch();

                pair.Rank =  our_release_match;
                pair.Downloads = item.TryGetValue("SubDownloadsCnt", out value) ? ObjectConversions.ToInt32(value) : 0;

                var hearingImpared = false;
                if (item.TryGetValue("SubHearingImpaired", out value)) {
                    var data1 = value as string;
                    // Any non-empty value other than "0", such as "1", marks the subtitle as
                    // hearing impaired.
                    hearingImpared = !string.IsNullOrEmpty(data1) && data1 != "0";    
                }

                pair.Subtitle = new SubtitleInfo(downloadLink, filename, "srt", enc,
                                          lang.Code,
                                          hearingImpared, false);

                List<SubtitleMatch> subs;

                if (!group.TryGetValue(lang.Code, out subs)) {
                    subs = new List<SubtitleMatch>();
                    group[lang.Code] = subs;
                }

                subs.Add(pair);
            }

            return group;
        }

        #region Merge

        /// <summary>
        /// Appends each language list from temp onto result, creating keys as needed. Duplicates
        /// across searches are not removed, and a null temp adds nothing.
        /// </summary>
        static void Merge(IDictionary<string, List<SubtitleMatch>> result, IDictionary<string, List<SubtitleMatch>> temp)
        {
            if (temp == null) {
                return;
            }

            foreach (var key in temp.Keys) {
                List<SubtitleMatch> subs;

                if (!result.TryGetValue(key, out subs)) {
                    subs = new List<SubtitleMatch>();
                    result[key] = subs;
                }

                subs.AddRange(temp[key]);
            }
        }

        /// <summary>
        /// Sorts each list in place with SortSubtitles, then copies only the SubtitleInfo objects
        /// into a new dictionary with the same keys. The group must not be null.
        /// </summary>
        static Dictionary<string, List<SubtitleInfo>> Flatten(Dictionary<string, List<SubtitleMatch>> group)
        {
            var result = new Dictionary<string, List<SubtitleInfo>>();

            foreach (var entry in group) {
                entry.Value.Sort(SortSubtitles);

                var subs = new List<SubtitleInfo>();
                foreach (var pair in entry.Value) {
                    subs.Add(pair.Subtitle);
                }

                result[entry.Key] = subs;
            }

            return result;
        }

        /// <summary>
        /// Returns true while another search could still add something: a requested language has no
        /// results yet, or, with the given flags, lacks a hearing-impaired entry (Verbose) or a
        /// regular entry (Debug). Without Languages, English is checked, as the query then asks
        /// for it.
        /// </summary>
        bool ShouldSearch(IDictionary<string, List<SubtitleMatch>> results, SubtitleKinds types)
        {
            foreach (var lang in Languages ?? new string[] { "en" }) {

                List<SubtitleMatch> list;
                if (!results.TryGetValue(lang, out list) || list.Count == 0) {
                    return true;
                }

                if (types.HasFlag(SubtitleKinds.Verbose)) {
                    var hearing = list.FindAll(IsHearingImpaired);
                    if (hearing.Count == 0) {
                        return true;
                    }
                }

                if (types.HasFlag(SubtitleKinds.Debug)) {
                    var simple = list.FindAll(IsRegular);
                    if (simple.Count == 0) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// When both candidates are ranked, the lower rank comes first, e.g. ranks 2 and 5 give -3.
        /// Otherwise the higher download count comes first, e.g. 100 and 40 give -60, so the 100
        /// sorts first.
        /// </summary>
        static int SortSubtitles(SubtitleMatch a, SubtitleMatch b)
        {
            if (a.Rank != -1 && b.Rank != -1)
            {
                return a.Rank - b.Rank;                
            }

            return b.Downloads - a.Downloads;
        }

        static bool IsHearingImpaired(SubtitleMatch p)
        {
            return p.Subtitle.GetHearingImpaired();
        }

        static bool IsRegular(SubtitleMatch p)
        {
            return !p.Subtitle.GetHearingImpaired();
        }
        #endregion

        #region Search Helpers

        /// <summary>
        /// Loops because ReadAsync may return fewer bytes than requested. The result is less than
        /// buffer.Length only when the stream ended first.
        /// </summary>
        static async Task<int> ReadStream(Stream stream, byte[] buffer)
        {
            var index = 0;

            while (index < buffer.Length) {
                var count = await stream.ReadAsync(buffer, index, buffer.Length - index);

                if (count == 0) {
                    break;
                }

                index += count;
            }

            return index;
        }

        /// <summary>
        /// Logs the total candidate count over all languages plus a per-language listing; a null
        /// group is logged as 0 results.
        /// </summary>
        void LogSearch(string file, string method, IDictionary<string, object> query, Dictionary<string, List<SubtitleMatch>> group)
        {
            var count = 0;
            var resSb = new StringBuilder();
            if (group != null) {
                foreach (var kv in group) {
                    count += kv.Value.Count;
                    if (resSb.Length > 0) {
                        resSb.Append("\n");
                    }

                    resSb.AppendFormat("\n{0} => {1} results:\n", kv.Key, kv.Value.Count);
                    foreach (var item in kv.Value) {
                        resSb.AppendFormat("\n\t{0}", item.Subtitle);
                    }
                }
            }

            Log("search {0} by method {1} with query {2} found {3} results: {4}", file, method, Print(query), count, resSb);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Picks the language sent with LogIn: the first recognised entry of Languages, else the
        /// first of Language.GetCurrent, else "en".
        /// </summary>
        string GetLanguageId()
        {
            var languages = Language.FromCodes(Languages);
            if (languages != null && languages.Length > 0) {
                return languages[0].Code;
            }

            languages = Language.GetCurrent();
            if (languages != null && languages.Length > 0) {
                return languages[0].Code;
            }

            return "en";
        }

        /// <summary>
        /// Joins the three-letter codes of recognised Languages with commas, skipping unknown
        /// codes; falls back to English's three-letter code when none are left.
        /// </summary>
        string FormLanguageCode()
        {
            var list = new List<string>();

            if (Languages != null) {
                foreach (var key in Languages) {
                    var language = Language.FromCode(key);

                    if (language != null) {
                        list.Add(language.ThreeLetterCode);
                    }
                }
            }

            if (list.Count == 0) {
                list.Add(Language.FromCode("en").ThreeLetterCode);
            }

            return string.Join(",", list);
        }

        #endregion

        #region HELPERS

        /// <summary>
        /// Writes each byte as two lowercase hex digits, e.g. {0x0A, 0xFF} becomes "0aff".
        /// </summary>
        static string ToString(byte[] array)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < array.Length; i++) {
                sb.Append(array[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Renders entries as 'key' =&gt; 'value' separated by commas; used only for log messages.
        /// </summary>
        static string Print(IDictionary<string, object> query)
        {
            var sb = new StringBuilder();

            foreach (var kv in query) {
                if (sb.Length > 0) {
                    sb.Append(", ");
                }

                sb.AppendFormat("'{0}' => '{1}'", kv.Key, kv.Value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// This and the two helpers below do nothing while Logger is null.
        /// </summary>
        void Log(string format, params object[] args)
        {
            if (Logger != null) {
                Logger.Info(format, args);
            }
        }

        void LogWarning(string format, params object[] args)
        {
            if (Logger != null) {
                Logger.Warning(format, args);
            }
        }

        void LogError(string format, params object[] args)
        {
            if (Logger != null) {
                Logger.Error(format, args);
            }
        }
        #endregion

        #endregion
    }
}
