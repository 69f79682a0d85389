/*
 * Binds the Objective-C receipt-verification delegate protocol to managed code in two directions.
 * ReceiptDelegate is the base a managed class subclasses to receive verificationSuccess: and
 * verificationFail: calls from native code. ReceiptVerificationObserver wraps a native object that
 * already adopts the protocol and forwards each managed call to it as a message send.
 */
using System;
using System.ComponentModel;
using Foundation;
using ObjCRuntime;
using AppKit;
using App.Embedding;

namespace App.Logging {
	// @protocol PSKReceiptDelegate <NSObject>
	[Protocol]
	[Register ("PSKReceiptDelegate", false)]
	[Model]
	public abstract class ReceiptDelegate : NSObject, global::App.Embedding.IReceiptVerificationDelegate
	{
		// @required -(void)verificationFail:(NSObject *)errors;
		[Export ("verificationFail:")]
		public abstract void OnVerificationFail (NSObject errors);

		// @required -(void)verificationSuccess:(NSObject *)receipt;
		[Export ("verificationSuccess:")]
		public abstract void OnVerificationSuccess (NSObject receipt);

		[Export ("init")]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected ReceiptDelegate () : base (NSObjectFlag.Empty)
		{
			// True only when the runtime type is declared in the binding assembly itself, so a
			// subclass from another assembly takes the objc_msgSendSuper path.
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend(this.Handle, global::ObjCRuntime.Selector.GetHandle ("init")), "init");
			} else {
				// A subclass defined elsewhere is initialised through the native superclass's init
				// via objc_msgSendSuper.
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper(base.SuperHandle, global::ObjCRuntime.Selector.GetHandle ("init")), "init");
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected ReceiptDelegate (NSObjectFlag t) : base (t)
		{
			// No init is sent here, which leaves creating the native handle to the derived
			// constructor.
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal ReceiptDelegate (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}
	}

	/// <summary>
	/// Holds no state beyond the wrapped handle and its two cached selectors.
	/// </summary>
	internal sealed class ReceiptVerificationObserver : BaseWrapper, IReceiptVerificationDelegate {
		static readonly IntPtr selVerificationSuccess_Handle = Selector.GetHandle ("verificationSuccess:");
		static readonly IntPtr selVerificationFail_Handle = Selector.GetHandle ("verificationFail:");

		public ReceiptVerificationObserver (IntPtr handle) : base (handle, false)
		{
		}

		[Preserve (Conditional = true)]
		public ReceiptVerificationObserver (IntPtr handle, bool owns) : base (handle, owns)
		{
		}

		[Export ("verificationSuccess:")]
		public void OnVerificationSuccess (NSObject p0)
		{
			// A null argument is sent as nil (IntPtr.Zero) instead of throwing, unlike the
			// purchase wrappers, which reject null.
			global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr (this.Handle, selVerificationSuccess_Handle, p0 == null ? IntPtr.Zero : p0.Handle);
		}

		[Export ("verificationFail:")]
		public void OnVerificationFail (NSObject p0)
		{
			global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr (this.Handle, selVerificationFail_Handle, p0 == null ? IntPtr.Zero : p0.Handle);
		}
	}
}
