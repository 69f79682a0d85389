/*
 * Maps two-letter codes to three-letter codes over a fixed table of supported subtitle languages,
 * and looks entries up by either form. GetAll builds the table once and each lookup scans it in
 * order. FromCodes and GetCurrent are built on FromCode. The static Separator is shared by all
 * instances and changes how Code prints compound codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Subtitles2
{
	public class Language
	{
		private static Language[] _Languages;
		
		private readonly string code;
		private readonly string threeLetterCode;
		/// <summary>
		/// Delimer is the separator stored in the table's compound codes. Code swaps it for
		/// Separator on read, so setting Separator to "-" makes "pt_BR" read as "pt-BR".
		/// </summary>
		private static string Delimer = "_";
		public static string Separator = Delimer;
		
		public Language(string code, string threeLetterCode){
			this.code = code;
			this.threeLetterCode = threeLetterCode;
		}
		
		public string Code {
			get {
				if (Separator != Delimer) {
					return this.code.Replace (Delimer, Separator);
				} else {
					return this.code;
				}
			}
		}
		public string ThreeLetterCode {
			get {
				return this.threeLetterCode;
			}
		}
		
		public static Language[] GetAll ()
		{
			// The table is built on the first call and the same array is returned after that, so
			// all callers share it.
			if (_Languages == null) {
				_Languages = new Language[] {
					new Language ("af",    "afr"),
					new Language ("sq",    "alb"),
					new Language ("ar",    "ara"),
					new Language ("hy",    "arm"),
					new Language ("eu",    "baq"),
					new Language ("be",    "bel"),
					new Language ("bn",    "ben"),
					new Language ("bs",    "bos"),
					new Language ("br",    "bre"),
					new Language ("bg",    "bul"),
					new Language ("my",    "bur"),
					new Language ("ca",    "cat"),
					new Language ("zh",    "chi"),
					new Language ("cs",    "cze"),
					new Language ("da",    "dan"),
					new Language ("nl",    "dut"),
					new Language ("en",    "eng"),
					new Language ("eo",    "epo"),
					new Language ("et",    "est"),
					new Language ("fi",    "fin"),
					new Language ("fr",    "fre"),
					new Language ("ka",    "geo"),
					new Language ("de",    "ger"),
					new Language ("gl",    "glg"),
					new Language ("el",    "ell"),
					new Language ("he",    "heb"),
					new Language ("hi",    "hin"),
					new Language ("hr",    "hrv"),
					new Language ("hu",    "hun"),
					new Language ("is",    "ice"),
					new Language ("id",    "ind"),
					new Language ("it",    "ita"),
					new Language ("ja",    "jpn"),
					new Language ("kk",    "kaz"),
					new Language ("km",    "khm"),
					new Language ("ko",    "kor"),
					new Language ("lv",    "lav"),
					new Language ("lt",    "lit"),
					new Language ("lb",    "ltz"),
					new Language ("mk",    "mac"),
					new Language ("ml",    "mal"),
					new Language ("ms",    "may"),
					new Language ("mn",    "mon"),
					new Language ("no",    "nor"),
					new Language ("oc",    "oci"),
					new Language ("fa",    "per"),
					new Language ("pl",    "pol"),
					new Language ("pt",    "por"),
					new Language ("pt_BR", "pob"),
					new Language ("ru",    "rus"),
					new Language ("sr",    "scc"),
					new Language ("si",    "sin"),
					new Language ("sk",    "slo"),
					new Language ("sl",    "slv"),
					new Language ("es",    "spa"),
					new Language ("sw",    "swa"),
					new Language ("sv",    "swe"),
					new Language ("ta",    "tam"),
					new Language ("te",    "tel"),
					new Language ("tl",    "tgl"),
					new Language ("th",    "tha"),
					new Language ("tr",    "tur"),
					new Language ("uk",    "ukr"),
					new Language ("ur",    "urd"),
					new Language ("vi",    "vie"),
					new Language ("ro",    "rum"),
				};
			}
			
			return _Languages;
		}

		/// <summary>
		/// Only the current culture's two-letter language is used, so a Brazilian Portuguese
		/// culture yields "pt" rather than "pt_BR". The result holds one entry, or none when that
		/// language is not in the table.
		/// </summary>
		public static Language[] GetCurrent ()
		{
			var cultureInfo = CultureInfo.CurrentCulture;
			var iSO2 = cultureInfo.TwoLetterISOLanguageName;
			return FromCodes (new []{ iSO2 });
		}
		
		public static Language FromCode (string Id)
		{
			// Id must not be null. Case and hyphens are normalized before comparing with each
			// lowercased Code, so "PT-BR" becomes "pt_br". The first match is returned, or null if
			// there is none.
			Id = Id.ToLower ().Replace ("-", "_");
			
			foreach (var lang in Language.GetAll()) {
				if (lang.Code.ToLower () == Id)
					return lang;
			}
			
			return null;
		}

		public static Language FromThreeLetterCode(string name)
		{
			// The table is scanned without regard to case. It returns null when no entry has this
			// code, and name must not be null.
			name = name.ToLower ();

			foreach (var lang in Language.GetAll())
			{
				if (lang.ThreeLetterCode.ToLower() == name)
				{
					return lang;
				}
			}

			return null;
		}
		
		public static Language[] FromCodes(string[] languages)
		{
			// Unknown codes are skipped rather than failing, and input order and duplicates are
			// kept. A null array gives an empty one.
			var newLanguages = new List<Language>();
			if (languages != null) {
				foreach (var language in languages) {
					var newLanguage = FromCode (language);

					if (newLanguage != null) {
						newLanguages.Add (newLanguage);
					}
				}
			}
			
			return newLanguages.ToArray ();
		}
	}
}
