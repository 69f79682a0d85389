/*
 * Provides a client for a subtitle web API that searches for subtitles by a media file's hash and
 * size, identifies media from a filename, and reports subtitle matches back. Each public call
 * builds a dictionary of parameters and passes it to Get, which signs the same parameters into an
 * authorization header through CalculateSignature and sends them as a query string or form body.
 * Options must be set before any request, because signing calls it. JSON responses are read with
 * DataContractJsonSerializer into SearchResponse, Subtitle or MediaInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.IO.Compression;
using System.Net.Http.Headers;

namespace Subtitles2
{
	public class SubtitlesClient
	{
		private const string kApiUrl = "http://api.subtitles.io/api/v2";
		/// <summary>
		/// Supplies the keyed transform that turns the private key and the sorted parameter string
		/// into signature bytes; it is dereferenced on every request.
		/// </summary>
		private IDataTransform options;
		private ILogFormatter logger;
		private string[] languages;

		private readonly string publicKey;
		/// <summary>
		/// Stored as UTF-8 bytes so it can be passed straight to Options.Transform.
		/// </summary>
		private readonly byte[] privateKey;

		private static byte[] Utf8(string s)
		{
			return Encoding.UTF8.GetBytes(s);
		}

		public SubtitlesClient(string publicKey, string privateKey)
		{
			this.publicKey = publicKey;
			this.privateKey = Utf8(privateKey);
		}

		public IDataTransform Options
		{
			get { return options; }
			set { options = value; }
		}

		public ILogFormatter Logger
		{
			get { return logger; }
			set { logger = value; }
		}

		public string[] Languages
		{
			get { return languages; }
			set { languages = value; }
		}


		// Escape a string according to the URI spec.
		private static string Escape(string s)
		{
			if (s == null)
				throw new ArgumentNullException("s");

			// Short strings are escaped in one call; longer ones are escaped in chunks of at most
			// 32766 characters, so 70000 characters become chunks of 32766, 32766 and 4468.
			if (s.Length <= 32766)
				return Uri.EscapeDataString(s);


			var sb = new StringBuilder(s.Length * 2);

			var index = 0;
			while (index < s.Length)
			{
				var length = Math.Min(s.Length - index, 32766);
				var subStr = s.Substring(index, length);

				sb.Append(Uri.EscapeDataString(subStr));

				index += subStr.Length;
			}

			return sb.ToString();
		}

		private static string EncodeParameters(IEnumerable<KeyValuePair<string, string>> parameters)
		{
			var items = new List<string>();

			foreach (var item in parameters)
				items.Add(String.Format("{0}={1}", Escape(item.Key), Escape(item.Value)));

			return String.Join("&", items);
		}

		/// <summary>
		/// Builds the same key=value pairs as EncodeParameters but sorts them ordinally first, so
		/// the signature does not depend on dictionary enumeration order. The joined string is
		/// encoded as UTF-8, transformed with the private key, and returned as Base64.
		/// </summary>
		private string CalculateSignature(IEnumerable<KeyValuePair<string, string>> parameters)
		{
			var items = new List<string>();

			foreach (var item in parameters)
				items.Add(String.Format("{0}={1}", Escape(item.Key), Escape(item.Value)));

			items.Sort((l, r) => StringComparer.Ordinal.Compare(l, r));

			var input = String.Join("&", items);
			var inputBytes = Utf8(input);

			var signatureBytes = Options.Transform(privateKey, inputBytes);

			return Convert.ToBase64String(signatureBytes);
		}

		/// <summary>
		/// The header value has the form "publicKey:signature".
		/// </summary>
		private string Authorization(IEnumerable<KeyValuePair<string, string>> parameters)
		{
			return String.Format("{0}:{1}", publicKey, CalculateSignature(parameters));
		}

		private void Info(string format, params object[] args)
		{
			if (Logger != null)
				Logger.Info(format, args);
		}

		private void Warning(string format, params object[] args)
		{
			if (Logger != null)
				Logger.Warning(format, args);
		}

		private void Error(string format, params object[] args)
		{
			if (Logger != null)
				Logger.Error(format, args);
		}

		/// <summary>
		/// Returns null when the response status is not a success or the body has no subtitle list;
		/// otherwise it returns subtitles grouped by their language code. Languages must be set,
		/// because String.Join throws on a null array.
		/// </summary>
		public async Task<Dictionary<string, List<Subtitle>>> SearchByFileAsync(Stream stream, string path)
		{
			var ret = await OpenSubtitlesClient.ComputeStreamHashAsync(stream);
			var size = ret.Item2;
			var hash = ret.Item1;

			var extraArgs = new Dictionary<string, string>();
			extraArgs["lang"] = String.Join(",", Languages);
			extraArgs["filename"] = Path.GetFileName(path);
			extraArgs["filename_path"] = path;
			extraArgs["file_size"] = String.Format("{0}", size);
			extraArgs["file_hash"] = hash;

			// Any null parameter value, such as a null hash, makes Escape throw before the request
			// is sent.
			var res = await Get("/search", extraArgs);
			if (!res.IsSuccessStatusCode)
				return null;
			
			var jsonBytes = await res.Content.ReadAsByteArrayAsync();
			var serializer = new DataContractJsonSerializer(typeof(SearchResponse));
			var searchResponse = serializer.ReadObject(new MemoryStream(jsonBytes)) as SearchResponse;
			
			if (searchResponse == null || searchResponse.Subtitles == null)
				return null;

			// Groups results by Language, so two results in "en" and one in "fr" give an "en" list
			// of two and an "fr" list of one, each in response order.
			var map = new Dictionary<string, List<Subtitle>>();
			foreach (var subtitle in searchResponse.Subtitles)
			{
				List<Subtitle> list;
				if (!map.TryGetValue(subtitle.Language, out list))
				{
					list = new List<Subtitle>();

					map[subtitle.Language] = list;
				}

				list.Add(subtitle);
			}

			var searchParamBuilder = new StringBuilder();
			foreach (var kv in extraArgs)
			{
				if (searchParamBuilder.Length > 0)
					searchParamBuilder.Append(", ");
				searchParamBuilder.AppendFormat("'{0}' => '{1}'", kv.Key, kv.Value);
			}

			var subtitleCount = 0;
			var subtitleListBuilder = new StringBuilder();
			foreach (var kv in map)
			{
				subtitleCount += kv.Value.Count;
				subtitleListBuilder.AppendFormat("\n{0} => {1} results:", kv.Key, kv.Value.Count);
				foreach (var subtitle in kv.Value)
					subtitleListBuilder.AppendFormat("\n\t{0}", subtitle);
			}

			// The doubled braces print literal braces, giving a message such as "{'lang' => 'en',
			// ...} returned 3 results:" followed by one block per language.
			Info("subtitles.io search with parameters {{{0}}} returned {1} results:{2}", searchParamBuilder, subtitleCount, subtitleListBuilder);

			return map;
		}

		/// <summary>
		/// Returns null on a failed status, and also when the body does not deserialize to
		/// MediaInfo.
		/// </summary>
		public async Task<MediaInfo> IdentifyAsync(string filename)
		{
			var extraArgs = new Dictionary<string, string>();
			extraArgs.Add("filename", filename);

			var res = await Get("/identify", extraArgs);
			if (!res.IsSuccessStatusCode)
				return null;
			
			var jsonBytes = await res.Content.ReadAsByteArrayAsync();
			var serializer = new DataContractJsonSerializer(typeof(MediaInfo));
			return serializer.ReadObject(new MemoryStream(jsonBytes)) as MediaInfo;
		}

		/// <summary>
		/// Sent as a POST with fuzzy encoded as "1" or "0"; the status code is logged and only
		/// success or failure is returned.
		/// </summary>
		public async Task<bool> SyncAsync(string hash, long size, string filename, string lang, bool fuzzy, string url)
		{
			var extraArgs = new Dictionary<string, string>();
			extraArgs["file_hash"] = hash;
			extraArgs["file_size"] = String.Format("{0}", size);
			extraArgs["filename"] = filename;
			extraArgs["lang"] = lang;
			extraArgs["fuzzy"] = fuzzy ? "1" : "0";
			extraArgs["url"] = url;

			var res = await Get("/sync", extraArgs, true);
			Info("subtitles.io sync of {0} for {1} returned {2}", url, filename, (int)res.StatusCode);
			return res.IsSuccessStatusCode;
		}

		/// <summary>
		/// Signs and encodes the same parameter set, so the query or body matches what was signed
		/// apart from ordering. A new HttpClient is created for each call.
		/// </summary>
		private async Task<HttpResponseMessage> Get(string uri, IEnumerable<KeyValuePair<string, string>> extraArgs, bool post = false)
		{
			var httpClient = new HttpClient();
			var authHeader = new AuthenticationHeaderValue("SIO-Signature", Authorization(extraArgs));
			httpClient.DefaultRequestHeaders.Authorization = authHeader;

			// The SUBTITLESIO_URL environment variable, when set, replaces the default base URL,
			// and the endpoint path is appended to it.
			var url = (Environment.GetEnvironmentVariable("SUBTITLESIO_URL") ?? kApiUrl) + uri;
			var args = EncodeParameters(extraArgs);


			if (post)
			{
				var postContent = new ByteArrayContent(Utf8(args));
				postContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
				return await httpClient.PostAsync(url, postContent);
			}

			var sep = "?";
			if (url.Contains(sep))
				sep = "&";

			url = url + sep + args;
			return await httpClient.GetAsync(url);
		}
	}

	[DataContract]
	class SearchResponse
	{
		[DataMember(Name = "subtitles")]
		internal List<Subtitle> Subtitles;
	}

	/// <summary>
	/// Populated by DataContractJsonSerializer from the JSON keys named in the DataMember
	/// attributes; the constructor is only for building instances in code.
	/// </summary>
	[DataContract]
	public class Subtitle
	{
		public Subtitle(string url,
		                string fileName,
		                string format,
		                string language,
		                bool hearingImpaired)
		{
			this.Url = url;
			this.FileName = fileName;
			this.Format = format;
			this.Language = language;
			this.HearingImpaired = hearingImpaired;
		}

		[DataMember(Name = "url")]
		public string Url { get; internal set; }

		[DataMember(Name = "filename")]
		public string FileName { get; internal set; }

		[DataMember(Name = "format")]
		public string Format { get; internal set; }

		[DataMember(Name = "lang")]
		public string Language { get; internal set; }

		[DataMember(Name = "hearing_impaired")]
		public bool HearingImpaired { get; internal set; }

		public override string ToString()
		{
			return String.Format("[Subtitle: Url={0}, Filename={1}, Format={2}, Language={3}, HearingImpaired={4}]", Url, FileName, Format, Language, HearingImpaired);
		}
	}

	[DataContract]
	public class MediaInfo
	{
		public MediaInfo()
		{
			
		}

		[DataMember(Name = "title")]
		public string Title { get; internal set; }

		[DataMember(Name = "kind")]
		internal string Kind;
		/// <summary>
		/// Maps "movie" to Middle and "series" to Final; any other value, including a missing kind,
		/// gives Initial.
		/// </summary>
		public MediaKind GetKind()
		{
			{
				switch (Kind)
				{
					case "movie":
						return MediaKind.Middle;
					case "series":
						return MediaKind.Final;
					default:
						return MediaKind.Initial;
				}
			}
		}

		[DataMember(Name = "year")]
		public int Year { get; internal set; }

		/// <summary>
		/// Stays 0 when the JSON omits end_year, as do Year, Runtime and Season.
		/// </summary>
		[DataMember(Name = "end_year")]
		public int EndYear { get; internal set; }

		[DataMember(Name = "country")]
		public string Country { get; internal set; }

		[DataMember(Name = "imdb_id")]
		public string ImdbId { get; internal set; }

		[DataMember(Name = "runtime")]
		public int Runtime { get; internal set; }

		[DataMember(Name = "season")]
		public int Season { get; internal set; }

		[DataMember(Name = "episodes")]
		public int[] Episodes { get; internal set; }

	}
}
