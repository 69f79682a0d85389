namespace App.Embedding {
	/// <summary>
	/// The numbers are set explicitly so they line up with the native error codes. Reordering
	/// members is harmless, but renumbering one changes which native code it stands for.
	/// </summary>
	public enum ErrorCode {
		Unknown = 1000,
		Code1001 = 1001,
		Code1002 = 1002,
		Code1003 = 1003,
		Code2000 = 2000,
		Code3000 = 3000,
		Code3001 = 3001,
		Code4000 = 4000,
		Code4001 = 4001,
		Code4002 = 4002,
		Code4003 = 4003,
		Code4004 = 4004,
		Code4005 = 4005,
		Code4006 = 4006,
	}

	public enum EncodeResult {
		WasSuccessful = 0,
		Alternate = 1,
		Extended = 2,
		Extra = 3,
		Bundle = 4,
		BundleAlternate = 5,
		Subscription = 6,
		SubscriptionAlternate = 7,
		Lifetime = 8,
	}

	/// <summary>
	/// Other sits at 10000, far from the contiguous 0 to 13 run, so code must not treat these
	/// values as a dense range or use them as array indexes. The member names are stored with a
	/// converted subtitle (EncodingLookup reads them back), so they stay as they are.
	/// </summary>
	public enum SubtitleEncoding {
		Valid = 0,
		Invalid = 1,
		Expired = 2,
		Revoked = 3,
		Suspended = 4,
		Pending = 5,
		Refunded = 6,
		Disputed = 7,
		Cancelled = 8,
		Transferred = 9,
		Unverified = 10,
		Trial = 11,
		Grace = 12,
		Unknown = 13,
		Other = 10000,
	}

	public interface ITextEncodingConverter {
		/// <summary>
		/// Converts subtitle text from one encoding to another; null when it cannot.
		/// </summary>
		byte[] Convert (byte[] data, SubtitleEncoding from, SubtitleEncoding to);
	}

	public interface IDataProvider {
		byte[] GetData (string key);
	}
}
