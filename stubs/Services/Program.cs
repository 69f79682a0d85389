// Stand-in for the outside services the program talks to: the OpenSubtitles XML-RPC API, the
// subtitles.io API and the program's own backend. Every answer is computed from a catalogue folder.
//
//   dotnet run --project stubs/Services -- <port> <catalogueDir> [--ffmpeg <path>]
//
// Serves http://127.0.0.1:<port>/api/ (backend), /xml-rpc (OpenSubtitles), /sio/api/v2 (subtitles.io)
// and /download/... (gzip-compressed files). Prints "listening on http://127.0.0.1:<port>/" when ready
// and one line per request.
//
// Catalogue format (the folder is read again on every request):
//   **/<name>.<ext>          a video (.mp4 .mkv .avi .mov .m4v .mpg .webm .wmv) known to OpenSubtitles by
//                            its hash and size, by tag <name>, by query+season+episode when <name> reads
//                            like "Show.S01E02", and by imdb id when catalogue.json names one for it
//   **/<name>.<lang>.srt     its subtitle in <lang> (a code such as en, fr, pt_BR); the encoding reported is
//                            "UTF-8", or "CP1252" when the file is not valid UTF-8
//   **/<name>.<lang>.hi.srt  the same, for the hearing impaired
//   sio/**                   videos and subtitles known only to subtitles.io (by hash and size, else by name)
//   catalogue.json           optional, every key optional:
//     { "accounts": { "user": "password" },                          OpenSubtitles accounts (LogIn)
//       "imdb": { "Some Movie": { "imdb_id": "tt0000001", "kind": "movie", "title": "Some Movie", "year": 2001 },
//                 "Some Show":  { "imdb_id": "tt0000002", "kind": "series", "title": "Some Show" } },
//           a key names every video or file whose name starts with it (case and . _ - ignored):
//           subtitles.io /identify answers with the entry (plus season and episodes read from an
//           "S01E02" in the name), OpenSubtitles finds the videos by the id
//       "auth": { "expires-in": 3600, "providers": ["os","sio"], "token": "<OpenSubtitles user agent>",
//                 "token2": "<subtitles.io public key>", "token3": "<subtitles.io private key>" },
//       "replacements": { "text": [ { "regexp": false, "search": "…", "replacement": "", "delete_block": true } ],
//                         "timing": [] },
//       "apps": { "apps": [ { "name": "VLC", "icon_url": "…", "download_url": "…" } ] } }
//   ffmpeg: the executable given by --ffmpeg, else $FFMPEG, else `ffmpeg` on PATH.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Subtitles2;

var port = int.Parse(args[0]);
var root = Path.GetFullPath(args[1]);
var ffmpegPath = args.Length > 3 && args[2] == "--ffmpeg" ? args[3] : Environment.GetEnvironmentVariable("FFMPEG");
ffmpegPath ??= (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':').Select(d => Path.Combine(d, "ffmpeg")).FirstOrDefault(File.Exists);
var baseUrl = $"http://127.0.0.1:{port}/";
var sessions = new ConcurrentDictionary<string, string>();
var downloads = new ConcurrentDictionary<string, int>();
var ffmpeg = new Lazy<(byte[] Gz, string Sha1)>(() => {
    var bytes = File.ReadAllBytes(ffmpegPath);
    return (Gzip(bytes), Convert.ToHexStringLower(SHA1.HashData(bytes)));
});
string[] videoExtensions = { ".mp4", ".mkv", ".avi", ".mov", ".m4v", ".mpg", ".webm", ".wmv" };

var listener = new HttpListener();
listener.Prefixes.Add(baseUrl);
listener.Start();
Console.WriteLine($"listening on {baseUrl}");
while (true) {
    var ctx = await listener.GetContextAsync();
    _ = Task.Run(() => Handle(ctx));
}

