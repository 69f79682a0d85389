/*
 * String helpers used when matching subtitle names: case-insensitive containment, an edit
 * distance, and two normalizers for separators and punctuation.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Subtitles2
{
	static class StringMatching
	{
		internal static bool ContainsIgnoreCase(this string haystack, string needle){
			// A null or empty needle or haystack counts as contained.
			if (string.IsNullOrEmpty (needle) || string.IsNullOrEmpty (haystack))
				return true;
			
			return haystack.IndexOf (needle, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		internal static int LevenshteinDistance (this string src, string dest)
		{
			// Compares trimmed lowercase text and also counts swapping two adjacent characters as
			// one edit. For example, "ab" to "ba" gives 1 through the transposition check rather
			// than 2. If either string is empty after trimming, the result is 0.
			src = src.Trim ().ToLower ();
			dest = dest.Trim ().ToLower ();

			var n = src.Length;
			var m = dest.Length;
			if (n == 0 || m == 0)
				return 0;
			
			var distance = new int[n + 1, m + 1];
			
			for (var i = 0; i <= n; distance [i, 0] = i++);
			for (var j = 0; j <= m; distance [0, j] = j++);
			
			for (var i = 1; i <= n; i++)
				for (var j = 1; j <= m; j++) {
					var cost = src [i - 1] == dest [j - 1] ? 0 : 1;
					distance [i, j] = System.Math.Min (distance [i - 1, j] + 1, Math.Min (distance [i, j - 1] + 1, distance [i - 1, j - 1] + cost));
					if (i > 1 && j > 1 && src [i - 1] == dest [j - 2] && src [i - 2] == dest [j - 1])
						distance [i, j] = Math.Min (distance [i, j], distance [i - 2, j - 2] + cost);
				}
			
			return distance [n, m];
		}

		internal static string NormalizeSeparators(this string s)
		{
			if (s == null)
				return null;
			return s.Replace(".", " ").Replace("_"," ");
		}

		static readonly Regex NORMALIZE_MOVIE = new Regex("[\\W_\\-]", RegexOptions.IgnoreCase);

		internal static string StripPunctuation(this string s)
		{
			// Removes every non-word character and every underscore, so "Mr. Robot" becomes
			// "MrRobot".
			return s == null ? s : NORMALIZE_MOVIE.Replace (s, string.Empty);
		}
	}
}
