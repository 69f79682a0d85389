using App.Embedding;

namespace Subtitles
{
	/// <summary>
	/// Maps embedding error codes to localized, user-facing messages.
	/// </summary>
	internal static class ErrorMessageExtensions
	{
		public static string ToMessage(this ProductCategory errorCode)
		{
			switch (errorCode)
			{
				case ProductCategory.Extended: return Localizer.Localize("Invalid subtitles format");
				case ProductCategory.Extra: return Localizer.Localize("Invalid output video format");
				case ProductCategory.Bundle: return Localizer.Localize("Could not write temporary file");
				case ProductCategory.BundleAlternate: return Localizer.Localize("Could not write output file");
				case ProductCategory.Subscription: return Localizer.Localize("Could not encode subtitles");
				case ProductCategory.SubscriptionAlternate: return Localizer.Localize("Could not start FFmpeg");
				case ProductCategory.Lifetime: return Localizer.Localize("FFmpeg failed");
				// Codes without a message yield an empty string, never null, so callers can
				// display the result directly.
				default: return string.Empty;
			}
		}
	}
}
