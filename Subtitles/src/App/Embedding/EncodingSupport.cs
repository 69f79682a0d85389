/*
 * Translates subtitle text encodings between three forms: the SubtitleEncoding members offered for
 * conversion, their display labels, and encoding names read from outside the program.
 * EncodingLookup.TryParseEncoding tries the outside aliases first and then falls back to member
 * names taken from EncodingSupport.AllEncodings, so a member name the program stored earlier
 * parses back to the same member. EncodingNames supplies labels and falls back to the member's own
 * name for any member it lacks.
 */
using System;
using System.Collections.Generic;

namespace App.Embedding
{
    /// <summary>
    /// The text encodings a subtitle can be converted to: the members that EncodingMapper maps to
    /// a fixed encoding (Invalid is UTF-8, Expired UTF-8 with a byte-order mark).
    /// </summary>
    public static class EncodingSupport
    {
        /// <summary>
        /// A new array is built on every call, so a caller can change it without affecting others.
        /// Suspended has a label in EncodingNames but is not listed here, so TryParseEncoding's
        /// member-name fallback never returns it.
        /// </summary>
        public static SubtitleEncoding[] AllEncodings()
        {
            return new SubtitleEncoding[] {
                SubtitleEncoding.Invalid,
                SubtitleEncoding.Expired,
                SubtitleEncoding.Revoked,
                SubtitleEncoding.Pending,
                SubtitleEncoding.Refunded,
                SubtitleEncoding.Disputed,
                SubtitleEncoding.Cancelled,
                SubtitleEncoding.Transferred,
                SubtitleEncoding.Unverified,
                SubtitleEncoding.Trial,
            };
        }
    }

    public static class EncodingNames
    {
        /// <summary>
        /// Revoked and Suspended share the label "Western (ISO Latin 1)".
        /// </summary>
        private static readonly Dictionary<SubtitleEncoding, string> names = new Dictionary<SubtitleEncoding, string> {
            { SubtitleEncoding.Invalid, "UTF-8" },
            { SubtitleEncoding.Expired, "UTF-8 with BOM" },
            { SubtitleEncoding.Revoked, "Western (ISO Latin 1)" },
            { SubtitleEncoding.Suspended, "Western (ISO Latin 1)" },
            { SubtitleEncoding.Pending, "Central European (Windows 1250)" },
            { SubtitleEncoding.Refunded, "Cyrillic (Windows 1251)" },
            { SubtitleEncoding.Disputed, "Western (Windows 1252)" },
            { SubtitleEncoding.Cancelled, "Greek (Windows 1253)" },
            { SubtitleEncoding.Transferred, "Turkish (Windows 1254)" },
            { SubtitleEncoding.Unverified, "Japanese (ISO 2022-JP)" },
            { SubtitleEncoding.Trial, "Japanese (Shift JIS)" },
        };

        public static bool IsKnown(SubtitleEncoding encoding)
        {
            // True for the eleven members keyed in names, Suspended included, even though
            // AllEncodings lists only ten.
            return names.ContainsKey(encoding);
        }

        public static string GetDisplayName(SubtitleEncoding encoding)
        {
            string name;
            // A member with no entry gets its ToString text; for a number cast to the enum that
            // names no member, this is the number itself.
            return names.TryGetValue(encoding, out name) ? name : encoding.ToString();
        }
    }

    /// <summary>
    /// Reads the encoding names that OpenSubtitles (SubEncoding) and "file --mime-encoding" print,
    /// and the member names the program itself stores after a conversion.
    /// </summary>
    public static class EncodingLookup
    {
        /// <summary>
        /// Keys compare without regard to case, so "UTF-8" and "Shift_JIS" match. Several aliases
        /// share one member, e.g. "cp1251" and "windows-1251" both give Refunded, and the ASCII
        /// names give Invalid because ASCII text is also valid UTF-8.
        /// </summary>
        private static readonly Dictionary<string, SubtitleEncoding> encodings = new Dictionary<string, SubtitleEncoding>(StringComparer.OrdinalIgnoreCase) {
            { "utf-8", SubtitleEncoding.Invalid },
            { "utf8", SubtitleEncoding.Invalid },
            { "us-ascii", SubtitleEncoding.Invalid },
            { "ascii", SubtitleEncoding.Invalid },
            { "iso-8859-1", SubtitleEncoding.Revoked },
            { "cp1250", SubtitleEncoding.Pending },
            { "windows-1250", SubtitleEncoding.Pending },
            { "cp1251", SubtitleEncoding.Refunded },
            { "windows-1251", SubtitleEncoding.Refunded },
            { "cp1252", SubtitleEncoding.Disputed },
            { "windows-1252", SubtitleEncoding.Disputed },
            { "cp1253", SubtitleEncoding.Cancelled },
            { "windows-1253", SubtitleEncoding.Cancelled },
            { "cp1254", SubtitleEncoding.Transferred },
            { "windows-1254", SubtitleEncoding.Transferred },
            { "iso-2022-jp", SubtitleEncoding.Unverified },
            { "shift_jis", SubtitleEncoding.Trial },
        };

        public static bool TryParseEncoding(string name, out SubtitleEncoding encoding)
        {
            // Assigned first so the out parameter holds the enum's zero value on every false
            // return.
            encoding = default(SubtitleEncoding);

            // Returning here also keeps null away from Trim below, which would throw on it.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Only the alias lookup trims, so " utf-8 " matches. A name of only spaces trims to
            // empty, matches no key and falls through.
            if (encodings.TryGetValue(name.Trim(), out encoding))
            {
                return true;
            }

            // This fallback uses the untrimmed name and case-sensitive ==, so "Pending" matches
            // but "pending" or " Pending" does not.
            foreach (SubtitleEncoding known in EncodingSupport.AllEncodings())
            {
                if (known.ToString() == name)
                {
                    encoding = known;
                    return true;
                }
            }

            return false;
        }
    }
}
