/*
 * Holds the metadata of one subtitle: its address, file name, format, encoding, language, and the
 * hearing-impaired and fuzzy flags. Getters are public while setters are internal, so code outside
 * this assembly can read the values but not change them. ToString puts all seven values on one
 * line.
 */
using System;

namespace Subtitles2
{
	/// <summary>
	/// Represents a known subtitle
	/// </summary>
	public class SubtitleInfo
	{
		string url;
		string fileName;
		string format;
		string encoding;
		string language;
		bool hearingImpaired;
		bool isFuzzy;

		/// <summary>
		/// Each argument is stored as given through its setter, with no null or format checks.
		/// </summary>
		public SubtitleInfo(string url, string filename, string format, string encoding, string language, bool hearingImpaired, bool fuzzy)
		{
			SetUrl(url);
			SetFileName(filename);
			SetFormat(format);
			SetEncoding(encoding);
			SetLanguage(language);
			SetHearingImpaired(hearingImpaired);
			SetIsFuzzy(fuzzy);
		}

		public string GetUrl()
		{
			return url;
		}

		internal void SetUrl(string value)
		{
			url = value;
		}

		public string GetFileName()
		{
			return fileName;
		}

		internal void SetFileName(string value)
		{
			fileName = value;
		}

		public string GetFormat()
		{
			return format;
		}

		internal void SetFormat(string value)
		{
			format = value;
		}

		public string GetEncoding()
		{
			return encoding;
		}

		internal void SetEncoding(string value)
		{
			encoding = value;
		}

		public string GetLanguage()
		{
			return language;
		}

		internal void SetLanguage(string value)
		{
			language = value;
		}

		public bool GetHearingImpaired()
		{
			return hearingImpaired;
		}

		internal void SetHearingImpaired(bool value)
		{
			hearingImpaired = value;
		}

		public bool GetIsFuzzy()
		{
			return isFuzzy;
		}

		internal void SetIsFuzzy(bool value)
		{
			isFuzzy = value;
		}

		public override string ToString()
		{
			// String.Format prints null strings as empty text and the flags as True or False.
			return String.Format("[Subtitle: Url={0}, Filename={1}, Format={2}, Encoding={3}, Language={4}, HearingImpaired={5}, IsFuzzy={6}]",
				GetUrl(), GetFileName(), GetFormat(), GetEncoding(), GetLanguage(), GetHearingImpaired(), GetIsFuzzy());
		}

	}
}
