/*
 * Adds a subtitle file to a video with ffmpeg, either as a soft track or burned into the picture.
 * A caller sets the input path, output path and data provider, adds progress handlers, then awaits
 * ConvertVideo; Stop can be called during the run to kill ffmpeg. ConvertVideo writes the subtitle
 * bytes to a temporary file, builds one of two argument lists, reads ffmpeg's progress lines to
 * raise Progress on the main thread, and maps each way the run can end to an EncodeResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AppKit;
using Subtitles2;

namespace App.Embedding
{
	/// <summary>
	/// Runs ffmpeg to add a subtitle track to a video, or to burn the subtitles into its picture.
	/// </summary>
	public class SubtitleEncoder
	{
		readonly string _ffmpegPath;
		string _inputPath;
		string _outputPath;
		IDataProvider _dataProvider;
		/// <summary>
		/// Holds the running ffmpeg so Stop can kill it while ConvertVideo is waiting on its
		/// output.
		/// </summary>
		Process _process;
		bool _stopRequested;
		/// <summary>
		/// Stays 0 until ffmpeg logs the input's length; progress is reported only once it is
		/// positive, since it is the divisor.
		/// </summary>
		double _duration;

		public SubtitleEncoder(string ffmpegPath)
		{
			_ffmpegPath = ffmpegPath;
		}

		event EncodingProgressHandler Progress;

		public void AddProgressHandler(EncodingProgressHandler handler)
		{
			Progress += handler;
		}

		public void SetInputPath(string path)
		{
			_inputPath = path;
		}

		public void SetOutputPath(string path)
		{
			_outputPath = path;
		}

		public void SetDataProvider(IDataProvider provider)
		{
			_dataProvider = provider;
		}

		public static string[] OutputFileTypes()
		{
			return new string[] { "mp4", "m4v", "mov", "mkv", "avi" };
		}

		public bool SupportsSoftSubtitles()
		{
			return SubtitleCodec() != null;
		}

		string SubtitleCodec()
		{
			// mp4, m4v and mov take mov_text, mkv takes srt; avi or any other extension gives
			// null, which makes ConvertVideo burn instead.
			switch (Path.GetExtension(_outputPath ?? string.Empty).ToLowerInvariant())
			{
				case ".mp4": case ".m4v": case ".mov": return "mov_text";
				case ".mkv": return "srt";
				default: return null;
			}
		}

		public void Stop()
		{
			// The flag is set before the kill so ConvertVideo reports Alternate rather than
			// treating the killed process's nonzero exit code as Lifetime.
			_stopRequested = true;
			try
			{
				_process?.Kill();
			}
			catch (Exception)
			{
				// intentionally unhandled. ffmpeg has not started or has already ended.
			}
		}

		public async Task<EncodeResult> ConvertVideo(string subtitleFile, bool burn, string language)
		{
			byte[] data = _dataProvider?.GetData(subtitleFile);
			// A missing provider or empty data returns Extended before any file is written.
			if (data == null || data.Length == 0)
			{
				return EncodeResult.Extended;
			}
			// The extension is compared without its dot and in lower case, e.g. "Movie.MKV" gives
			// "mkv", which is accepted.
			if (Array.IndexOf(OutputFileTypes(), Path.GetExtension(_outputPath ?? string.Empty).TrimStart('.').ToLowerInvariant()) < 0)
			{
				return EncodeResult.Extra;
			}
			// e.g. an avi output with burn false still burns, since avi has no subtitle codec.
			burn = burn || !SupportsSoftSubtitles();
			// A random name lets runs happen side by side, and the subtitle's own extension is
			// kept so ffmpeg can recognise the format.
			string tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(subtitleFile));
			try
			{
				File.WriteAllBytes(tempFile, data);
				if (burn)
				{
					FontConfigurator.Configure(Path.GetDirectoryName(_ffmpegPath));
				}
			}
			catch (Exception)
			{
				return EncodeResult.Bundle;
			}

			var info = new ProcessStartInfo(_ffmpegPath) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			var args = new List<string> { "-nostdin", "-y", "-i", _inputPath };
			if (burn)
			{
				// Burning maps the first video stream and any audio ("0:a?" allows none), redraws
				// the video through the subtitles filter and copies the audio.
				args.AddRange(new[] { "-map", "0:v:0", "-map", "0:a?", "-vf", "subtitles=" + tempFile, "-c:a", "copy" });
				foreach (KeyValuePair<string, string> variable in FontConfigurator.GetEnvironmentVariables(Path.GetDirectoryName(_ffmpegPath)))
				{
					info.Environment[variable.Key] = variable.Value;
				}
			}
			else
			{
				// Soft subtitles add the temp file as a second input and map its first stream as
				// "1:0"; video and audio are copied untouched and only the subtitle stream is
				// encoded.
				args.AddRange(new[] { "-i", tempFile, "-map", "0:v:0", "-map", "0:a?", "-map", "1:0", "-c:v", "copy", "-c:a", "copy", "-c:s", SubtitleCodec() });
				Language lang = string.IsNullOrEmpty(language) ? null : Language.FromCode(language);
				if (lang != null)
				{
					// The tag goes on the first subtitle stream, and only when Language.FromCode
					// finds the code.
					args.AddRange(new[] { "-metadata:s:s:0", "language=" + lang.ThreeLetterCode });
				}
			}
			// Progress goes to stdout as key=value lines while -nostats stops the stats line on
			// stderr; the output path comes last.
			args.AddRange(new[] { "-progress", "pipe:1", "-nostats", _outputPath });
			// ArgumentList passes each argument separately, so paths with spaces need no quoting.
			args.ForEach(info.ArgumentList.Add);

			try
			{
				using (_process = new Process { StartInfo = info })
				{
					// The input's length comes from the first "Duration: 00:01:30.53" line ffmpeg logs.
					_process.ErrorDataReceived += (sender, e) => {
						Match match = Regex.Match(e.Data ?? string.Empty, @"Duration: (\d+):(\d+):(\d+\.\d+)");
						if (match.Success && _duration == 0)
						{
							// e.g. "Duration: 00:01:30.53" gives 0*3600 + 1*60 + 30.53 = 90.53
							// seconds; the check on 0 keeps the first match only.
							_duration = int.Parse(match.Groups[1].Value) * 3600 + int.Parse(match.Groups[2].Value) * 60 + double.Parse(match.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture);
						}
					};
					var watch = Stopwatch.StartNew();
					try
					{
						_process.Start();
					}
					catch (Exception)
					{
						// Failing to launch ffmpeg, e.g. a wrong path, returns
						// SubscriptionAlternate.
						return EncodeResult.SubscriptionAlternate;
					}
					// Reading stderr asynchronously both feeds the Duration handler and keeps its
					// pipe draining while the loop below reads stdout, so a full stderr buffer
					// cannot stall ffmpeg.
					_process.BeginErrorReadLine();

					// "-progress pipe:1" writes key=value lines; out_time_us is how far the output has got.
					string line;
					long microseconds;
					while ((line = await _process.StandardOutput.ReadLineAsync()) != null)
					{
						if (_duration > 0 && line.StartsWith("out_time_us=") && long.TryParse(line.Substring(12), out microseconds))
						{
							// e.g. out_time_us=45265000 with a duration of 90.53 gives 45.265 /
							// 90.53 = 0.5; Math.Min caps overshoot at 1.
							var progress = new EncodingProgressEventArgs(Math.Min(1, microseconds / 1e6 / _duration), watch.Elapsed.TotalSeconds);
							// Handlers run on the main thread so they can update AppKit controls;
							// each callback uses its own progress value.
							NSApplication.SharedApplication.InvokeOnMainThread(() => Progress?.Invoke(this, progress));
						}
					}
					// stdout has closed by now; waiting for exit makes ExitCode readable.
					await _process.WaitForExitAsync();

					// Checked before the exit code, since a killed process also exits nonzero.
					if (_stopRequested)
					{
						return EncodeResult.Alternate;
					}
					if (_process.ExitCode != 0)
					{
						return EncodeResult.Lifetime;
					}
					// A zero exit code with a missing or empty output file returns
					// BundleAlternate.
					return File.Exists(_outputPath) && new FileInfo(_outputPath).Length > 0 ? EncodeResult.WasSuccessful : EncodeResult.BundleAlternate;
				}
			}
			finally
			{
				// Runs on every return inside the try, including a failed start or a stop.
				File.Delete(tempFile);
			}
		}

		public class EncodingProgressEventArgs : EventArgs
		{
			readonly double _percentComplete;
			readonly double _elapsedSeconds;

			public EncodingProgressEventArgs(double percentComplete, double elapsedSeconds)
			{
				_percentComplete = percentComplete;
				_elapsedSeconds = elapsedSeconds;
			}

			/// <summary>
			/// A fraction from 0 to 1, the range of the window's progress indicator.
			/// </summary>
			public double PercentComplete()
			{
				return _percentComplete;
			}

			public string Status(string prefix)
			{
				// {1:0} rounds to a whole number, e.g. prefix "Encoding" and 0.426 give "Encoding
				// 43%".
				return string.Format("{0} {1:0}%", prefix, _percentComplete * 100);
			}

			/// <summary>
			/// Seconds left at the speed so far, e.g. a quarter done after 10 seconds gives 30; 0
			/// before any progress.
			/// </summary>
			public double TimeRemaining()
			{
				return _percentComplete > 0 ? _elapsedSeconds * (1 - _percentComplete) / _percentComplete : 0;
			}
		}

		public delegate void EncodingProgressHandler(object sender, EncodingProgressEventArgs progress);
	}
}
