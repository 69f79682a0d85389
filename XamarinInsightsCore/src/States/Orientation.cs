/*
 * Device orientation names: four screen positions including flipped ones, face up, face down, and
 * an unknown fallback.
 */
namespace Xamarin.InsightsCore.States {
    internal static class Orientation {
        public const string Landscape = "landscape";
        public const string Portrait = "portrait";
        public const string LandscapeFlipped = "landscapeFlipped";
        public const string PortraitFlipped = "portraitFlipped";
        public const string FaceUp = "faceUp";
        public const string FaceDown = "faceDown";
        public const string Unknown = "unknown";
    }
}
