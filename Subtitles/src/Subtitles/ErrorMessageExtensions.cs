/*
 * Turns an EncodeResult into the localized text shown to the user: each listed member maps to one
 * fixed English key passed through Localizer.Localize.
 */
using App.Embedding;

namespace Subtitles
{
	internal static class ErrorMessageExtensions
	{
		public static string ToMessage(this EncodeResult errorCode)
		{
			switch (errorCode)
			{
				case EncodeResult.Extended: return Localizer.Localize("Invalid subtitles format");
				case EncodeResult.Extra: return Localizer.Localize("Invalid output video format");
				case EncodeResult.Bundle: return Localizer.Localize("Could not write temporary file");
				case EncodeResult.BundleAlternate: return Localizer.Localize("Could not write output file");
				case EncodeResult.Subscription: return Localizer.Localize("Could not encode subtitles");
				case EncodeResult.SubscriptionAlternate: return Localizer.Localize("Could not start FFmpeg");
				case EncodeResult.Lifetime: return Localizer.Localize("FFmpeg failed");
				// Members not listed give an empty string, so there is no text to show for them.
				default: return string.Empty;
			}
		}
	}
}
