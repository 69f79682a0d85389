/*
 * Adds a byte-pattern search over an ArraySegment. It finds the pattern's first byte with
 * Array.IndexOf and then compares the remaining bytes in place.
 */
using System;

namespace Subtitles2 {
    internal static class ByteSegmentExtensions {
        /// <summary>
        /// A null or empty pattern counts as found and returns true.
        /// </summary>
        public static bool ContainsBytes(this ArraySegment<byte> segment, byte[] pattern) {
            if (pattern == null || pattern.Length == 0) {
                return true;
            }

            int index = segment.Offset;
            int end = segment.Offset + segment.Count;
            while (index >= 0 && index < end) {
                // IndexOf searches to the end of the whole array, and the index < end test then
                // drops start positions outside the segment. A match may still extend past the
                // segment's end while it stays inside the array.
                index = Array.IndexOf(segment.Array, pattern[0], index);
                if (index >= 0 && index < end) {
                    bool match = true;
                    for (int i = 1; i < pattern.Length; i++) {
                        // If the pattern would run past the array's end, the method returns false
                        // at once.
                        if (index + i >= segment.Array.Length) {
                            return false;
                        }
                        if (pattern[i] != segment.Array[index + i]) {
                            match = false;
                            break;
                        }
                    }
                    if (match) {
                        return true;
                    }
                    index++;
                }
            }

            return false;
        }
    }
}
