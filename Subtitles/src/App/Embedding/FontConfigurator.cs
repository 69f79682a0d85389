/*
 * Prepares a fontconfig setup for an ffmpeg process in a "fontconfig" folder inside the directory
 * that contains baseDir. Configure writes fonts.conf once from the embedded "FFmpeg.fonts.xml"
 * resource, filling in the system font folder and a cache folder, and GetEnvironmentVariables
 * returns the variables that point a process at those paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace App.Embedding
{
	internal static class FontConfigurator
	{
		public static bool Configure(string baseDir)
		{
			string destinationDir = GetFontConfigurationDir(baseDir);

			if (!File.Exists(destinationDir))
			{
				Directory.CreateDirectory(destinationDir);
			}

			var destinationFile = GetFontConfigurationFile(baseDir);

			// An existing fonts.conf is kept as is, so a changed font or cache path only takes
			// effect after it is deleted.
			if (!File.Exists(destinationFile))
			{
				MemoryStream mk = new MemoryStream();

				using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("FFmpeg.fonts.xml"))
				{
					stream.CopyTo(mk);
				}

				var arr = mk.ToArray();

				var fontConfigStr = Encoding.UTF8.GetString(arr);

				var cacheDir = GetFontConfigurationCacheDir(baseDir);
				if (!File.Exists(cacheDir))
				{
					Directory.CreateDirectory(cacheDir);
				}

				// Placeholders in the resource are replaced with plain path strings.
				fontConfigStr = fontConfigStr.Replace("$FONTDIR", GetFontDir());
				fontConfigStr = fontConfigStr.Replace("$CACHEDIR", cacheDir);

				File.WriteAllBytes(destinationFile, Encoding.UTF8.GetBytes(fontConfigStr));
			}

			return true;
		}

		public static IDictionary<string, string> GetEnvironmentVariables(string baseDir)
		{
			var dic = new Dictionary<string, string>();
			dic.Add("FONTCONFIG_PATH", GetFontConfigurationDir(baseDir));
			dic.Add("FC_CONFIG_DIR", GetFontConfigurationDir(baseDir));
			dic.Add("FC_CONFIG_FILE", GetFontConfigurationFile(baseDir));
			return dic;
		}

		static string GetFontConfigurationDir(string baseDir)
		{
			// Uses the parent of baseDir. Example: "/home/u/ffmpeg/ffmpeg" gives
			// "/home/u/ffmpeg/fontconfig".
			return Path.Combine(Path.GetDirectoryName(baseDir), "fontconfig");
		}

		static string GetFontConfigurationFile(string baseDir)
		{
			return Path.Combine(GetFontConfigurationDir(baseDir), "fonts.conf");
		}

		static string GetFontDir()
		{
			if (System.Environment.OSVersion.Platform.IsUnixLike())
			{
				// Unix-like systems other than Linux, such as macOS, get /Library/Fonts.
				return System.OperatingSystem.IsLinux() ? "/usr/share/fonts" : "/Library/Fonts";
			}
			else
			{
				var winDir = System.Environment.GetEnvironmentVariable("WINDIR");
				if (string.IsNullOrEmpty(winDir))
				{
					// Falls back to the default Windows folder when WINDIR is unset.
					winDir = "C:\\Windows";
				}

				return Path.Combine(winDir, "Fonts");
			}
		}

		static string GetFontConfigurationCacheDir(string baseDir)
		{
			return Path.Combine(GetFontConfigurationDir(baseDir), "cache");
		}
	}
}