void Handle(HttpListenerContext ctx)
{
    var req = ctx.Request;
    (int Status, string Type, byte[] Body) res;
    var note = new StringBuilder();
    try {
        var body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
        res = Route(req, body, note);
    } catch (Exception e) {
        res = (500, "text/plain", Encoding.UTF8.GetBytes(e.ToString()));
        note.Append(" ").Append(e.Message);
    }
    Console.WriteLine($"{req.HttpMethod} {req.RawUrl} -> {res.Status}{note}");
    ctx.Response.StatusCode = res.Status;
    ctx.Response.ContentType = res.Type;
    ctx.Response.ContentLength64 = res.Body.Length;
    ctx.Response.OutputStream.Write(res.Body);
    ctx.Response.Close();
}

(int, string, byte[]) Route(HttpListenerRequest req, string body, StringBuilder note)
{
    var path = req.Url.AbsolutePath;
    var catalogue = ReadJson();
    if (path == "/xml-rpc" && req.HttpMethod == "POST")
        return (200, "text/xml", Encoding.UTF8.GetBytes(XmlRpc(body, catalogue, note)));
    if (path.StartsWith("/api/")) {
        var name = path.Substring(5);
        JsonNode page = name switch {
            "" => null,
            "auth.json" => catalogue["auth"] ?? JsonNode.Parse("""{"expires-in":3600,"providers":["os","sio"],"token":"services-stand-in","token2":"sio-public","token3":"sio-private"}"""),
            "replacements.json" => catalogue["replacements"] ?? JsonNode.Parse("""{"text":[],"timing":[]}"""),
            "apps.json" => catalogue["apps"] ?? JsonNode.Parse("""{"apps":[{"name":"VLC","icon_url":"https://www.videolan.org/images/favicon.png","download_url":"https://www.videolan.org/vlc/"},{"name":"IINA","icon_url":"https://iina.io/images/iina-icon-60.png","download_url":"https://iina.io/"}]}"""),
            "ffmpeg.json" when ffmpegPath != null => new JsonObject { ["url"] = baseUrl + "download/ffmpeg.gz", ["sha1"] = ffmpeg.Value.Sha1 },
            _ => null
        };
        if (name == "") return Text(200, "ok");
        return page == null ? Text(404, "not found") : Json(200, page);
    }
    if (path.StartsWith("/sio/api/v2/"))
        return SubtitlesIo(req, path.Substring(12), body, catalogue, note);
    if (path == "/download/ffmpeg.gz" && ffmpegPath != null)
        return (200, "application/gzip", ffmpeg.Value.Gz);
    if (path.StartsWith("/download/subs/")) {
        var rel = Uri.UnescapeDataString(path.Substring(15));
        var sub = Load(catalogue).SelectMany(v => v.Subs).FirstOrDefault(s => s.Rel == rel);
        if (sub != null) {
            downloads.AddOrUpdate(rel, 1, (_, n) => n + 1);
            return (200, "application/gzip", Gzip(File.ReadAllBytes(sub.Path)));
        }
    }
    return Text(404, "not found");
}

// ---- OpenSubtitles XML-RPC ----

