/*
 * Declares the contracts that the app's controllers and views talk through. These are a
 * preferences store with paired getters and setters plus Save, listener interfaces that windows,
 * view controllers and cells call back into, a string-array callback, a resize flag set, and a
 * binding to a native move-to-Applications routine.
 */
using System;
using System.Runtime.InteropServices;
using App.Embedding;
using Subtitles2;

namespace Subtitles {
	public interface IPreferences {
		string[] GetLanguages ();
		string[] GetOtherLanguages ();
		void SetLanguages (string[] languages);
		bool GetOverwriteExisting ();
		void SetOverwriteExisting (bool overwrite);
		bool GetStatusBarIcon ();
		void SetStatusBarIcon (bool show);
		FilenameStyle GetFilenameStyle ();
		void SetFilenameStyle (FilenameStyle style);
		HearingImpairedPreference GetHearingImpaired ();
		void SetHearingImpaired (HearingImpairedPreference policy);
		bool GetDownloadAllLanguages ();
		void SetDownloadAllLanguages (bool downloadAll);
		/// <summary>
		/// The encoding setting is stored as a SubtitleEncoding, so any value added to that enum
		/// becomes a valid setting here too.
		/// </summary>
		SubtitleEncoding GetSubtitleEncoding ();
		void SetSubtitleEncoding (SubtitleEncoding encoding);
		OpenSubtitlesClient CreateOpenSubtitlesClient ();
		/// <summary>
		/// Follows the Try convention: the return value says whether an account is stored.
		/// </summary>
		bool TryGetAccount (out string username, out string password);
		void SetAccount (string username, string password);
		string[] GetWatchedFolders ();
		void SetWatchedFolders (string[] folders);
		void Save ();
	}

	public interface ILanguagesWindowListener {
		void OnLanguageAdded (LanguagesWindowController controller, string language);
		void OnLanguagesWindowClosed (LanguagesWindowController controller);
	}

	public static class ApplicationsFolderMover {
		/// <summary>
		/// The native library named here is resolved on the first call; if it or the entry point is
		/// missing, that call throws DllNotFoundException or EntryPointNotFoundException.
		/// </summary>
		[DllImport ("LetsMove", EntryPoint = "PFMoveToApplicationsFolderIfNecessary")]
		public static extern void MoveToApplicationsFolderIfNecessary ();
	}

	public interface ISubtitleDoneListener {
		void OnShowResults (SubtitleDoneViewController controller);
	}

	/// <summary>
	/// Enabled is the only bit; None is zero, so HasFlag(None) is true for every value.
	/// </summary>
	[Flags]
	public enum ResizeToFitOptions {
		None = 0,
		Enabled = 1,
	}

	public delegate void StringArrayCallback (string[] values);

	public interface ISubtitleFailedListener {
		void OnIgnore (SubtitleFailedViewController controller);
		void OnRetry (SubtitleFailedViewController controller);
	}

	public interface ISubtitleResultsListener {
		void OnResultsDone (SubtitleResultsViewController controller);
		void OnDownloadResult (SubtitleResultsViewController controller, SubtitleModel subtitle);
	}

	public interface IRequestsMenuTarget {
		/// <summary>
		/// A menu can check CanClear for an index before calling Clear with that same index.
		/// </summary>
		bool CanClear (int index);
		void ClearAll ();
		void Clear (int index);
	}

	public interface IRequestCellListener {
		void DownloadSubtitle (RequestCellView view, SubtitleModel subtitle);
		void Ignore (RequestCellView view);
		void Retry (RequestCellView view);
	}
}
