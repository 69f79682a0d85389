using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using AppKit;

namespace App.Embedding
{
	public partial class FfmpegDownloader
	{
		/// <summary>
		/// Downloads the gzip at the download url, reporting progress on the main thread, and
		/// installs the executable it holds when its SHA-1 matches. False on any failure or cancel.
		/// </summary>
		public async Task<bool> DownloadAsync()
		{
			try
			{
				using (var client = new HttpClient())
				using (HttpResponseMessage response = await client.GetAsync(_downloadUrl, HttpCompletionOption.ResponseHeadersRead))
				using (Stream body = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
				{
					var progress = new DownloadProgressEventArgs();
					progress.SetTotalBytes(response.Content.Headers.ContentLength ?? 0);
					var compressed = new MemoryStream();
					var watch = Stopwatch.StartNew();
					byte[] buffer = new byte[81920];
					int read;
					while ((read = await body.ReadAsync(buffer, 0, buffer.Length)) > 0 && !_cancelRequested)
					{
						compressed.Write(buffer, 0, read);
						progress.SetBytesReceived(compressed.Length);
						progress.SetElapsedSeconds(watch.Elapsed.TotalSeconds);
						progress.SetBytesPerSecond(compressed.Length / Math.Max(watch.Elapsed.TotalSeconds, 0.001));
						NSApplication.SharedApplication.InvokeOnMainThread(() => Progress?.Invoke(this, progress));
					}
					// Unpacking and checking come next; the window shows its "preparing" text meanwhile.
					progress.SetIsIndeterminate(true);
					NSApplication.SharedApplication.InvokeOnMainThread(() => Progress?.Invoke(this, progress));

					using (MemoryStream executable = _cancelRequested ? null : await DecompressAsync(compressed))
					{
						if (executable == null || await ComputeSHA1Async(executable) != _sha1 || _cancelRequested)
						{
							return false;
						}
						File.WriteAllBytes(CachedExecutableFile, executable.ToArray());
						if (chmod(CachedExecutableFile, 0x1ED) != 0) // 0755
						{
							return false;
						}
						File.WriteAllText(CachedSha1File, _sha1);
						return true;
					}
				}
			}
			catch (Exception)
			{
				// intentionally unhandled. any failure means not installed.
				return false;
			}
		}
	}
}
