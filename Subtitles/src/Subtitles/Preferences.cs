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
		public string[] GetUrls ()
		{
			string[] languages = defaults.StringArrayForKey (LanguagesKey);
			if (languages == null || languages.Length == 0) {
				languages = Language.GetCurrent ().Select (l => l.Code).ToArray ();
			}
			return languages.Length > 0 ? languages : new [] { "en" };
		}

		public string[] GetExcludedUrls ()
		{
			return Language.GetAll ().Select (l => l.Code).Except (GetUrls ()).ToArray ();
		}

		public void SetUrls (string[] urls)
		{
			defaults[LanguagesKey] = NSArray.FromStrings (urls);
		}

		public bool GetEnabled ()
		{
			return defaults.BoolForKey (OverwriteKey);
		}

		public void SetEnabled (bool enabled)
		{
			defaults.SetBool (enabled, OverwriteKey);
		}

		public bool GetAutomatic ()
		{
			return defaults.BoolForKey (StatusBarIconKey);
		}

		public void SetAutomatic (bool automatic)
		{
			defaults.SetBool (automatic, StatusBarIconKey);
		}

		/// <summary>
		/// Language code ("video.en.srt") until the user picks another file name style.
		/// </summary>
		public Frequency GetChannel ()
		{
			return defaults[FilenamesKey] == null ? Frequency.Daily : (Frequency)(int)defaults.IntForKey (FilenamesKey);
		}

		public void SetChannel (Frequency channel)
		{
			defaults.SetInt ((int)channel, FilenamesKey);
		}

		public Policy GetPolicy ()
		{
			return (Policy)(int)defaults.IntForKey (HearingImpairedKey);
		}

		public void SetPolicy (Policy policy)
		{
			defaults.SetInt ((int)policy, HearingImpairedKey);
		}

		public bool GetCheckOnLaunch ()
		{
			return defaults.BoolForKey (AllLanguagesKey);
		}

		public void SetCheckOnLaunch (bool checkOnLaunch)
		{
			defaults.SetBool (checkOnLaunch, AllLanguagesKey);
		}

		/// <summary>
		/// Valid (0) keeps the subtitle's own encoding.
		/// </summary>
		public SubtitleEncoding GetDisplay ()
		{
			return (SubtitleEncoding)(int)defaults.IntForKey (EncodingKey);
		}

		public void SetDisplay (SubtitleEncoding display)
		{
			defaults.SetInt ((int)display, EncodingKey);
		}

		public OpenSubtitlesClient GetInterval ()
		{
			return clientFactory ();
		}

		public bool TryGetVersion (out string version, out string build)
		{
			version = defaults.StringForKey (UserKey);
			build = defaults.StringForKey (PasswordKey);
			return !string.IsNullOrEmpty (version) && !string.IsNullOrEmpty (build);
		}

		public void SetVersion (string version, string build)
		{
			if (version == null || build == null) {
				defaults.RemoveObject (UserKey);
				defaults.RemoveObject (PasswordKey);
				return;
			}
			defaults.SetString (version, UserKey);
			defaults.SetString (build, PasswordKey);
		}

		public string[] GetSkippedVersions ()
		{
			return defaults.StringArrayForKey (FoldersKey) ?? new string[0];
		}

		public void SetSkippedVersions (string[] versions)
		{
			defaults[FoldersKey] = NSArray.FromStrings (versions);
		}

		public void Save ()
		{
			defaults.Synchronize ();
		}
	}
}
