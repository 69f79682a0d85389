/*
 * Gets the backend's auth token, rebuilds the OpenSubtitles and subtitles.io clients from it, and
 * runs items through the download pipeline. ProcessItem takes a slot from downloadLimiter, renews
 * the token when it is missing or expired, and then hands the item to ProcessItemAsync.
 * ApplyMatchesAsync turns an item's per-language results into saved subtitles, and StartSync
 * reports a chosen subtitle to subtitles.io without the caller waiting. The token and both clients
 * are shared fields that FetchAuthTokenAsync replaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Subtitles2
{
    public partial class SubtitleManager
    {
        /// <summary>
        /// The last started token fetch, kept so that overlapping callers await the same task
        /// instead of starting another.
        /// </summary>
        private Task initialization;

        /// <summary>
        /// Gets the token from the backend and sets the services up with it. A call while one is
        /// running shares it.
        /// </summary>
        public Task InitializeAsync()
        {
            // A finished task, failed or not, is replaced, so a later call tries again after an
            // earlier failure.
            if (this.initialization == null || this.initialization.IsCompleted)
            {
                this.initialization = this.FetchAuthTokenAsync();
            }

            return this.initialization;
        }

        private async Task FetchAuthTokenAsync()
        {
            Tuple<object, string> result = await SubtitleApi.FetchTypedAsync(this.platform, "auth", typeof(AuthTokenResponse));
            AuthTokenResponse token = result == null ? null : result.Item1 as AuthTokenResponse;

            if (token == null)
            {
                // On failure the previous token and clients are left untouched.
                this.LogWarning("could not get the auth token from {0}", SubtitleApi.BaseUrl);
                return;
            }

            // ExpiresIn counts seconds from now: 3600 received at 10:00 gives an expiry of 11:00,
            // which ProcessItem compares against DateTime.Now.
            token.ExpiresAt = DateTime.Now.AddSeconds(token.ExpiresIn);
            this.authToken = token;

            // Languages is read before the clients are replaced and assigned back afterwards, so
            // its setter runs again with the new clients in place.
            string[] languages = this.Languages;
            OpenSubtitlesClient previous = this.openSubtitles;

            this.openSubtitles = this.CreateApiSession(false);
            // The new session carries over the signed-in account. previous is dereferenced here,
            // so openSubtitles must already exist before the first fetch.
            this.openSubtitles.UserName = previous.UserName;
            this.openSubtitles.Password = previous.Password;

            // Cleared first, so a subtitles.io client exists only when this token lists the "sio"
            // provider.
            this.subtitlesClient = null;

            if (token.Providers != null && Array.IndexOf(token.Providers, "sio") >= 0)
            {
                this.subtitlesClient = new SubtitlesClient(token.SubtitlesIoPublicKey, token.SubtitlesIoPrivateKey);
                this.subtitlesClient.Options = this.platform.GetTransform();
            }

            this.Languages = languages;
            // Assigning Logger to itself runs its setter again after the clients were replaced.
            this.Logger = this.Logger;

            this.LoadReplacements();
            this.FetchUsage();
        }

        /// <summary>
        /// Marks the item as working and processes it once a download slot is free; without a
        /// token from the backend it fails as "could not connect".
        /// </summary>
        private async void ProcessItem(SourceFile item)
        {
            // The item is reset before it waits for a slot, so a retried item loses its old error
            // and shows as working at once.
            item.SetState(RequestState.On);
            item.SetError(RequestError.Level0);
            item.SetLoadError(null);
            item.SetWantedLanguages(this.Languages);

            this.NotifyChanged(item);

            // Waits for a free slot. The finally block releases it on every path, including the
            // early return below.
            await this.downloadLimiter.WaitAsync();

            try
            {
                if (this.authToken == null || this.authToken.ExpiresAt < DateTime.Now)
                {
                    await this.InitializeAsync();
                }

                // Still null means no token was ever obtained. An expired token whose renewal
                // failed stays set and is used anyway.
                if (this.authToken == null)
                {
                    item.SetState(RequestState.Forced);
                    item.SetError(RequestError.Level7);

                    this.NotifyChanged(item);
                    return;
                }

                await this.ProcessItemAsync(item);
            }
            catch (Exception ex)
            {
                // Caught here because an async void method has no task that could carry the
                // exception to a caller.
                this.LogError("exception processing {0}: {1}", item.SourcePath(), ex);
            }
            finally
            {
                this.downloadLimiter.Release();
            }
        }

        /// <summary>
        /// Downloads the best candidate of the wanted languages in order: the first that is saved
        /// ends it unless all languages are wanted. A failure is kept as the item's result when
        /// nothing was saved.
        /// </summary>
        private async Task<bool> ApplyMatchesAsync(SourceFile item)
        {
            bool saved = false;
            // Holds only the most recent failed language's error.
            RequestError failure = RequestError.Level0;

            if (item.Results() != null)
            {
                // The order of Languages sets priority, and only the first candidate of each
                // language is tried.
                foreach (string language in this.Languages)
                {
                    List<SubtitleModel> candidates;

                    if (item.Results().TryGetValue(language, out candidates) && candidates != null && candidates.Count > 0)
                    {
                        RequestError result = await this.DownloadSubtitleAsync(item, candidates[0]);

                        if (result == RequestError.Level0)
                        {
                            saved = true;

                            if (!this.DownloadAllLanguages)
                            {
                                break;
                            }
                        }
                        else
                        {
                            failure = result;
                        }
                    }
                }
            }

            // With languages [en, fr], en failing and fr saving, saved is true and en's error is
            // not set on the item.
            if (!saved && failure != RequestError.Level0)
            {
                item.SetError(failure);
            }

            return saved;
        }

        /// <summary>
        /// Tells subtitles.io which subtitle was found for the video; errors are only logged.
        /// </summary>
        private async void StartSync(SourceFile item, SubtitleModel subtitle, byte[] data, bool fuzzy)
        {
            // Copied to a local, so a token refresh that replaces the field during the sync does
            // not change which client this call uses.
            SubtitlesClient client = this.subtitlesClient;

            if (client == null)
            {
                return;
            }

            try
            {
                Tuple<string, long> hash;

                // The video is opened and hashed again here. If the file is missing, the exception
                // is only logged.
                using (Stream stream = this.platform.GetSettings().OpenRead(item.SourcePath()))
                {
                    hash = await OpenSubtitlesClient.ComputeStreamHashAsync(stream);
                }

                await client.SyncAsync(hash.Item1, hash.Item2, Path.GetFileName(item.SourcePath()), subtitle.GetLanguage(), fuzzy, subtitle.GetUrl());
            }
            catch (Exception ex)
            {
                this.LogError("exception syncing with subtitles.io: {0}", ex);
            }
        }
    }
}
