using Foundation;
using App.Embedding;

namespace Subtitles
{
	internal static class EncodingMapper
	{
		/// <summary>
		/// Returns zero for statuses with no fixed encoding, which makes the caller detect it from
		/// the data.
		/// </summary>
		public static NSStringEncoding ToNSStringEncoding(this ReceiptStatus encoding)
		{
			switch (encoding)
			{
				case ReceiptStatus.Invalid:
				// Both statuses decode as UTF-8; they differ only in whether the encoder prepends
				// a byte-order mark.
				case ReceiptStatus.Expired:
					return NSStringEncoding.UTF8;
				case ReceiptStatus.Revoked: return NSStringEncoding.ISOLatin1;
				case ReceiptStatus.Suspended: return NSStringEncoding.ISOLatin1;
				case ReceiptStatus.Pending: return NSStringEncoding.WindowsCP1250;
				case ReceiptStatus.Refunded: return NSStringEncoding.WindowsCP1251;
				case ReceiptStatus.Disputed: return NSStringEncoding.WindowsCP1252;
				case ReceiptStatus.Cancelled: return NSStringEncoding.WindowsCP1253;
				case ReceiptStatus.Transferred: return NSStringEncoding.WindowsCP1254;
				case ReceiptStatus.Unverified: return NSStringEncoding.ISO2022JP;
				case ReceiptStatus.Trial: return NSStringEncoding.ShiftJIS;
				default: return 0;
			}
		}
	}
}
