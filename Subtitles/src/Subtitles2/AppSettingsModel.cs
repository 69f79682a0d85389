using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Subtitles2 {
    public class AppSettingsModel {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string key;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string label;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string source;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string target;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string version;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool enabled;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Direction mode;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool locked;

        /// <summary>
        /// Built from SubtitleInfo, marked Input; every field maps across, including encoding into
        /// target and fuzzy into locked.
        /// </summary>
        public AppSettingsModel(SubtitleInfo info) {
            this.SetKey(info.GetUrl());
            this.SetLabel(info.GetFileName());
            this.SetSource(info.GetFormat());
            this.SetTarget(info.GetEncoding());
            this.SetVersion(info.GetLanguage());
            this.SetEnabled(info.GetHearingImpaired());
            this.SetMode(Direction.Input);
            this.SetLocked(info.GetIsFuzzy());
        }

        /// <summary>
        /// Built from a Subtitle, marked Output; Subtitle carries no encoding, so target stays null
        /// and locked is always false.
        /// </summary>
        public AppSettingsModel(Subtitle subtitle) {
            this.SetKey(subtitle.Url);
            this.SetLabel(subtitle.FileName);
            this.SetSource(subtitle.Format);
            this.SetVersion(subtitle.Language);
            this.SetEnabled(subtitle.HearingImpaired);
            this.SetMode(Direction.Output);
            this.SetLocked(false);
        }

        [CompilerGenerated]
        public string GetKey() {
            return this.key;
        }

        [CompilerGenerated]
        internal void SetKey(string value) {
            this.key = value;
        }

        [CompilerGenerated]
        public string GetLabel() {
            return this.label;
        }

        [CompilerGenerated]
        internal void SetLabel(string value) {
            this.label = value;
        }

        [CompilerGenerated]
        public string GetSource() {
            return this.source;
        }

        [CompilerGenerated]
        internal void SetSource(string value) {
            this.source = value;
        }

        [CompilerGenerated]
        public string GetTarget() {
            return this.target;
        }

        [CompilerGenerated]
        internal void SetTarget(string value) {
            this.target = value;
        }

        [CompilerGenerated]
        public string GetVersion() {
            return this.version;
        }

        [CompilerGenerated]
        internal void SetVersion(string value) {
            this.version = value;
        }

        [CompilerGenerated]
        public bool IsEnabled() {
            return this.enabled;
        }

        [CompilerGenerated]
        internal void SetEnabled(bool value) {
            this.enabled = value;
        }

        [CompilerGenerated]
        public Direction GetMode() {
            return this.mode;
        }

        [CompilerGenerated]
        internal void SetMode(Direction value) {
            this.mode = value;
        }

        [CompilerGenerated]
        public bool IsLocked() {
            return this.locked;
        }

        [CompilerGenerated]
        internal void SetLocked(bool value) {
            this.locked = value;
        }

        public SubtitleInfo ToDefinition() {
            return new SubtitleInfo(this.GetKey(), this.GetLabel(), this.GetSource(), this.GetTarget(), this.GetVersion(), this.IsEnabled(), this.IsLocked());
        }

        /// <summary>
        /// Drops target and locked, which Subtitle cannot hold, so a round trip through this loses
        /// them.
        /// </summary>
        public Subtitle ToLegacyDefinition() {
            return new Subtitle(this.GetKey(), this.GetLabel(), this.GetSource(), this.GetVersion(), this.IsEnabled());
        }

        /// <summary>
        /// Null input yields null rather than an empty list, and callers must handle it.
        /// </summary>
        public static List<AppSettingsModel> ToViewModels(IEnumerable<SubtitleInfo> items) {
            if (items == null)
                return null;

            List<AppSettingsModel> result = new List<AppSettingsModel>();
            foreach (SubtitleInfo item in items) {
                result.Add(new AppSettingsModel(item));
            }

            return result;
        }

        public static List<AppSettingsModel> ToViewModels(IEnumerable<Subtitle> items) {
            if (items == null)
                return null;

            List<AppSettingsModel> result = new List<AppSettingsModel>();
            foreach (Subtitle item in items) {
                result.Add(new AppSettingsModel(item));
            }

            return result;
        }

        /// <summary>
        /// Each key's list is converted separately; a null list under a key stays null.
        /// </summary>
        public static Dictionary<string, List<AppSettingsModel>> ToViewModelMap(Dictionary<string, List<SubtitleInfo>> items) {
            if (items == null)
                return null;

            Dictionary<string, List<AppSettingsModel>> result = new Dictionary<string, List<AppSettingsModel>>();
            foreach (var pair in items) {
                result[pair.Key] = ToViewModels(pair.Value);
            }

            return result;
        }

        public static Dictionary<string, List<AppSettingsModel>> ToViewModelMap(Dictionary<string, List<Subtitle>> items) {
            if (items == null)
                return null;

            Dictionary<string, List<AppSettingsModel>> result = new Dictionary<string, List<AppSettingsModel>>();
            foreach (var pair in items) {
                result[pair.Key] = ToViewModels(pair.Value);
            }

            return result;
        }
    }
}
