/*
 * One subtitle candidate in a single shape, built from either an OpenSubtitles SubtitleInfo or a
 * subtitles.io Subtitle and convertible back to either. Fields change only through internal
 * setters, so code outside the assembly cannot modify a model once it is built. The static helpers
 * convert whole lists and language-keyed maps, keeping null as null at each level.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Subtitles2 {
    public class SubtitleModel {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string url;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string fileName;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string format;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string encoding;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string language;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool hearingImpaired;
        
        /// <summary>
        /// Records which constructor built the model: Input for SubtitleInfo, Output for Subtitle.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SubtitleProvider provider;
        
        /// <summary>
        /// True only when the source SubtitleInfo flagged it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool fuzzy;

        /// <summary>
        /// Built from an OpenSubtitles SubtitleInfo, marked Input; every field maps across.
        /// </summary>
        public SubtitleModel(SubtitleInfo info) {
            // info is dereferenced at once, so a null argument throws. Each getter's value is
            // stored as returned.
            this.SetUrl(info.GetUrl());
            this.SetFileName(info.GetFileName());
            this.SetFormat(info.GetFormat());
            this.SetEncoding(info.GetEncoding());
            this.SetLanguage(info.GetLanguage());
            this.SetHearingImpaired(info.GetHearingImpaired());
            this.SetProvider(SubtitleProvider.Input);
            this.SetFuzzy(info.GetIsFuzzy());
        }

        /// <summary>
        /// Built from a subtitles.io Subtitle, marked Output; Subtitle carries no encoding, so the
        /// encoding stays null and fuzzy is always false.
        /// </summary>
        public SubtitleModel(Subtitle subtitle) {
            // A null subtitle throws on the first property read.
            this.SetUrl(subtitle.Url);
            this.SetFileName(subtitle.FileName);
            this.SetFormat(subtitle.Format);
            this.SetLanguage(subtitle.Language);
            this.SetHearingImpaired(subtitle.HearingImpaired);
            this.SetProvider(SubtitleProvider.Output);
            this.SetFuzzy(false);
        }

        [CompilerGenerated]
        public string GetUrl() {
            return this.url;
        }

        [CompilerGenerated]
        internal void SetUrl(string value) {
            this.url = value;
        }

        [CompilerGenerated]
        public string GetFileName() {
            return this.fileName;
        }

        [CompilerGenerated]
        internal void SetFileName(string value) {
            this.fileName = value;
        }

        [CompilerGenerated]
        public string GetFormat() {
            return this.format;
        }

        [CompilerGenerated]
        internal void SetFormat(string value) {
            this.format = value;
        }

        [CompilerGenerated]
        public string GetEncoding() {
            return this.encoding;
        }

        [CompilerGenerated]
        internal void SetEncoding(string value) {
            this.encoding = value;
        }

        [CompilerGenerated]
        public string GetLanguage() {
            return this.language;
        }

        [CompilerGenerated]
        internal void SetLanguage(string value) {
            this.language = value;
        }

        [CompilerGenerated]
        public bool IsHearingImpaired() {
            return this.hearingImpaired;
        }

        [CompilerGenerated]
        internal void SetHearingImpaired(bool value) {
            this.hearingImpaired = value;
        }

        [CompilerGenerated]
        public SubtitleProvider GetProvider() {
            return this.provider;
        }

        [CompilerGenerated]
        internal void SetProvider(SubtitleProvider value) {
            this.provider = value;
        }

        [CompilerGenerated]
        public bool IsFuzzy() {
            return this.fuzzy;
        }

        [CompilerGenerated]
        internal void SetFuzzy(bool value) {
            this.fuzzy = value;
        }

        public SubtitleInfo ToDefinition() {
            // A model first built from a Subtitle comes back with a null encoding and fuzzy false,
            // since it never had either.
            return new SubtitleInfo(this.GetUrl(), this.GetFileName(), this.GetFormat(), this.GetEncoding(), this.GetLanguage(), this.IsHearingImpaired(), this.IsFuzzy());
        }

        /// <summary>
        /// Drops the encoding and fuzzy, which Subtitle cannot hold, so a round trip through this
        /// loses them.
        /// </summary>
        public Subtitle ToLegacyDefinition() {
            return new Subtitle(this.GetUrl(), this.GetFileName(), this.GetFormat(), this.GetLanguage(), this.IsHearingImpaired());
        }

        /// <summary>
        /// Null input yields null rather than an empty list, and callers must handle it.
        /// </summary>
        public static List<SubtitleModel> ToViewModels(IEnumerable<SubtitleInfo> items) {
            if (items == null)
                return null;

            List<SubtitleModel> result = new List<SubtitleModel>();
            // An empty input gives an empty list, distinct from the null case. Element order is
            // kept, and a null element throws inside the constructor.
            foreach (SubtitleInfo item in items) {
                result.Add(new SubtitleModel(item));
            }

            return result;
        }

        /// <summary>
        /// Same rules as the SubtitleInfo overload, but every model comes out marked Output.
        /// </summary>
        public static List<SubtitleModel> ToViewModels(IEnumerable<Subtitle> items) {
            if (items == null)
                return null;

            List<SubtitleModel> result = new List<SubtitleModel>();
            foreach (Subtitle item in items) {
                result.Add(new SubtitleModel(item));
            }

            return result;
        }

        /// <summary>
        /// Each key's list is converted separately; a null list under a key stays null.
        /// </summary>
        public static Dictionary<string, List<SubtitleModel>> ToViewModelMap(Dictionary<string, List<SubtitleInfo>> items) {
            if (items == null)
                return null;

            Dictionary<string, List<SubtitleModel>> result = new Dictionary<string, List<SubtitleModel>>();
            foreach (var pair in items) {
                // For example, {en: [a, b], fr: null} gives {en: [model a, model b], fr: null}.
                // Keys are copied as they are, without changing case.
                result[pair.Key] = ToViewModels(pair.Value);
            }

            return result;
        }

        /// <summary>
        /// Mirror of the SubtitleInfo map overload, for subtitles.io lists.
        /// </summary>
        public static Dictionary<string, List<SubtitleModel>> ToViewModelMap(Dictionary<string, List<Subtitle>> items) {
            if (items == null)
                return null;

            Dictionary<string, List<SubtitleModel>> result = new Dictionary<string, List<SubtitleModel>>();
            foreach (var pair in items) {
                result[pair.Key] = ToViewModels(pair.Value);
            }

            return result;
        }
    }
}
