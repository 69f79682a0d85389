using System;
using System.Text.RegularExpressions;


namespace Subtitles2
{
	/// <summary>
	/// Repsonsible for identifiying information about TV shows we're looking for.
	/// </summary>
	internal class EpisodeTag
	{
		/// <summary>
		/// Matches tags like "S01E02" and multi-episode forms like "S01E02-E03"; only the first
		/// season and episode are parsed.
		/// </summary>
		private static readonly Regex SEASON_EPISODE_RE = new Regex (@"S\d+E\d+(\-?E\d+)*", RegexOptions.IgnoreCase);
		private static readonly Regex SEASON_EPISODE_PARSE_RE = new Regex (@"S(\d+)E(\d+)", RegexOptions.IgnoreCase);
		/// <summary>
		/// "1x02" form must follow the start, a space, bracket or parenthesis and be followed by one
		/// of the latter, so "Show.1x02.mkv" does not match.
		/// </summary>
		private static readonly Regex SEASON_EPISODE_CROSS_RE = new Regex (@"(?:^|[\s\[\(])(\d+)x(\d+)[\s\]\)]", RegexOptions.IgnoreCase);
		/// <summary>
		/// Last resort: a digit run like ".102." is read as season 1, episode 02, so any dotted
		/// three-digit number such as a year part can be misread.
		/// </summary>
		private static readonly Regex SEASON_EPISODE_NUM_RE = new Regex (@"[\.\s](\d)(\d+)[\.\s]", RegexOptions.IgnoreCase);

		public string Tag { get; private set; }

		// Season-specific bits and pieces.
		public string SeriesName { get; private set; }
		/// <summary>
		/// Stays 0 when no pattern is found, while ExtractSeasonEpisode reports -1 for the same
		/// case.
		/// </summary>
		public int Season { get; private set; }
		public int Episode { get; private set; }
		private string Title;

		/// <param name="tag">This is the full tag (file or tagname) that we're extracting metadata from.</param>
		public EpisodeTag (string tag)
		{
			if (tag == null)
				throw new ArgumentNullException ("tag");
			
			Tag = tag;

			// Capture the filename and see if it's a TV show.
			Filename = tag + ".srt";
			NormalizedFileName = tag.NormalizeSeparators () + ".srt";
			
			// Try to get elements from the tag
			int season;
			int episode;
			string norm;
			string title;
			
			if (ExtractSeasonEpisode (tag, out season, out episode, out title, out norm)) {
				Season = season;
				Episode = episode;
				Title = title;
				SeriesName = norm;
			}
		}

		/// <summary>The filename from the metadata.</summary>
		private string Filename;
		/// <summary>The normalized filename from the metadata.</summary>
		private string NormalizedFileName;

		public bool Matches (string name, string name_normalized)
		{
			// A title match alone is enough; when no title was extracted TestTitle is always true,
			// so Matches then always succeeds.
			if (TestTitle (name) || TestTitle (name_normalized))
				return true;
			if (TestSeasonAndEpisode (name) || TestSeasonAndEpisode (name_normalized))
				return true;
			return false;
		}

		public int GetDistance (string name)
		{
			// Both the raw and dot/underscore-normalized ".srt" names are compared and the closer
			// one wins.
			var norm_distance = NormalizedFileName.LevenshteinDistance (name);
			var file_distance = Filename.LevenshteinDistance (name);
			return System.Math.Min (norm_distance, file_distance);
		}

		bool TestTitle (string name)
		{
			return string.IsNullOrEmpty (Title) || (!string.IsNullOrEmpty (name) && name.ContainsIgnoreCase (Title));
		}
		
		bool TestSeasonAndEpisode(string name){
			// Requires a series name, so a tag that starts with the season marker never matches on
			// season and episode.
			if (Season >= 0 && Episode >= 0 && !string.IsNullOrEmpty (SeriesName)) {
				int seasn;
				int episode;
				string title;
				string normalizedTitle;

				if (ExtractSeasonEpisode (name, out seasn, out episode, out title, out normalizedTitle)) {
					// Season, episode and series name must all agree; the names are compared with
					// punctuation removed and case ignored.
					return Season == seasn &&
						Episode == episode &&
							!string.IsNullOrEmpty (normalizedTitle) &&
							SeriesName.StripPunctuation ().ToLowerInvariant () == normalizedTitle.StripPunctuation ().ToLowerInvariant ();
				}
			}
			return false;
		}

		/// <summary>
		/// Classify the name in terms of the metadata. Primary goal is to determine
		/// the show name, season and episode.
		/// </summary>
		static bool ExtractSeasonEpisode (string displayName, out int season, out int episode, out string title, out string normalizedTitle)
		{
			season = -1;
			episode = -1;
			title = null;
			normalizedTitle = null;

			var m = SEASON_EPISODE_RE.Match (displayName);
			string s = null;
			string e = null;
			string p = null;

			Match rxSeasonEpisode;
			if (m.Success) {
				// We have a full season/episode match
				title = m.Groups [0].ToString ().ToLower ();
				rxSeasonEpisode = SEASON_EPISODE_PARSE_RE.Match (displayName);
				s = rxSeasonEpisode.Groups [1].ToString ();
				e = rxSeasonEpisode.Groups [2].ToString ();
				// The prefix before the marker becomes the series name, e.g. "The.Office.S02E03"
				// gives "The.Office.".
				p = displayName.Substring (0, rxSeasonEpisode.Groups [0].Index);
			} else {
				// Let's fallback to cross season episode
				var xs = SEASON_EPISODE_CROSS_RE.Match (displayName);
				if (xs.Success) {
					title = xs.Groups [0].ToString ().ToLower ();
					s = xs.Groups [1].ToString ();
					e = xs.Groups [2].ToString ();
					p = displayName.Substring (0, xs.Groups [0].Index);
				} else {
					// Let's not give up and match against simple number indicating something.mmm.of.S.E.vie
					var num = SEASON_EPISODE_NUM_RE.Match (displayName);
					if (num.Success) {
						title = num.Groups [0].ToString ().ToLower ();
						s = num.Groups [1].ToString ();
						e = num.Groups [2].ToString ();
						p = displayName.Substring (0, num.Groups [0].Index);
					}
				}
			}
			//Have our matches, let's process them
			int m_s;
			int m_e;
			// Leading zeros parse as they stand, so "00" is season 0, as used for specials.
			if (!string.IsNullOrEmpty (s) && int.TryParse (s, out m_s)) {
				season = m_s;
				
				if (!string.IsNullOrEmpty (e) && int.TryParse (e, out m_e)) {
					episode = m_e;
					
					if (!string.IsNullOrEmpty (p)) {
						// "The.Office." becomes "The Office" after separators are replaced and
						// edge spaces, hyphens and underscores trimmed.
						normalizedTitle = p.NormalizeSeparators ().Trim(' ', '-', '_');
					}

					return true;
				}
			}
			
			return false;
		}
	}
}