string XmlRpc(string body, JsonNode catalogue, StringBuilder note)
{
    var call = XDocument.Parse(body).Root;
    var method = call.Element("methodName")?.Value;
    var p = call.Element("params")?.Elements("param").Select(e => Value(e.Element("value"))).ToList() ?? new List<object>();
    note.Append(' ').Append(method);
    Dictionary<string, object> result;
    if (method == "LogIn" && p.Count >= 4) {
        string user = p[0] as string ?? "", password = p[1] as string ?? "", agent = p[3] as string ?? "";
        var expectedAgent = (string)(catalogue["auth"]?["token"] ?? "services-stand-in");
        var known = user == "" || (string)catalogue["accounts"]?[user] == password;
        if (agent != expectedAgent) result = new() { ["status"] = "414 Unknown User Agent" };
        else if (!known) result = new() { ["status"] = "401 Unauthorized" };
        else {
            // Tokens here never expire and are kept until the process stops, whereas real
            // OpenSubtitles XML-RPC sessions lapse after a period without calls.
            var token = Guid.NewGuid().ToString("N");
            sessions[token] = user;
            result = new() { ["token"] = token, ["status"] = "200 OK" };
        }
        note.Append($" user='{user}' agent='{agent}': {result["status"]}");
    } else if (method == "SearchSubtitles" && p.Count >= 2) {
        if (!sessions.ContainsKey(p[0] as string ?? "")) {
            result = new() { ["status"] = "401 Unauthorized", ["data"] = false };
            note.Append(": 401 Unauthorized");
        } else {
            var videos = Load(catalogue).Where(v => !v.Sio).ToList();
            var found = new List<object>();
            foreach (var q in (p[1] as List<object> ?? new()).OfType<Dictionary<string, object>>()) {
                string Q(string key) => q.TryGetValue(key, out var x) ? x as string : null;
                var languages = Q("sublanguageid")?.Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(Language.FromThreeLetterCode).Where(l => l != null).Select(l => l.Code).ToList();
                string hash = Q("moviehash"), size = Q("moviebytesize"), tag = Q("tag"), imdb = Q("imdbid"), query = Q("query");
                int? season = int.TryParse(Q("season"), out var s) ? s : null, episode = int.TryParse(Q("episode"), out var e) ? e : null;
                foreach (var v in videos) {
                    var ep = Episode(v.Name);
                    var match = hash != null ? v.Hash == hash.ToLowerInvariant() && (size == null || size == v.Size.ToString())
                        : tag != null ? string.Equals(v.Name, tag, StringComparison.OrdinalIgnoreCase)
                        : imdb != null ? ImdbDigits((string)FindImdb(catalogue, v.Name)?["imdb_id"]) == ImdbDigits(imdb)
                        : query != null && (season == null ? Normalize(v.Name).Contains(Normalize(query)) : ep != null && ep.Value.Series == Normalize(query));
                    if (!match || (hash == null && tag == null && (season != null && ep?.Season != season || episode != null && ep?.Episode != episode)))
                        continue;
                    // Each result carries only these fields, fewer than the real SearchSubtitles
                    // returns, which also sends subtitle and movie ids, ratings and more.
                    foreach (var sub in v.Subs.Where(x => languages == null || languages.Count == 0 || languages.Contains(x.Lang)))
                        found.Add(new Dictionary<string, object> {
                            ["SubFormat"] = "srt",
                            ["SubEncoding"] = sub.Encoding,
                            ["SubFileName"] = Path.GetFileName(sub.Path),
                            ["SubDownloadLink"] = DownloadUrl(sub),
                            ["SubLanguageID"] = Language.FromCode(sub.Lang).ThreeLetterCode,
                            ["ISO639"] = sub.Lang,
                            ["MovieReleaseName"] = v.Name,
                            ["SubDownloadsCnt"] = downloads.GetValueOrDefault(sub.Rel).ToString(),
                            ["SubHearingImpaired"] = sub.Hi ? "1" : "0",
                            ["IDMovieImdb"] = ImdbDigits((string)FindImdb(catalogue, v.Name)?["imdb_id"]) ?? "0",
                        });
                }
            }
            // With no match, data is an empty array here, whereas the real service answers data
            // false when nothing is found.
            result = new() { ["status"] = "200 OK", ["data"] = found };
            note.Append($": {found.Count} result(s)");
        }
    } else {
        return "<?xml version=\"1.0\"?><methodResponse><fault><value><struct><member><name>faultCode</name><value><int>400</int></value></member>"
            + "<member><name>faultString</name><value><string>unknown method or arguments</string></value></member></struct></value></fault></methodResponse>";
    }
    return "<?xml version=\"1.0\"?><methodResponse><params><param>" + Xml(result) + "</param></params></methodResponse>";
}

static object Value(XElement v)
{
    var c = v?.Elements().FirstOrDefault();
    if (c == null) return v?.Value;
    return c.Name.LocalName switch {
        "struct" => c.Elements("member").ToDictionary(m => m.Element("name").Value, m => Value(m.Element("value"))),
        "array" => c.Element("data")?.Elements("value").Select(Value).ToList() ?? new List<object>(),
        _ => c.Value // string, int, i4, double, boolean: kept as their text
    };
}

