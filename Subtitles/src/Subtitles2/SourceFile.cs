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
    /// The tags of this file.
    /// </summary>
    private string[] excludedFileNames;

    public EventHandler Changed;

    /// <summary>
    /// A mapping of a version to its <see cref="SubtitleModel"/>.
    /// </summary>
    private readonly Dictionary<string, SubtitleModel> aliasedFileMatched = new Dictionary<string, SubtitleModel> ();

    /// <summary>
    /// The registered versions, in the order they were added.
    /// </summary>
    private readonly List<string> languagePreferences = new List<string> ();

    /// <summary>
    /// A mapping of a version to its value.
    /// </summary>
    private readonly Dictionary<string, string> aliasedFileMapping = new Dictionary<string, string> ();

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
    /// Gets a copy of the registered items.
    /// </summary>
    public Dictionary<string, SubtitleModel> Items () {
        // Returns a copy so callers cannot add or remove registrations behind the version list.
        return new Dictionary<string, SubtitleModel> (this.aliasedFileMatched);
    }

    /// <summary>
    /// Gets a copy of the registered values.
    /// </summary>
    public Dictionary<string, string> ValueMap () {
        return new Dictionary<string, string> (this.aliasedFileMapping);
    }

    /// <summary>
    /// Gets the tags.
    /// </summary>
    public string[] Tags () {
        // Hands out a clone so callers cannot change the stored array; before any tags are set, an
        // empty array is returned instead of null.
        return this.excludedFileNames == null ? new string[0] : (string[])this.excludedFileNames.Clone ();
    }

    /// <summary>
    /// Sets the tags.
    /// </summary>
    /// <param name="tags">The tags.</param>
    internal void SetTags (string[] tags) {
      // Stores the array as given, so later changes by the caller to that array show through.
      this.excludedFileNames = tags;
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
    /// Gets the references.
    /// </summary>
    Dictionary<string, List<SubtitleModel>> references;

    public Dictionary<string, List<SubtitleModel>> References () {
      return this.references;
    }

    internal void SetReferences (Dictionary<string, List<SubtitleModel>> references) {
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
    /// Gets the number of references.
    /// </summary>
    public int ReferenceCount () {
        int matchedCount = 0;
        if (this.References () != null) {

          foreach (var matched in this.References ()) {
            // Null lists are skipped, so a key mapped to null adds nothing to the count.
            if (matched.Value != null)
              matchedCount += matched.Value.Count;
          }
        }
        return matchedCount;
    }

    /// <summary>
    /// Gets the distinct modes of all references.
    /// </summary>
    public SubtitleProvider[] GetReferencedSymbols () {
        List<SubtitleProvider> matchedNames = new List<SubtitleProvider> ();
        if (this.References () != null) {

          foreach (var matched in this.References ()) {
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
    /// Gets the first non-empty value in registration order.
    /// </summary>
    public string FirstValue () {
        // Walks versions in registration order, so the earliest registered version with a
        // non-empty value wins; returns null when none has one.
        foreach (var alias in this.languagePreferences) {
          string revealValue;
          if (this.aliasedFileMapping.TryGetValue (alias, out revealValue)) {
            if (!string.IsNullOrEmpty (revealValue)) {
              return revealValue;
            }
          }
        }
        return null;
    }

    /// <summary>
    /// Gets the registered keys.
    /// </summary>
    public string[] Keys () {
        return this.languagePreferences.ToArray ();
    }

    /// <summary>
    /// Determines whether this instance holds an entry for the specified key.
    /// </summary>
    /// <param name="fileKey">The key.</param>
    /// <returns>
    /// <c>true</c> if the entry exists; otherwise, <c>false</c>.
    /// </returns>
    internal bool HasEntry (string fileKey = null) {
      // With no key, this reports whether anything is registered at all; with a key, the key must
      // be present in both the model and value maps.
      if (string.IsNullOrEmpty (fileKey)) {
        return this.aliasedFileMatched.Count > 0 && this.aliasedFileMapping.Count > 0;
      } else {
        return this.aliasedFileMatched.ContainsKey (fileKey) && this.aliasedFileMapping.ContainsKey (fileKey);
      }
    }

    /// <summary>
    /// Registers a model with the specified value.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <param name="fileKey">The value.</param>
    internal void Register (SubtitleModel model, string fileKey) {
      // Any version already bound to this same value is dropped first, so each value stays bound
      // to at most one version. Iterating a copy allows removal from the live dictionary during
      // the loop.
      foreach (var kvp in new Dictionary<string, string> (this.aliasedFileMapping)) {
        if (kvp.Value == fileKey) {
          this.languagePreferences.Remove (kvp.Key);
          this.aliasedFileMapping.Remove (kvp.Key);
          this.aliasedFileMatched.Remove (kvp.Key);
        }
      }
      // Re-registering an existing version keeps its original place in the order; only new
      // versions are appended.
      if (!languagePreferences.Contains (model.GetLanguage ())) {
        this.languagePreferences.Add (model.GetLanguage ());
      }
      // Both dictionaries are written for the same version together, keeping their key sets equal
      // to the list of registered versions.
      this.aliasedFileMatched[model.GetLanguage ()] = model;
      this.aliasedFileMapping[model.GetLanguage ()] = fileKey;
    }

    /// <summary>
    /// Determines whether the specified model instance is registered.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <returns>
    ///   <c>true</c> if the model is registered; otherwise, <c>false</c>.
    /// </returns>
    public bool Contains (SubtitleModel model) {
      foreach (SubtitleModel item in this.aliasedFileMatched.Values) {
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
