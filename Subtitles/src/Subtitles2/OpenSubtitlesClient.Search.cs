using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Subtitles2
{
    public partial class OpenSubtitlesClient
    {
        const int HashChunkSize = 65536;

        /// <summary>
        /// The OpenSubtitles hash: the file size plus the 64-bit little-endian sums of the first
        /// and the last 64 KiB (zero-padded when the file is shorter), as 16 lowercase hex digits.
        /// Item1 is the hash, Item2 the size; the stream is left at its start.
        /// </summary>
        public static async Task<Tuple<string, long>> ComputeStreamHashAsync(Stream stream)
        {
            var size = stream.Length;
            var hash = (ulong)size;

            stream.Position = 0;
            hash += SumChunk(await ReadChunk(stream));

            stream.Position = Math.Max(0, size - HashChunkSize);
            hash += SumChunk(await ReadChunk(stream));

            stream.Position = 0;

            return Tuple.Create(hash.ToString("x16"), size);
        }

        static async Task<byte[]> ReadChunk(Stream stream)
        {
            var buffer = new byte[HashChunkSize];
            await ReadStream(stream, buffer);
            return buffer;
        }

        static ulong SumChunk(byte[] buffer)
        {
            ulong sum = 0;
            for (var i = 0; i < buffer.Length; i += 8) {
                sum += BinaryPrimitives.ReadUInt64LittleEndian(buffer.AsSpan(i, 8));
            }
            return sum;
        }

        async Task<Dictionary<string, List<SubtitleMatch>>> Search(EpisodeTag mediaInfo, Dictionary<string, object> query)
        {
            query["sublanguageid"] = FormLanguageCode();

            object[] result;

            await _requestLimiter.WaitAsync();
            try {
                result = await _client.CallAsync("SearchSubtitles", new object[] { _token, new object[] { query } });
            } finally {
                _requestLimiter.Release();
            }

            return ParseResults(mediaInfo, result);
        }
    }
}
