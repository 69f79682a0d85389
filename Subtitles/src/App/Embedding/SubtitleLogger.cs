/*
 * Writes log lines tagged DEBUG, WARNING or ERROR to the console and, when a log file was opened,
 * to that file. Info messages appear only when SUBTITLES_DEBUG is set to a non-empty value or a
 * log file is open. Create opens a file only if one of its candidate paths already exists, so
 * writing a file log is turned on by creating that file beforehand. CreateDefault looks for
 * Subtitles.txt on the desktop.
 */
using System;
using Subtitles2;
using System.IO;
using System.Text;

namespace App.Embedding
{
	public class SubtitleLogger : ILogWriter
	{
		FileStream outputFile;
		public SubtitleLogger()
		{
		}

		public void WriteInfo (string message, params object[] args)
		{
			bool shouldLog = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SUBTITLES_DEBUG")) || outputFile != null;
			if (shouldLog)
			{
				Log ("DEBUG", message, args);
			}
		}

		public void WriteWarning (string message, params object[] args)
		{
			Log ("WARNING", message, args);
		}

		public void WriteError (string message, params object[] args)
		{
			Log ("ERROR", message, args);
		}

		void Log (string level, string message, object[] values)
		{
			if (values != null) {
				for (int i = 0; i < values.Length; i ++) {
					// Byte-array arguments are decoded as UTF-8 so the message shows text instead
					// of the type name.
					if (values[i] is byte[] bytes) {
						try {
							var str = Encoding.UTF8.GetString(bytes);
							values[i] = str;
						} catch (Exception) { }
					}
				}
			}
			string msg = string.Format(message, values);
			string formattedMessage = string.Format("[{0}]: {1}", level, msg);
			if (outputFile != null) {
				try {
					// Each message gets its own writer on the shared stream and is flushed
					// immediately.
					var writer = new StreamWriter(outputFile);
					writer.WriteLine(formattedMessage);
					writer.Flush();
				} catch (Exception) { }
			}
			Console.WriteLine(formattedMessage);
		}

		static FileStream CreateFileOrNull (string basePath)
		{
			if (!string.IsNullOrEmpty(basePath)) {
				var ext = Path.GetExtension(basePath);
				// Candidate paths: for "Subtitles.txt" these are "Subtitles.txt",
				// "Subtitles.txt.txt" and "Subtitles".
				var paths = new string [] {
					basePath,
					basePath + ext,
					basePath.Substring(0, basePath.Length - ext.Length)
				};
				foreach (var _path in paths) {
					try {
						if (File.Exists(_path)) {
							// File.Create truncates the existing file, so each logger starts with
							// an empty log.
							return File.Create(_path);
						}
					}
					catch (Exception) { }
				}
			}
			return null;
		}

		public static SubtitleLogger Create (string outputFilePath)
		{
			var log = new SubtitleLogger ();
			log.outputFile = CreateFileOrNull (outputFilePath);
			return log;
		}

		public static SubtitleLogger CreateDefault ()
		{
			var desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			var path = Path.Combine (desktopFolder, "Subtitles.txt");
			return Create (path);
		}
	}
}
