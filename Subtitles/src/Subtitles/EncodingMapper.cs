using Foundation;
using App.Embedding;

namespace Subtitles
{
	internal static class EncodingMapper
	{
		/// <summary>
		/// Returns zero for members with no fixed encoding, which makes the caller detect it from
		/// the data.
		/// </summary>
		public static NSStringEncoding ToNSStringEncoding(this SubtitleEncoding encoding)
		{
			switch (encoding)
			{
				case SubtitleEncoding.Invalid:
				// Both members decode as UTF-8; they differ only in whether the encoder prepends
				// a byte-order mark.
				case SubtitleEncoding.Expired:
					return NSStringEncoding.UTF8;
				case SubtitleEncoding.Revoked: return NSStringEncoding.ISOLatin1;
				case SubtitleEncoding.Suspended: return NSStringEncoding.ISOLatin1;
				case SubtitleEncoding.Pending: return NSStringEncoding.WindowsCP1250;
				case SubtitleEncoding.Refunded: return NSStringEncoding.WindowsCP1251;
				case SubtitleEncoding.Disputed: return NSStringEncoding.WindowsCP1252;
				case SubtitleEncoding.Cancelled: return NSStringEncoding.WindowsCP1253;
				case SubtitleEncoding.Transferred: return NSStringEncoding.WindowsCP1254;
				case SubtitleEncoding.Unverified: return NSStringEncoding.ISO2022JP;
				case SubtitleEncoding.Trial: return NSStringEncoding.ShiftJIS;
				default: return 0;
			}
		}
	}
}
