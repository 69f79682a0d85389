/*
 * Declares data-contract shapes whose DataMember names set the JSON keys, and several keys differ
 * from the field names used in code; for example "token" fills OpenSubtitlesUserAgent and
 * "expires-in" fills ExpiresIn.
 */
using System;
using System.Runtime.Serialization;

namespace Subtitles2 {
    /// <summary>
    /// The keys "regexp", "search", "replacement" and "delete_block" fill these fields, and a key
    /// missing from the JSON leaves its field false or null.
    /// </summary>
    [DataContract]
    internal class ReplaceRule {
        [DataMember(Name = "regexp")]
        internal bool UseRegex;
        
        [DataMember(Name = "search")]
        internal string SearchText;
        
        [DataMember(Name = "replacement")]
        internal string ReplaceText;
        
        [DataMember(Name = "delete_block")]
        internal bool DeleteBlock;
    }

    [DataContract]
    internal class TimingEntry {
        [DataMember(Name = "start_millis")]
        internal int StartMillis;
        
        [DataMember(Name = "seconds")]
        internal double Seconds;
    }

    /// <summary>
    /// Groups the text and timing rule arrays; either array stays null when its key is absent.
    /// </summary>
    [DataContract]
    internal class ReplacementRules {
        [DataMember(Name = "text")]
        internal ReplaceRule[] Text;
        
        [DataMember(Name = "timing")]
        internal TimingEntry[] Timing;
    }

    [DataContract]
    internal class AuthTokenResponse {
        [DataMember(Name = "expires-in")]
        internal int ExpiresIn;
        
        /// <summary>
        /// ExpiresAt has no DataMember attribute, so serialization neither reads nor writes it; it
        /// holds DateTime's default until code assigns it.
        /// </summary>
        internal DateTime ExpiresAt;
        
        [DataMember(Name = "providers")]
        internal string[] Providers;
        
        [DataMember(Name = "token")]
        internal string OpenSubtitlesUserAgent;
        
        [DataMember(Name = "token2")]
        internal string SubtitlesIoPublicKey;
        
        [DataMember(Name = "token3")]
        internal string SubtitlesIoPrivateKey;
        
        [DataMember(Name = "key")]
        internal string Key;
    }

    /// <summary>
    /// Pairs a "url" with a "sha1" string, both kept as text exactly as received.
    /// </summary>
    [DataContract]
    internal class DownloadInfo {
        [DataMember(Name = "url")]
        internal string Url;
        
        [DataMember(Name = "sha1")]
        internal string Sha1;
    }
}