static string Xml(object o) => o switch {
    string s => $"<value><string>{SecurityElement.Escape(s)}</string></value>",
    int i => $"<value><int>{i}</int></value>",
    bool b => $"<value><boolean>{(b ? 1 : 0)}</boolean></value>",
    Dictionary<string, object> d => "<value><struct>" + string.Concat(d.Select(kv => $"<member><name>{kv.Key}</name>{Xml(kv.Value)}</member>")) + "</struct></value>",
    List<object> l => "<value><array><data>" + string.Concat(l.Select(Xml)) + "</data></array></value>",
    _ => "<value><string></string></value>"
};

// ---- subtitles.io ----

(int, string, byte[]) SubtitlesIo(HttpListenerRequest req, string name, string body, JsonNode catalogue, StringBuilder note)
{
    var raw = req.HttpMethod == "POST" ? body : req.RawUrl.Contains('?') ? req.RawUrl[(req.RawUrl.IndexOf('?') + 1)..] : "";
    var pairs = raw.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('=', 2))
        .Select(x => (Key: Uri.UnescapeDataString(x[0]), Value: Uri.UnescapeDataString(x.Length > 1 ? x[1] : ""))).ToList();
    var q = pairs.GroupBy(x => x.Key).ToDictionary(g => g.Key, g => g.First().Value);
    // SIO-Signature <public>:<base64 HMAC-SHA1 over the sorted "k=v" pairs, keyed by the private key>
    var items = pairs.Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value)).ToList();
    items.Sort(StringComparer.Ordinal);
    var auth = catalogue["auth"];
    var expected = (string)(auth?["token2"] ?? "sio-public") + ":" + Convert.ToBase64String(
        HMACSHA1.HashData(Encoding.UTF8.GetBytes((string)(auth?["token3"] ?? "sio-private")), Encoding.UTF8.GetBytes(string.Join("&", items))));
    if (req.Headers["Authorization"] != "SIO-Signature " + expected) {
        note.Append(" bad signature");
        return Json(401, new JsonObject { ["error"] = "invalid signature" });
    }
    if (name == "search" && req.HttpMethod == "GET") {
        var languages = q.GetValueOrDefault("lang", "").Split(',', StringSplitOptions.RemoveEmptyEntries);
        var videos = Load(catalogue).Where(v => v.Sio).ToList();
        var byHash = videos.Where(v => v.Hash == q.GetValueOrDefault("file_hash") && v.Size.ToString() == q.GetValueOrDefault("file_size")).ToList();
        var file = Path.GetFileNameWithoutExtension(q.GetValueOrDefault("filename", ""));
        var matched = byHash.Count > 0 ? byHash : videos.Where(v => string.Equals(v.Name, file, StringComparison.OrdinalIgnoreCase)).ToList();
        var list = new JsonArray();
        foreach (var sub in matched.SelectMany(v => v.Subs).Where(s => languages.Length == 0 || languages.Contains(s.Lang)))
            list.Add(new JsonObject { ["url"] = DownloadUrl(sub), ["filename"] = Path.GetFileName(sub.Path), ["format"] = "srt", ["lang"] = sub.Lang, ["hearing_impaired"] = sub.Hi });
        note.Append($" {list.Count} result(s) by {(byHash.Count > 0 ? "hash" : "name")}");
        return Json(200, new JsonObject { ["subtitles"] = list });
    }
    if (name == "identify" && req.HttpMethod == "GET") {
        var file = Path.GetFileNameWithoutExtension(q.GetValueOrDefault("filename", ""));
        var info = FindImdb(catalogue, file)?.DeepClone();
        if (info == null) return Json(404, new JsonObject { ["error"] = "not found" });
        info["title"] ??= FindImdbKey(catalogue, file);
        info["kind"] ??= "movie";
        if (Episode(file) is { } ep) {
            info["season"] = ep.Season;
            info["episodes"] = new JsonArray(ep.Episode);
        }
        note.Append(" ").Append(info.ToJsonString());
        return Json(200, info);
    }
    if (name == "sync" && req.HttpMethod == "POST") {
        Console.WriteLine("sync recorded: " + string.Join(", ", pairs.Select(x => $"{x.Key}={x.Value}")));
        return Json(200, new JsonObject { ["status"] = "ok" });
    }
    return Json(404, new JsonObject { ["error"] = "not found" });
}

