using System;
using Foundation;
using ObjCRuntime;
using App.Logging;

namespace App.Embedding
{
	// @protocol SUAppcastDelegate <NSObject>
	[Protocol (Name = "SUAppcastDelegate", WrapperType = typeof (AppcastDelegateWrapper))]
	public interface ISUAppcastDelegate : INativeObject, IDisposable {
		// -(void)appcastDidFinishLoading:(SUAppcast * _Nonnull)appcast;
		[Export ("appcastDidFinishLoading:")]
		[Preserve (Conditional=true)]
		void OnAppcastLoaded (SUAppcast appcast);

		// -(void)appcast:(SUAppcast * _Nonnull)appcast failedToLoadWithError:(NSError * _Nonnull)error;
		[Export ("appcast:failedToLoadWithError:")]
		[Preserve (Conditional=true)]
		void OnAppcastFailed (SUAppcast appcast, NSError error);
	}
}
