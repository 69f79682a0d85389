/*
 * Two-value switch between compressing and decompressing; no other modes exist.
 */
namespace Xamarin.InsightsCore.States {
    internal enum CompressionMode {
        Compress,
        Decompress
    }
}