// ---- catalogue ----

JsonNode ReadJson()
{
    var file = Path.Combine(root, "catalogue.json");
    return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : new JsonObject();
}

List<Video> Load(JsonNode catalogue)
{
    var videos = new List<Video>();
    foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).Order()) {
        if (!videoExtensions.Contains(Path.GetExtension(file).ToLowerInvariant())) continue;
        var name = Path.GetFileNameWithoutExtension(file);
        var subs = new List<Sub>();
        foreach (var srt in Directory.EnumerateFiles(Path.GetDirectoryName(file), name + ".*.srt").Order()) {
            var parts = Path.GetFileName(srt)[(name.Length + 1)..^4].Split('.');
            if (Language.FromCode(parts[0]) == null || parts.Length > 2 || parts.Length == 2 && parts[1] != "hi") continue;
            var bytes = File.ReadAllBytes(srt);
            string encoding;
            try { new UTF8Encoding(false, true).GetString(bytes); encoding = "UTF-8"; } catch (DecoderFallbackException) { encoding = "CP1252"; }
            subs.Add(new Sub(srt, Path.GetRelativePath(root, srt).Replace('\\', '/'), Language.FromCode(parts[0]).Code, parts.Length == 2, encoding));
        }
        var rel = Path.GetRelativePath(root, file).Replace('\\', '/');
        videos.Add(new Video(name, file, rel.StartsWith("sio/"), Hash(file, out var size), size, subs));
    }
    return videos;
}

// OpenSubtitles hash: size plus the 64-bit little-endian sums of the first and last 64 KiB (zero-padded).
static string Hash(string file, out long size)
{
    using var stream = File.OpenRead(file);
    size = stream.Length;
    var hash = (ulong)size;
    foreach (var start in new[] { 0, Math.Max(0, size - 65536) }) {
        var buffer = new byte[65536];
        stream.Position = start;
        stream.ReadAtLeast(buffer, buffer.Length, false);
        for (var i = 0; i < buffer.Length; i += 8) hash += BitConverter.ToUInt64(buffer, i);
    }
    return hash.ToString("x16");
}

static string Normalize(string s) => Regex.Replace(s.ToLowerInvariant(), @"[\s._\-]+", " ").Trim();

static (string Series, int Season, int Episode)? Episode(string name)
{
    var m = Regex.Match(name, @"^(.*?)[\s._\-]*S(\d+)E(\d+)", RegexOptions.IgnoreCase);
    return m.Success ? (Normalize(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value)) : null;
}

static string FindImdbKey(JsonNode catalogue, string name) =>
    (catalogue["imdb"] as JsonObject)?.Select(kv => kv.Key).Where(k => Normalize(name).StartsWith(Normalize(k))).OrderByDescending(k => k.Length).FirstOrDefault();

static JsonNode FindImdb(JsonNode catalogue, string name) => FindImdbKey(catalogue, name) is { } key ? catalogue["imdb"][key] : null;

static string ImdbDigits(string id) => id == null ? null : (id.StartsWith("tt") ? id[2..] : id).TrimStart('0');

string DownloadUrl(Sub sub) => baseUrl + "download/subs/" + string.Join("/", sub.Rel.Split('/').Select(Uri.EscapeDataString));

static byte[] Gzip(byte[] data)
{
    var output = new MemoryStream();
    using (var gzip = new GZipStream(output, CompressionLevel.Optimal)) gzip.Write(data);
    return output.ToArray();
}

static (int, string, byte[]) Text(int status, string text) => (status, "text/plain", Encoding.UTF8.GetBytes(text));

static (int, string, byte[]) Json(int status, JsonNode node) => (status, "application/json", Encoding.UTF8.GetBytes(node.ToJsonString()));

record Sub(string Path, string Rel, string Lang, bool Hi, string Encoding);

record Video(string Name, string Path, bool Sio, string Hash, long Size, List<Sub> Subs);
