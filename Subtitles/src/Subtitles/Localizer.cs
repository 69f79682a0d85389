/*
 * Looks up a key's translated string in the main bundle.
 */
using System;
using Foundation;

namespace Subtitles {
	public static class Localizer {
		public static String Localize (string key) {
			return NSBundle.MainBundle.LocalizedString(key, string.Empty, string.Empty);
		}
	}
}
