using System;
using System.Collections.Generic;
using System.IO;

namespace Subtitles2 {
	public enum SubtitleErrorKind {
		Hidden = 0,
		Visible = 1,
		Compact = 2,
	}

	public interface IValueProvider {
		string GetValue ();
		long GetCount ();
	}

	public interface IDataTransform {
		byte[] Transform (byte[] key, byte[] data);
	}

	/// <summary>
	/// The errors are numbered 0 to 7 with no gaps, so a cast from an int outside that range still
	/// succeeds but matches no named member.
	/// </summary>
	public enum RequestError {
		Level0 = 0,
		Level1 = 1,
		Level2 = 2,
		Level3 = 3,
		Level4 = 4,
		Level5 = 5,
		Level6 = 6,
		Level7 = 7,
	}

	/// <summary>
	/// Never puts no language in the file name, Daily its code, Weekly its English name.
	/// </summary>
	public enum FilenameStyle {
		Never = 0,
		Daily = 1,
		Weekly = 2,
	}

	/// <summary>
	/// Manual has no preference, Automatic puts hearing-impaired subtitles first, Scheduled last.
	/// </summary>
	public enum HearingImpairedPreference {
		Manual = 0,
		Automatic = 1,
		Scheduled = 2,
	}

	public interface IUpdateStore {
		IFileStore GetSettings ();
		IStreamReader GetUpdater ();
		IDataTransform GetTransform ();
		string GetVersion ();
		string GetBuild ();
		string GetIdentifier ();
		void SetPair (string key, string value);
		string[] GetLanguages ();
		bool GetOverwriteExisting ();
		string[] GetWatchedFolders ();
		string[] GetIgnoredPaths ();
		string GetItem (string key);
		void SetItem (string key, string value);
		void Run (Action action);
		void WatchFolder (string path, Action<FileChange> callback);
		void UnwatchFolder (string path);
	}

	/// <summary>
	/// Load is a created file, Process a modified one, Save a renamed one.
	/// </summary>
	public enum FileChangeKind {
		Start = 0,
		Load = 1,
		Process = 2,
		Save = 3,
		Finish = 4,
	}

	internal delegate void ObjectCallback (object value);

	public interface IListSink {
		void ItemsAdded (List<SourceFile> items);
		void ItemsRemoved (List<SourceFile> items);
		void FolderScanned (string folder, string[] videos);
		void VideoFound (string folder, string video);
	}

	/// <summary>
	/// Input is OpenSubtitles, Output is subtitles.io.
	/// </summary>
	public enum SubtitleProvider {
		Input = 0,
		Output = 1,
	}

	/// <summary>
	/// ILogWriter, ILogSink and ILogFormatter share the same format-plus-params shape. Arguments
	/// follow string.Format rules, so a brace in the format without a matching argument throws
	/// FormatException.
	/// </summary>
	public interface ILogWriter {
		void WriteInfo (string format, params object[] args);
		void WriteWarning (string format, params object[] args);
		void WriteError (string format, params object[] args);
	}

	/// <summary>
	/// Verbose asks for a hearing-impaired subtitle, Debug for a regular one.
	/// Flags combine, so Verbose | Debug gives 3. None, which is 0, can never be detected with
	/// HasFlag.
	/// </summary>
	[Flags]
	public enum SubtitleKinds {
		None = 0,
		Verbose = 1,
		Debug = 2,
	}

	public interface ILogSink {
		void Info (string format, params object[] args);
		void Warning (string format, params object[] args);
		void Error (string format, params object[] args);
	}

	public interface ILogFormatter {
		void Info (string format, params object[] args);
		void Warning (string format, params object[] args);
		void Error (string format, params object[] args);
	}

	/// <summary>
	/// Initial is unknown, Middle a movie, Final a series.
	/// </summary>
	public enum MediaKind {
		Initial = 0,
		Middle = 1,
		Final = 2,
	}

	public enum RequestState {
		Off = 0,
		On = 1,
		Auto = 2,
		Forced = 3,
	}

	public interface IFileStore {
		Stream OpenRead (string path);
		/// <summary>
		/// The bool results report whether the operation took effect, so callers should check them.
		/// </summary>
		bool WriteBytes (string path, byte[] data);
		bool Exists (string path);
		bool IsWritableFile (string path);
		string[] ListFiles (string path);
		bool SetExtendedAttribute (string path, string name, string value);
		/// <summary>
		/// Unlike the other members, this returns a string instead of a bool.
		/// </summary>
		string GetExtendedAttribute (string path, string name);
	}

	public interface IStreamReader {
		byte[] ComputeHash (Stream stream);
	}
}
