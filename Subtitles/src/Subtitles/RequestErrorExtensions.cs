/*
 * Turns request error codes into localized user messages. GetErrorMessage falls back in order:
 * first the message for the error code, then an offline or connection message chosen from
 * LoadError, and finally a generic download-failure message.
 */
using Subtitles2;

namespace Subtitles
{
	public static class RequestErrorExtensions
	{
		public static string LocalizedError ( this RequestError error )
		{
			switch (error)
			{
				case RequestError.Level2:
					return Localizer.Localize("Could not read video file");
				case RequestError.Level1:
					return Localizer.Localize("The Internet connection appears to be offline");
				case RequestError.Level5:
					return Localizer.Localize("Could not download subtitle file");
				case RequestError.Level6:
					return Localizer.Localize("Could not write subtitle file");
				case RequestError.Level4:
					return Localizer.Localize("No subtitles found");
				case RequestError.Level3:
					return string.Format(Localizer.Localize("{0} is currently down"), "OpenSubtitles");
				case RequestError.Level7:
					return string.Format (Localizer.Localize ("Could not connect to {0}"), "media-lookup.example");
				// An empty result tells GetErrorMessage to try its fallbacks.
				default:
					return string.Empty;
			}
		}

		public static string GetErrorMessage ( this SourceFile request )
		{
			var message = request.Error ().LocalizedError ();
			if ( string.IsNullOrEmpty ( message ) ) {
				if ( request.LoadError () != null ) {
					// Alerts.IsOfflineError decides between the offline wording and the
					// connection-failure wording.
					if ( Alerts.IsOfflineError ( request.LoadError () ) ) {
						message = Localizer.Localize ( "The Internet connection appears to be offline" );
					}
					else {
						message = string.Format ( Localizer.Localize ( "Could not connect to {0}" ), "OpenSubtitles" );
					}
				}
				// Covers an empty code message when there is also no LoadError.
				if ( string.IsNullOrEmpty ( message ) ) {
					message = Localizer.Localize ( "Could not download subtitle file" );
				}
			}
			return message;
		}
	}
}
