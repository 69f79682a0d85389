/*
 * Finds or fetches an ffmpeg executable kept in a per-user cache folder and hands it to a
 * SubtitleEncoder. GetEncoderAsync first asks IsInstalled, which checks that the cached executable
 * and its stored hash file exist and that the hash matches the expected one; if not, it falls back
 * to DownloadAsync and gives null when that yields false. The cache paths come from static
 * properties that create the folder lazily under a shared lock. The file also provides gzip
 * decompression and SHA-1 helpers, a progress event with its argument type, and a byte-size
 * formatter used to print progress.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace App.Embedding
{
	public partial class FfmpegDownloader
	{
		/// <summary>
		/// Cache folder shared by all instances; if left empty, it is set on first path access to
		/// LocalApplicationData/ffmpeg.
		/// </summary>
		public static string InstallDirectory;

		static object _lock = new object();

		readonly string _downloadUrl;
		/// <summary>
		/// Expected lowercase hex SHA-1; IsInstalled fills it from the cached executable when none
		/// was given.
		/// </summary>
		string _sha1;
		bool _cancelRequested;

		public FfmpegDownloader(string downloadUrl, string sha1)
		{
			_downloadUrl = downloadUrl;
			_sha1 = sha1;
		}

		event DownloadProgressHandler Progress;

		public void AddProgressHandler(DownloadProgressHandler handler)
		{
			Progress += handler;
		}

		public void RemoveProgressHandler(DownloadProgressHandler handler)
		{
			Progress -= handler;
		}

		/// <summary>
		/// Cancel the current operation if any running.
		/// </summary>
		public void Cancel()
		{
			_cancelRequested = true;
		}

		public bool IsConfigured()
		{
			// True only when both a URL and an expected hash were supplied.
			return !string.IsNullOrEmpty(_downloadUrl) && !string.IsNullOrEmpty(_sha1);
		}

		/// <summary>
		/// Determines whether the cached binaries is valid
		/// </summary>
		/// <returns><c>true</c> if is valid; otherwise, <c>false</c>.</returns>
		public bool IsInstalled()
		{
			if (File.Exists(CachedExecutableFile) && File.Exists(CachedSha1File))
			{
				// With no expected hash, the executable's own hash becomes the expectation, so
				// only the stored hash file is checked against it.
				if (string.IsNullOrEmpty(_sha1))
				{
					try
					{
						using (Stream stream = File.OpenRead(CachedExecutableFile))
						{
							_sha1 = ComputeSHA1(stream);
						}
					}
					catch (IOException)
					{
						// intentionally unhandled. failure is fine.
					}
					catch (UnauthorizedAccessException)
					{
						// intentionally unhandled. failure is fine.
					}
				}

				try
				{
					string cachedSha1 = File.ReadAllText(CachedSha1File);
					// Exact ordinal comparison, so any difference in case or trailing whitespace
					// in the stored file means not installed.
					return cachedSha1 == _sha1;
				}
				catch (IOException)
				{
					// intentionally unhandled. failure is fine.
				}
				catch (UnauthorizedAccessException)
				{
					// intentionally unhandled. failure is fine.
				}
			}

			// Missing files or an unreadable hash file both report not installed.
			return false;
		}

		/// <summary>
		/// Gets the encoder, downloading the binaries first when they are not installed.
		/// </summary>
		/// <returns>The encoder, or <c>null</c> if the download failed</returns>
		public async Task<SubtitleEncoder> GetEncoderAsync()
		{
			if (!IsInstalled())
			{
				// DownloadAsync returning false makes the whole call give null instead of an
				// encoder.
				if (!await DownloadAsync())
				{
					return null;
				}
			}

			return new SubtitleEncoder(CachedExecutableFile);
		}

		#region Support Methods

		private static Task<MemoryStream> DecompressAsync(Stream stream)
		{
			// Runs on the thread pool and yields null on any failure instead of throwing.
			var task = Task.Run(() =>
			{
				var ms = new MemoryStream();
				try
				{
					stream.Position = 0;
					// Disposing the GZipStream also closes the input stream, so callers cannot
					// reuse it afterwards.
					using (GZipStream unzip = new GZipStream(stream, CompressionMode.Decompress))
					{
						unzip.CopyTo(ms);
					}

					// Rewound so the caller can read the decompressed bytes from the start.
					ms.Position = 0;
				}
				catch (Exception)
				{
					// intentionally unhandled. failure is fine.
					return null;
				}

				return ms;
			});

			return task;
		}

		private static string ComputeSHA1(Stream stream)
		{
			using (var hashAlgorithm = new SHA1Managed())
			{
				stream.Position = 0;
				byte[] hash = hashAlgorithm.ComputeHash(stream);
				// Rewound again so the same stream can be written or read after hashing.
				stream.Position = 0;

				// Example: hash bytes AB 01 become "AB-01", then "ab01".
				return BitConverter
					.ToString(hash)
					.Replace("-", string.Empty)
					.ToLowerInvariant();
			}
		}

		private static Task<string> ComputeSHA1Async(Stream stream)
		{
			return Task.Run(() => ComputeSHA1(stream));
		}

		private static void InitializeCacheDir()
		{
			// The lock only guards picking the default folder; CreateDirectory below does nothing
			// if the folder already exists.
			lock (_lock)
			{
				if (string.IsNullOrEmpty(InstallDirectory))
				{
					string localAppDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
					InstallDirectory = Path.Combine(localAppDataDir, "ffmpeg");
				}
			}

			Directory.CreateDirectory(InstallDirectory);
		}

		private static string CachedExecutableFile
		{
			get
			{
				InitializeCacheDir();

				var extension = string.Empty;

				// Adds ".exe" on every platform other than Unix and MacOSX.
				if (!System.Environment.OSVersion.Platform.IsUnixLike())
				{
					extension = ".exe";
				}

				return Path.Combine(InstallDirectory, "ffmpeg" + extension);
			}
		}

		private static string CachedSha1File
		{
			get
			{
				InitializeCacheDir();

				return Path.Combine(InstallDirectory, "ffmpeg.sha1");
			}
		}

		public class DownloadProgressEventArgs : EventArgs
		{
			long _totalBytes;
			long _bytesReceived;
			double _bytesPerSecond;
			double _elapsedSeconds;
			bool _isIndeterminate;

			public long TotalBytes()
			{
				return _totalBytes;
			}

			internal void SetTotalBytes(long value)
			{
				_totalBytes = value;
			}

			public long BytesReceived()
			{
				return _bytesReceived;
			}

			internal void SetBytesReceived(long value)
			{
				_bytesReceived = value;
			}

			public double BytesPerSecond()
			{
				return _bytesPerSecond;
			}

			internal void SetBytesPerSecond(double value)
			{
				_bytesPerSecond = value;
			}

			public double ElapsedSeconds()
			{
				return _elapsedSeconds;
			}

			internal void SetElapsedSeconds(double value)
			{
				_elapsedSeconds = value;
			}

			public bool IsIndeterminate()
			{
				return _isIndeterminate;
			}

			internal void SetIsIndeterminate(bool value)
			{
				_isIndeterminate = value;
			}

			public string FormatBytes(long value)
			{
				return value.ToHumanReadableSize();
			}

			public double Progress()
			{
				// Example: 512 of 2048 bytes gives 0.25; an unknown total of 0 gives -1.
				return TotalBytes() > 0 ? (double)BytesReceived() / (double)TotalBytes() : -1;
			}

			/// <summary>
			/// Example: prefix "Downloading", 1536 received of 1048576 gives "Downloading 1.50 KB /
			/// 1.00 MB"; in indeterminate mode only the fallback is returned.
			/// </summary>
			public string FormatProgress(string prefix, string fallback)
			{
				if (IsIndeterminate())
				{
					return fallback;
				}

				string str;

				if (TotalBytes() > 0)
				{
					str = string.Format("{0} / {1}", FormatBytes(BytesReceived()), FormatBytes(TotalBytes()));
				}
				else
				{
					str = FormatBytes(BytesReceived());
				}

				if (!string.IsNullOrEmpty(prefix))
				{
					str = prefix + " " + str;
				}

				return str;
			}
		}

		[DllImport("libc", SetLastError = true)]
		private static extern int chmod(string filename, uint mode);
		public delegate void DownloadProgressHandler(object sender, DownloadProgressEventArgs progress);
		#endregion
	}

	internal static class PlatformExtensions
	{
		public static bool IsUnixLike(this PlatformID p)
		{
			return p == PlatformID.MacOSX || p == PlatformID.Unix;
		}
	}

	internal static class ByteSizeFormatter
	{
		private const int DecimalPlacesDefault = 2;

		private static readonly System.Collections.Generic.IList<string> s_fileSizeMeasures
			= new System.Collections.Generic.List<string>() { "B", "KB", "MB", "GB", "TB" };

		public static string ToHumanReadableSize(this long bytes)
		{
			// Magnitude is the floor of the base-1024 log; zero or negative sizes use 0. Example:
			// 1536 gives 1.06, so 1, and 1.5 KB.
			var mag = Math.Floor((bytes > 0 ? Math.Log(bytes) : 0) / Math.Log(1024));
			// Capped at the last unit, so very large sizes are shown in TB.
			mag = Math.Min(mag, s_fileSizeMeasures.Count - 1);
			double adj = bytes / (Math.Pow(1024, mag));
			// Bytes print without decimals ("500 B"), larger units with two, using the current
			// culture's number format.
			return adj.ToString(Math.Abs(mag) < double.Epsilon ? "F0" : "F" + DecimalPlacesDefault) + ' ' + s_fileSizeMeasures[(int)mag];
		}
	}
}
