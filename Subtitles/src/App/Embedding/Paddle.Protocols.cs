/*
 * Declares managed views of two Objective-C protocols; Export maps each method to its native
 * selector. One reports receipt verification success or failure with an untyped NSObject, and the
 * other reports a purchase with its receipt, a failure with an NSError, or a cancellation.
 */
using System;
using Foundation;
using ObjCRuntime;
using App.Logging;

namespace App.Embedding {
	// @protocol PSKReceiptDelegate <NSObject>
	[Protocol (Name = "PSKReceiptDelegate", WrapperType = typeof (ReceiptVerificationObserver))]
	public interface IReceiptVerificationDelegate : INativeObject, IDisposable {
		// -(void)verificationSuccess:(NSObject *)object;
		[Export ("verificationSuccess:")]
		[Preserve (Conditional=true)]
		void OnVerificationSuccess (NSObject p0);

		// -(void)verificationFail:(NSObject *)object;
		[Export ("verificationFail:")]
		[Preserve (Conditional=true)]
		void OnVerificationFail (NSObject p0);
	}

	// @protocol PaddleStoreKitDelegate <NSObject>
	[Protocol (Name = "PaddleStoreKitDelegate", WrapperType = typeof (StoreKitDelegateWrapper))]
	public interface IPaddleStoreKitDelegate : INativeObject, IDisposable {
		/// <summary>
		/// The selector keeps its leading capitals; Export must match the native name exactly, or
		/// the callback is never dispatched.
		/// </summary>
		[Export ("PSKProductPurchased:")]
		[Preserve (Conditional=true)]
		void OnProductPurchased (PskReceipt p0);

		// -(void)PSKDidFailWithError:(NSError *)error;
		[Export ("PSKDidFailWithError:")]
		[Preserve (Conditional=true)]
		void OnPurchaseFailed (NSError p0);

		// -(void)PSKDidCancel;
		[Export ("PSKDidCancel")]
		[Preserve (Conditional=true)]
		void OnPurchaseCancelled ();
	}
}
