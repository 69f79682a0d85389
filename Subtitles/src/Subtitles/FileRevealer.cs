// Language names for the windows, and opening or revealing a file through the workspace (Finder).
using System.Globalization;
using System.IO;
using AppKit;
using Subtitles2;

namespace Subtitles
{
	public static class FileRevealer
	{
		/// <summary>
		/// The language's name in the user's language, for example "French" for "fr"; null for a
		/// code that Language does not list.
		/// </summary>
		public static string LanguageNameForCode (string code)
		{
			CultureInfo culture = CultureForCode (code);
			return culture == null ? null : culture.DisplayName;
		}

		/// <summary>
		/// The language's name in that language, for example "français" for "fr".
		/// </summary>
		public static string GetNativeName (string code)
		{
			CultureInfo culture = CultureForCode (code);
			return culture == null ? null : culture.NativeName;
		}

		static CultureInfo CultureForCode (string code)
		{
			Language language = code == null ? null : Language.FromCode (code);
			return language == null ? null : new CultureInfo (language.Code.Replace ('_', '-'));
		}

		public static void OpenFile (string path)
		{
			NSWorkspace.SharedWorkspace.OpenFile (path);
		}

		/// <summary>
		/// Selects the file in a Finder window of its folder.
		/// </summary>
		public static void RevealInFinder (string path)
		{
			NSWorkspace.SharedWorkspace.SelectFile (path, Path.GetDirectoryName (path));
		}
	}
}
