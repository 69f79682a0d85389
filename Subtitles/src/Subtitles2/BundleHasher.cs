/*
 * Builds a JSON list of per-file hashes for the folder tree named by the store's identifier,
 * running the walk on a thread-pool task. CollectHashes hashes the files of one folder with the
 * store's updater, stores each path relative to the root, and then recurses. Entries for which the
 * settings file store's Exists returns true are skipped as files and descended into as folders.
 * Some paths and extensions are left out, and a file that throws IOException is dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace Subtitles2 {
    internal static class BundleHasher {
        /// <summary>
        /// Writes two lower-case hex digits per byte, so the bytes {0x0A, 0xFF} give "0aff".
        /// </summary>
        private static string ToHex(byte[] bytes) {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes) {
                string hex = b.ToString("x2");
                builder.Append(hex);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the entries for folder and all nested folders, with every path made relative to
        /// the same rootPath.
        /// </summary>
        private static List<FileHashEntry> CollectHashes(IUpdateStore store, string folder, string rootPath) {
            List<FileHashEntry> entries = new List<FileHashEntry>();
            IFileStore files = store.GetSettings();
            string[] paths = files.ListFiles(folder);
            foreach (string path in paths) {
                // Skips any path containing "ibtool-output" anywhere in it, not only as a folder
                // name.
                if (path.Contains("ibtool-output")) {
                    continue;
                }
                if (files.Exists(path)) {
                    continue;
                }
                string extension = Path.GetExtension(path).ToLower();
                if (extension == ".h" || extension == ".modulemap" || extension == ".strings") {
                    continue;
                }
                // An IOException while opening or hashing drops only that file, and other
                // exception types propagate out of the task.
                try {
                    using (Stream stream = files.OpenRead(path)) {
                        byte[] hash = store.GetUpdater().ComputeHash(stream);
                        string hex = ToHex(hash);
                        string relativePath = path;
                        // The prefix test is ordinal, so with root "/a/B" the path "/a/B/c/d"
                        // becomes "c/d". A path without that exact prefix keeps its full form.
                        if (relativePath.StartsWith(rootPath, StringComparison.Ordinal)) {
                            relativePath = path.Substring(rootPath.Length);
                            relativePath = relativePath.TrimStart(new char[] { '/', '\\' });
                        }
                        FileHashEntry entry = new FileHashEntry();
                        entry.FilePath = relativePath;
                        entry.Hash = hex;
                        entries.Add(entry);
                    }
                } catch (IOException) {
                }
            }
            foreach (string path in paths) {
                if (files.Exists(path)) {
                    // A child named Current inside a folder named Versions is not descended into,
                    // so nothing under it is listed.
                    if (Path.GetFileName(folder) == "Versions" && Path.GetFileName(path) == "Current") {
                        continue;
                    }
                    List<FileHashEntry> nested = CollectHashes(store, path, rootPath);
                    entries.AddRange(nested);
                }
            }
            return entries;
        }

        /// <summary>
        /// The result is UTF-8 JSON: an array of {"file","hash"} objects, with each folder's files
        /// listed before the contents of its subfolders.
        /// </summary>
        internal static Task<byte[]> HashBundleAsync(IUpdateStore store) {
            return Task.Run(() => {
                string rootPath = store.GetIdentifier();
                List<FileHashEntry> entries = CollectHashes(store, rootPath, rootPath);
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(entries.GetType());
                using (MemoryStream stream = new MemoryStream()) {
                    serializer.WriteObject(stream, entries);
                    return stream.ToArray();
                }
            });
        }

        [DataContract]
        internal class FileHashEntry {
            [DataMember(Name = "file")]
            internal string FilePath;

            [DataMember(Name = "hash")]
            internal string Hash;
        }
    }
}
