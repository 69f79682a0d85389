using System;
using System.Collections.Generic;
using System.IO;

namespace Subtitles2 {

  /// <summary>
  /// Interface or implementation of type <see cref="SourceFile"/>
  /// </summary>
  public class SourceFile {
    private readonly string fullFileName;

    /// <summary>
    /// The languages wanted for this file.
    /// </summary>
    private string[] wantedLanguages;

    public EventHandler Changed;

    /// <summary>
    /// The saved subtitle of each language, as a <see cref="SubtitleModel"/>.
    /// </summary>
    private readonly Dictionary<string, SubtitleModel> subtitles = new Dictionary<string, SubtitleModel> ();

    /// <summary>
    /// The languages with a saved subtitle, in the order they were added.
    /// </summary>
    private readonly List<string> languages = new List<string> ();

    /// <summary>
    /// The path of each language's saved subtitle.
    /// </summary>
    private readonly Dictionary<string, string> subtitlePaths = new Dictionary<string, string> ();

    public SourceFile (string fileName) {
      fullFileName = fileName;
      // A new file starts in the Off state, which IsFinished treats as not finished.
      SetState (
        RequestState.Off
      );
    }

    /// <summary>
    /// Gets the file.
    /// </summary>
    /// <value>
    /// The file.
    /// </value>
    public string SourcePath () {
        return this.fullFileName;
    }

    /// <summary>
    /// Gets a copy of the saved subtitles.
    /// </summary>
    public Dictionary<string, SubtitleModel> Subtitles () {
        // Returns a copy so callers cannot add or remove subtitles behind the language list.
        return new Dictionary<string, SubtitleModel> (this.subtitles);
    }

    /// <summary>
    /// Gets a copy of the saved subtitle paths.
    /// </summary>
    public Dictionary<string, string> SubtitlePaths () {
        return new Dictionary<string, string> (this.subtitlePaths);
    }

    /// <summary>
    /// Gets the wanted languages.
    /// </summary>
    public string[] WantedLanguages () {
        // Hands out a clone so callers cannot change the stored array; before any are set, an
        // empty array is returned instead of null.
        return this.wantedLanguages == null ? new string[0] : (string[])this.wantedLanguages.Clone ();
    }

    /// <summary>
    /// Sets the wanted languages.
    /// </summary>
    /// <param name="languages">The languages.</param>
    internal void SetWantedLanguages (string[] languages) {
      // Stores the array as given, so later changes by the caller to that array show through.
      this.wantedLanguages = languages;
    }

    /// <summary>
    /// Gets the state: idle (Off), working (On), done (Auto) or failed (Forced).
    /// </summary>
    RequestState state;

    public RequestState State () {
      return this.state;
    }

    /// <summary>
    /// Sets the state.
    /// </summary>
    /// <param name="kind">The kind.</param>
    internal void SetState (RequestState kind) {
      this.state = kind;
    }

    /// <summary>
    /// Gets the error a failed request shows.
    /// </summary>
    RequestError error;

    public RequestError Error () {
      return this.error;
    }

    internal void SetError (RequestError result) {
      this.error = result;
    }

    /// <summary>
    /// Gets the error raised while loading.
    /// </summary>
    Exception loadError;

    public Exception LoadError () {
      return this.loadError;
    }

    internal void SetLoadError (Exception error) {
      this.loadError = error;
    }

    /// <summary>
    /// Gets the search results of each language.
    /// </summary>
    Dictionary<string, List<SubtitleModel>> references;

    public Dictionary<string, List<SubtitleModel>> Results () {
      return this.references;
    }

    internal void SetResults (Dictionary<string, List<SubtitleModel>> references) {
      // Stores the caller's dictionary itself, so its later changes show in the counts below.
      this.references = references;
    }

    /// <summary>
    /// Gets a value indicating whether this instance was found in a watched folder.
    /// </summary>
    bool isFromWatchedFolder;

    public bool IsFromWatchedFolder () {
      return this.isFromWatchedFolder;
    }

    internal void SetFromWatchedFolder (bool fromWatchedFolder) {
      this.isFromWatchedFolder = fromWatchedFolder;
    }

    /// <summary>
    /// Gets the file name of the source path.
    /// </summary>
    public string FileName () {
      // Returns only the last path segment; directory parts of the source path are dropped.
      return Path.GetFileName (
        this.fullFileName
      );
    }

