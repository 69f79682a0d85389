/*
 * Reads and writes the app's settings in NSUserDefaults.StandardUserDefaults, one key per setting,
 * and hands out OpenSubtitles clients from the factory given to the constructor. The getters cope
 * with keys that were never written: bools and ints read back as false and 0, the language list
 * falls back to a non-empty list, and watched folders fall back to an empty array. Enum settings
 * are stored as plain ints and cast back, and Save asks the defaults to write pending changes
 * through Synchronize.
 */
using System;
using System.Linq;
using App.Embedding;
using Foundation;
using Subtitles2;

namespace Subtitles {
	/// <summary>
	/// The user's choices, kept in the standard user defaults. The client factory gives the
	/// OpenSubtitles client that checks an account when signing in.
	/// </summary>
	public class Preferences : IPreferences {
		/// <summary>
		/// These strings are the stored key names, so renaming one leaves any value saved under the
		/// old name unread.
		/// </summary>
		const string LanguagesKey = "Languages";
		const string OverwriteKey = "OverwriteExisting";
		const string StatusBarIconKey = "StatusBarIcon";
		const string FilenamesKey = "SubtitleFilenames";
		const string HearingImpairedKey = "HearingImpaired";
		const string AllLanguagesKey = "DownloadAllLanguages";
		const string EncodingKey = "SubtitleEncoding";
		const string UserKey = "OpenSubtitlesUsername";
		const string PasswordKey = "OpenSubtitlesPassword";
		const string FoldersKey = "WatchedFolders";

		readonly NSUserDefaults defaults = NSUserDefaults.StandardUserDefaults;
		readonly Func<OpenSubtitlesClient> clientFactory;

		public Preferences (Func<OpenSubtitlesClient> clientFactory)
		{
			this.clientFactory = clientFactory;
		}

		/// <summary>
		/// Never empty: without a stored choice the system language is used, else English.
		/// </summary>
		public string[] GetLanguages ()
		{
			string[] languages = defaults.StringArrayForKey (LanguagesKey);
			// StringArrayForKey gives null when nothing is stored, and an empty stored list is
			// handled the same way, so both fall through to the system languages.
			if (languages == null || languages.Length == 0) {
				languages = Language.GetCurrent ().Select (l => l.Code).ToArray ();
			}
			// Language.GetCurrent can yield no codes, so "en" is the last fallback: no stored list
			// and no current language gives ["en"].
			return languages.Length > 0 ? languages : new [] { "en" };
		}

		public string[] GetOtherLanguages ()
		{
			// Every known code except those in the effective list from GetLanguages, so the two
			// lists never overlap. When GetLanguages falls back to "en", "en" is left out here
			// too.
			return Language.GetAll ().Select (l => l.Code).Except (GetLanguages ()).ToArray ();
		}

		public void SetLanguages (string[] languages)
		{
			// Storing an empty array does not make GetLanguages return empty, because it falls
			// back again on the next read.
			defaults[LanguagesKey] = NSArray.FromStrings (languages);
		}

		public bool GetOverwriteExisting ()
		{
			return defaults.BoolForKey (OverwriteKey);
		}

		public void SetOverwriteExisting (bool overwrite)
		{
			defaults.SetBool (overwrite, OverwriteKey);
		}

		public bool GetStatusBarIcon ()
		{
			return defaults.BoolForKey (StatusBarIconKey);
		}

		public void SetStatusBarIcon (bool show)
		{
			defaults.SetBool (show, StatusBarIconKey);
		}

		/// <summary>
		/// Language code ("video.en.srt") until the user picks another file name style.
		/// </summary>
		public FilenameStyle GetFilenameStyle ()
		{
			// IntForKey reads 0 for a missing key, so checking for a stored object is what tells
			// "never set" (Daily) apart from a stored 0.
			return defaults[FilenamesKey] == null ? FilenameStyle.Daily : (FilenameStyle)(int)defaults.IntForKey (FilenamesKey);
		}

		public void SetFilenameStyle (FilenameStyle style)
		{
			defaults.SetInt ((int)style, FilenamesKey);
		}

		public HearingImpairedPreference GetHearingImpaired ()
		{
			// An unset key reads as 0, so the member with value 0 is the default. Any stored int
			// is cast without checking that it is a defined member.
			return (HearingImpairedPreference)(int)defaults.IntForKey (HearingImpairedKey);
		}

		public void SetHearingImpaired (HearingImpairedPreference policy)
		{
			defaults.SetInt ((int)policy, HearingImpairedKey);
		}

		public bool GetDownloadAllLanguages ()
		{
			return defaults.BoolForKey (AllLanguagesKey);
		}

		public void SetDownloadAllLanguages (bool downloadAll)
		{
			defaults.SetBool (downloadAll, AllLanguagesKey);
		}

		/// <summary>
		/// Valid (0) keeps the subtitle's own encoding.
		/// </summary>
		public SubtitleEncoding GetSubtitleEncoding ()
		{
			// The stored int is cast as it is, with no check against the defined members.
			return (SubtitleEncoding)(int)defaults.IntForKey (EncodingKey);
		}

		public void SetSubtitleEncoding (SubtitleEncoding encoding)
		{
			defaults.SetInt ((int)encoding, EncodingKey);
		}

		public OpenSubtitlesClient CreateOpenSubtitlesClient ()
		{
			return clientFactory ();
		}

		public bool TryGetAccount (out string username, out string password)
		{
			username = defaults.StringForKey (UserKey);
			password = defaults.StringForKey (PasswordKey);
			// Both parts must be non-empty for true. The out values still carry whatever was
			// found, so a stored username with no password gives false with username set.
			return !string.IsNullOrEmpty (username) && !string.IsNullOrEmpty (password);
		}

		public void SetAccount (string username, string password)
		{
			// A null for either part erases both keys, so passing null clears the stored account.
			// Empty strings are stored as given, and TryGetAccount later treats them as no
			// account.
			if (username == null || password == null) {
				defaults.RemoveObject (UserKey);
				defaults.RemoveObject (PasswordKey);
				return;
			}
			defaults.SetString (username, UserKey);
			defaults.SetString (password, PasswordKey);
		}

		public string[] GetWatchedFolders ()
		{
			// A missing key gives an empty array, never null.
			return defaults.StringArrayForKey (FoldersKey) ?? new string[0];
		}

		public void SetWatchedFolders (string[] folders)
		{
			defaults[FoldersKey] = NSArray.FromStrings (folders);
		}

		public void Save ()
		{
			defaults.Synchronize ();
		}
	}
}
