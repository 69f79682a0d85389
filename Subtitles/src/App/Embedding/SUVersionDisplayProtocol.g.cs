using System;
using Foundation;
using ObjCRuntime;
using App.Logging;

namespace App.Embedding {
	// @protocol SUVersionDisplay <NSObject>
	[Protocol (Name = "SUVersionDisplay", WrapperType = typeof (SUVersionDisplayWrapper))]
	public interface ISUVersionDisplay : INativeObject, IDisposable {
		// -(void)formatVersion:(NSString * _Nonnull * _Nonnull)inOutVersion andVersion:(NSString * _Nonnull * _Nonnull)inOutBuildVersion;
		[Export ("formatVersion:andVersion:")]
		[Preserve (Conditional=true)]
		void FormatVersion (ref string inOutVersion, ref string inOutBuildVersion);
	}
}
