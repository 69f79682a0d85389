/*
 * Enum values shared with native code; [Native] makes PresentationResult cross as a platform-sized
 * integer (nint).
 */
using ObjCRuntime;

namespace App.Embedding {
	public enum ProductKind : uint {
		Default = 0,
		Standard = 1,
		Premium = 2,
		Trial = 3,
	}

	public enum Channel : uint {
		Stable = 0,
		Beta = 1,
	}

	[Native]
	public enum PresentationResult : long {
		None = 0,
		Shown = 1,
		Dismissed = 2,
		Failed = 3,
		Skipped = 4,
		Deferred = 5,
	}
}