    /// <summary>
    /// Gets a value indicating whether this instance has finished, done or failed.
    /// </summary>
    public bool IsFinished () {
        // Only the Auto and Forced states count as finished; every other state, including Off,
        // does not.
        return this.State () == RequestState.Auto || this.State () == RequestState.Forced;
    }

    /// <summary>
    /// Gets the number of search results.
    /// </summary>
    public int ResultCount () {
        int matchedCount = 0;
        if (this.Results () != null) {

          foreach (var matched in this.Results ()) {
            // Null lists are skipped, so a key mapped to null adds nothing to the count.
            if (matched.Value != null)
              matchedCount += matched.Value.Count;
          }
        }
        return matchedCount;
    }

    /// <summary>
    /// Gets the distinct providers of all search results.
    /// </summary>
    public SubtitleProvider[] GetResultProviders () {
        List<SubtitleProvider> matchedNames = new List<SubtitleProvider> ();
        if (this.Results () != null) {

          foreach (var matched in this.Results ()) {
            if (matched.Value != null) {
              foreach (var model in matched.Value) {
                // Keeps the first occurrence of each mode, so the result follows the order in
                // which references are enumerated, with duplicates removed.
                if (!matchedNames.Contains (model.GetProvider ()))
                  matchedNames.Add (model.GetProvider ());
              }
            }
          }
        }
        return matchedNames.ToArray ();
    }

    /// <summary>
    /// Gets the first non-empty subtitle path in the order the languages were saved.
    /// </summary>
    public string FirstSubtitlePath () {
        // Walks languages in registration order, so the earliest registered language with a
        // non-empty path wins; returns null when none has one.
        foreach (var alias in this.languages) {
          string revealValue;
          if (this.subtitlePaths.TryGetValue (alias, out revealValue)) {
            if (!string.IsNullOrEmpty (revealValue)) {
              return revealValue;
            }
          }
        }
        return null;
    }

    /// <summary>
    /// Gets the languages with a saved subtitle.
    /// </summary>
    public string[] Languages () {
        return this.languages.ToArray ();
    }

    /// <summary>
    /// Determines whether this instance holds a saved subtitle for the specified language.
    /// </summary>
    /// <param name="language">The language.</param>
    /// <returns>
    /// <c>true</c> if the entry exists; otherwise, <c>false</c>.
    /// </returns>
    internal bool HasEntry (string language = null) {
      // With no key, this reports whether anything is registered at all; with a key, the key must
      // be present in both the model and value maps.
      if (string.IsNullOrEmpty (language)) {
        return this.subtitles.Count > 0 && this.subtitlePaths.Count > 0;
      } else {
        return this.subtitles.ContainsKey (language) && this.subtitlePaths.ContainsKey (language);
      }
    }

    /// <summary>
    /// Registers a model with the path it was saved to.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <param name="path">The path.</param>
    internal void Register (SubtitleModel model, string path) {
      // Any language already bound to this same path is dropped first, so each path stays bound
      // to at most one language. Iterating a copy allows removal from the live dictionary during
      // the loop.
      foreach (var kvp in new Dictionary<string, string> (this.subtitlePaths)) {
        if (kvp.Value == path) {
          this.languages.Remove (kvp.Key);
          this.subtitlePaths.Remove (kvp.Key);
          this.subtitles.Remove (kvp.Key);
        }
      }
      // Re-registering an existing language keeps its original place in the order; only new
      // languages are appended.
      if (!languages.Contains (model.GetLanguage ())) {
        this.languages.Add (model.GetLanguage ());
      }
      // Both dictionaries are written for the same language together, keeping their key sets equal
      // to the list of registered languages.
      this.subtitles[model.GetLanguage ()] = model;
      this.subtitlePaths[model.GetLanguage ()] = path;
    }

    /// <summary>
    /// Determines whether the specified model instance is registered.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <returns>
    ///   <c>true</c> if the model is registered; otherwise, <c>false</c>.
    /// </returns>
    public bool Contains (SubtitleModel model) {
      foreach (SubtitleModel item in this.subtitles.Values) {
        // Compares by reference, so a different instance with equal content does not count as
        // registered.
        if (item == model) {
          return true;
        }
      }
      return false;
    }

  }
}
