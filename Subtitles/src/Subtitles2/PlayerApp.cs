/*
 * Keeps a static list of player applications that starts as a single built-in VLC entry and is
 * replaced by a list fetched from the "apps" page once a settings store is set. A fetched list
 * that parses with at least one app is cached in the store as text under "valid-player-apps". When
 * the fetch returns nothing, the cached text is parsed instead. IsKnownApp and GetDefaultApp read
 * whichever list is current.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Subtitles2 {
	[DataContract]
    public class PlayerApp {
        /// <summary>
        /// Replaced as a whole and never edited in place. TryParseApps assigns only non-empty
        /// lists, so after the static constructor it is never null or empty.
        /// </summary>
        private static List<PlayerApp> apps;

        private static IUpdateStore settingsStore;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string iconUrl;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string downloadUrl;
        
        internal PlayerApp(string name, string iconUrl, string downloadUrl) {
            Name = name;
            IconUrl = iconUrl;
            this.DownloadUrl = downloadUrl;
        }

        [CompilerGenerated]
        public static IUpdateStore GetSettingsStore() {
            return PlayerApp.settingsStore;
        }

        /// <summary>
        /// Starts a load without waiting for it, so the previous list stays in use until the fetch
        /// and parse finish.
        /// </summary>
        [CompilerGenerated]
        public static void SetSettingsStore(IUpdateStore store) {
            PlayerApp.settingsStore = store;
            PlayerApp.LoadAppsAsync();
        }

        [DataMember(Name = "name")]
        public string Name {
            get {
                return this.name;
            }
            internal set {
                this.name = value;
            }
        }

        [DataMember(Name = "icon_url")]
        public string IconUrl {
            get {
                return this.iconUrl;
            }
            internal set {
                this.iconUrl = value;
            }
        }

        [DataMember(Name = "download_url")]
        public string DownloadUrl {
            get {
                return this.downloadUrl;
            }
            internal set {
                this.downloadUrl = value;
            }
        }

        public static PlayerApp CreateDefaultApp() {
            return new PlayerApp("VLC", "https://raw.githubusercontent.com/videolan/vlc/master/share/icons/256x256/vlc.png", "http://www.videolan.org");
        }

        /// <summary>
        /// Compares the file name without its extension, ignoring case, so "C:\Apps\vlc.exe"
        /// matches an app named "VLC".
        /// </summary>
        public static bool IsKnownApp(string path) {
            if (PlayerApp.apps != null) {
                string appName = Path.GetFileNameWithoutExtension(path);
                foreach (PlayerApp app in PlayerApp.apps) {
                    if (string.Equals(app.Name, appName, StringComparison.OrdinalIgnoreCase)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first app of the current list, which is the VLC default until a fetched list
        /// replaces it.
        /// </summary>
        public static PlayerApp GetDefaultApp() {
            if (PlayerApp.apps != null && PlayerApp.apps.Count > 0) {
                return PlayerApp.apps[0];
            }

            return null;
        }

		/// <summary>
		/// Declared async void, so callers cannot await it. If fetched data is present but fails to
		/// parse, the list is left unchanged and the cache is not consulted.
		/// </summary>
		private static async void LoadAppsAsync() {
            Tuple<byte[], string> result = await SubtitleApi.FetchPageAsync(PlayerApp.settingsStore, "apps");
            if (result != null && result.Item1 != null && result.Item1.Length > 0) {
                if (PlayerApp.TryParseApps(result.Item1)) {
                    PlayerApp.settingsStore.SetItem("valid-player-apps", System.Text.Encoding.UTF8.GetString(result.Item1, 0, result.Item1.Length));
                }
            }
            else {
                string cached = PlayerApp.settingsStore.GetItem("valid-player-apps");
                if (!string.IsNullOrEmpty(cached)) {
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(cached);
                    PlayerApp.TryParseApps(bytes);
                }
            }
		}

        /// <summary>
        /// Returns false and leaves the list untouched for null or empty data, for JSON that throws
        /// SerializationException, and for a missing or empty "apps" array.
        /// </summary>
        private static bool TryParseApps(byte[] data) {
            if (data != null && data.Length > 0) {
                var serializer = new DataContractJsonSerializer(typeof(AppListResponse));
                try {
                    AppListResponse response = serializer.ReadObject(new MemoryStream(data)) as AppListResponse;
                    if (response != null && response.Apps != null && response.Apps.Count > 0) {
                        PlayerApp.apps = response.Apps;
                        return true;
                    }
                }
                catch (SerializationException) { }
            }

            return false;
        }

        /// <summary>
        /// Seeds the list with the VLC default so that lookups work before any store is set.
        /// </summary>
        static PlayerApp() {
            List<PlayerApp> defaults = new List<PlayerApp>();
            defaults.Add(PlayerApp.CreateDefaultApp());
            PlayerApp.apps = defaults;
		}

		/// <summary>
		/// Wraps the list under the "apps" key, and each app's fields are filled through the
		/// internal setters of its DataMember properties.
		/// </summary>
		[DataContract]
        internal class AppListResponse {
            [DataMember(Name = "apps")]
            internal List<PlayerApp> Apps;
        }
    }
}
