using System;
using System.ComponentModel;
using Foundation;
using ObjCRuntime;
using AppKit;

namespace App.Logging {
	/// <summary>
	/// Purchase callbacks arrive through this model; only the purchased, failed and cancelled
	/// methods must be overridden, and ProductsReceived must be overridden without calling base.
	/// </summary>
	[Protocol]
	[Register ("PaddleStoreKitDelegate", false)]
	[Model]
	public abstract unsafe class StoreKitDelegate : NSObject, global::App.Embedding.IPaddleStoreKitDelegate {

		[Export ("init")]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected StoreKitDelegate () : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
			// A subclass defined outside this assembly is sent "init" through its superclass, so
			// the native side runs its own initialiser rather than a managed override.
			if (IsDirectBinding) {
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend(this.Handle, global::ObjCRuntime.Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper(base.SuperHandle, global::ObjCRuntime.Selector.GetHandle ("init")), "init");
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected StoreKitDelegate (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal StoreKitDelegate (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}

		/// <summary>
		/// Sent when the user backs out of a purchase; it carries no arguments, so a cancel cannot
		/// be told apart from any other by data.
		/// </summary>
		[Export ("PSKDidCancel")]
		public abstract void OnPurchaseCancelled ();

		[Export ("PSKDidFailWithError:")]
		public abstract void OnPurchaseFailed (NSError error);

		[Export ("PSKProductPurchased:")]
		public abstract void OnProductPurchased (global::App.Embedding.PskReceipt transactionReceipt);

		/// <summary>
		/// The base body throws on purpose, so an override that calls base fails at run time
		/// instead of silently doing nothing.
		/// </summary>
		[Export ("PSKProductsReceived:")]
		public virtual void ProductsReceived (NSObject[] products)
		{
			throw new Foundation.You_Should_Not_Call_base_In_This_Method();
		}
	}

	// @protocol PaddleDelegate <NSObject>
	[Protocol]
	[Register ("PaddleDelegate", false)]
	[Model]
	public class PaddleDelegate : NSObject {
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal PaddleDelegate (IntPtr handle) : base (handle)
		{
		}
	}
}

namespace App.Embedding {
	/// <summary>
	/// Managed view of a native receipt; each property is read and written straight through to the
	/// native object, so values are never cached here except the retained object references below.
	/// </summary>
	[Register ("PSKReceipt", true)]
	public unsafe class PskReceipt : NSObject {
		static readonly IntPtr selDelegateHandle = Selector.GetHandle ("delegate");

		static readonly IntPtr selLastActivatedHandle = Selector.GetHandle ("lastActivated");

		static readonly IntPtr selProductIdHandle = Selector.GetHandle ("productId");

		static readonly IntPtr selReceiptIdHandle = Selector.GetHandle ("receiptId");

		static readonly IntPtr selReceivedDataHandle = Selector.GetHandle ("receivedData");

		static readonly IntPtr selSetDelegate_Handle = Selector.GetHandle ("setDelegate:");

		static readonly IntPtr selSetLastActivated_Handle = Selector.GetHandle ("setLastActivated:");

		static readonly IntPtr selSetProductId_Handle = Selector.GetHandle ("setProductId:");

		static readonly IntPtr selSetReceiptId_Handle = Selector.GetHandle ("setReceiptId:");

		static readonly IntPtr selSetReceivedData_Handle = Selector.GetHandle ("setReceivedData:");

		static readonly IntPtr selSetToken_Handle = Selector.GetHandle ("setToken:");

		static readonly IntPtr selSetUserEmail_Handle = Selector.GetHandle ("setUserEmail:");

		static readonly IntPtr selSetUserId_Handle = Selector.GetHandle ("setUserId:");

		static readonly IntPtr selStoreHandle = Selector.GetHandle ("store");

		static readonly IntPtr selTokenHandle = Selector.GetHandle ("token");

		static readonly IntPtr selUserEmailHandle = Selector.GetHandle ("userEmail");

		static readonly IntPtr selUserIdHandle = Selector.GetHandle ("userId");

		static readonly IntPtr selVerifyHandle = Selector.GetHandle ("verify");

		static readonly IntPtr class_ptr = Class.GetHandle ("PSKReceipt");

		/// <summary>
		/// These fields keep the managed wrappers of retained objects alive while the native
		/// receipt holds them, so they are not collected early under the older reference-counting
		/// mode.
		/// </summary>
		object __mt_LastActivated_var;

		object __mt_ReceivedData_var;

		/// <summary>
		/// The native delegate property is assign, so this field holds the only managed reference
		/// keeping the delegate alive; dropping the caller's own reference would otherwise leave a
		/// dangling pointer.
		/// </summary>
		object __mt_Delegate_var;

		public override IntPtr ClassHandle { get { return class_ptr; } }

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public PskReceipt () : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend(this.Handle, global::ObjCRuntime.Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper(base.SuperHandle, global::ObjCRuntime.Selector.GetHandle ("init")), "init");
			}
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected PskReceipt (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal PskReceipt (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}

		[Export ("store")]
		public virtual void Store ()
		{
			// A subclass not in this assembly sends through its superclass so its own "store"
			// override is not called again in a loop.
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend(this.Handle, global::App.Embedding.PskReceipt.selStoreHandle);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper(base.SuperHandle, global::App.Embedding.PskReceipt.selStoreHandle);
			}
		}

		[Export ("verify")]
		public virtual void Verify ()
		{
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend(this.Handle, global::App.Embedding.PskReceipt.selVerifyHandle);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper(base.SuperHandle, global::App.Embedding.PskReceipt.selVerifyHandle);
			}
		}

		/// <summary>
		/// Returns null when the stored delegate is some other NSObject, not a ReceiptDelegate,
		/// rather than throwing.
		/// </summary>
		public global::App.Logging.ReceiptDelegate TypedDelegate {
			get {
				return Delegate as global::App.Logging.ReceiptDelegate;
			}
			set {
				Delegate = value;
			}
		}

		public virtual NSObject Delegate {
			[Export ("delegate", ArgumentSemantic.Assign)]
			get {
				NSObject ret;
				if (IsDirectBinding) {
					ret = global::ObjCRuntime.Runtime.GetNSObject (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend(this.Handle, global::App.Embedding.PskReceipt.selDelegateHandle));
				} else {
					ret = global::ObjCRuntime.Runtime.GetNSObject (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper(base.SuperHandle, global::App.Embedding.PskReceipt.selDelegateHandle));
				}
				// The getter also caches the result, so reading the delegate keeps whatever object
				// the native side holds alive from then on.
				MarkDirty ();
				__mt_Delegate_var = ret;
				return ret;
			}
			[Export ("setDelegate:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding) {
					// Null is passed as a zero pointer, which clears the native delegate; the
					// field below then drops the managed reference too.
					global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr(this.Handle, global::App.Embedding.PskReceipt.selSetDelegate_Handle, value == null ? IntPtr.Zero : value.Handle);
				} else {
					global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr(base.SuperHandle, global::App.Embedding.PskReceipt.selSetDelegate_Handle, value == null ? IntPtr.Zero : value.Handle);
				}
				MarkDirty ();
				__mt_Delegate_var = value;
			}
		}

		public virtual NSDate LastActivated {
			[Export ("lastActivated", ArgumentSemantic.Retain)]
			get {
				NSDate ret;
				if (IsDirectBinding) {
					ret = global::ObjCRuntime.Runtime.GetNSObject<NSDate> (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend(this.Handle, global::App.Embedding.PskReceipt.selLastActivatedHandle));
				} else {
					ret = global::ObjCRuntime.Runtime.GetNSObject<NSDate> (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper(base.SuperHandle, global::App.Embedding.PskReceipt.selLastActivatedHandle));
				}
				// Under the newer reference-counting mode the runtime keeps retained objects alive
				// itself, so the field is only filled in the older mode.
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_LastActivated_var = ret; return ret;
			}
			[Export ("setLastActivated:", ArgumentSemantic.Retain)]
			set {
				// Every setter rejects null, so a property cannot be cleared from managed code
				// even where the native getter may return null.
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr(this.Handle, global::App.Embedding.PskReceipt.selSetLastActivated_Handle, value.Handle);
				} else {
					global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr(base.SuperHandle, global::App.Embedding.PskReceipt.selSetLastActivated_Handle, value.Handle);
				}
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_LastActivated_var = value; ;
			}
		}

		public virtual string ProductId {
			[Export ("productId")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend(this.Handle, global::App.Embedding.PskReceipt.selProductIdHandle));
				} else {
					return NSString.FromHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper(base.SuperHandle, global::App.Embedding.PskReceipt.selProductIdHandle));
				}
			}
			[Export ("setProductId:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				// The string is copied into a native string for the call and released straight
				// after, so the native side must retain or copy it to keep it.
				var arg0_ptr = NSString.CreateNative (value);
				if (IsDirectBinding) {
					global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr(this.Handle, global::App.Embedding.PskReceipt.selSetProductId_Handle, arg0_ptr);
				} else {
					global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr(base.SuperHandle, global::App.Embedding.PskReceipt.selSetProductId_Handle, arg0_ptr);
				}
				// Released after either branch; if the send throws, this line is skipped and the
				// native string is not freed.
				NSString.ReleaseNative (arg0_ptr);
			}
		}

		public virtual string ReceiptId {
			[Export ("receiptId")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend(this.Handle, global::App.Embedding.PskReceipt.selReceiptIdHandle));
				} else {
					return NSString.FromHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper(base.SuperHandle, global::App.Embedding.PskReceipt.selReceiptIdHandle));
				}
			}
			[Export ("setReceiptId:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				var arg0_ptr = NSString.CreateNative (value);
				if (IsDirectBinding) {
					global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr(this.Handle, global::App.Embedding.PskReceipt.selSetReceiptId_Handle, arg0_ptr);
				} else {
					global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr(base.SuperHandle, global::App.Embedding.PskReceipt.selSetReceiptId_Handle, arg0_ptr);
				}
				NSString.ReleaseNative (arg0_ptr);
			}
		}

		public virtual NSMutableData ReceivedData {
			[Export ("receivedData", ArgumentSemantic.Retain)]
			get {
				NSMutableData ret;
				if (IsDirectBinding) {
					ret = global::ObjCRuntime.Runtime.GetNSObject<NSMutableData> (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend(this.Handle, global::App.Embedding.PskReceipt.selReceivedDataHandle));
				} else {
					ret = global::ObjCRuntime.Runtime.GetNSObject<NSMutableData> (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper(base.SuperHandle, global::App.Embedding.PskReceipt.selReceivedDataHandle));
				}
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_ReceivedData_var = ret; return ret;
			}
			[Export ("setReceivedData:", ArgumentSemantic.Retain)]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr(this.Handle, global::App.Embedding.PskReceipt.selSetReceivedData_Handle, value.Handle);
				} else {
					global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr(base.SuperHandle, global::App.Embedding.PskReceipt.selSetReceivedData_Handle, value.Handle);
				}
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_ReceivedData_var = value; ;
			}
		}

		public virtual string Token {
			[Export ("token")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend(this.Handle, global::App.Embedding.PskReceipt.selTokenHandle));
				} else {
					return NSString.FromHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper(base.SuperHandle, global::App.Embedding.PskReceipt.selTokenHandle));
				}
			}
			[Export ("setToken:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				var arg0_ptr = NSString.CreateNative (value);
				if (IsDirectBinding) {
					global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr(this.Handle, global::App.Embedding.PskReceipt.selSetToken_Handle, arg0_ptr);
				} else {
					global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr(base.SuperHandle, global::App.Embedding.PskReceipt.selSetToken_Handle, arg0_ptr);
				}
				NSString.ReleaseNative (arg0_ptr);
			}
		}

		public virtual string UserEmail {
			[Export ("userEmail")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend(this.Handle, global::App.Embedding.PskReceipt.selUserEmailHandle));
				} else {
					return NSString.FromHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper(base.SuperHandle, global::App.Embedding.PskReceipt.selUserEmailHandle));
				}
			}
			[Export ("setUserEmail:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				var arg0_ptr = NSString.CreateNative (value);
				if (IsDirectBinding) {
					global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr(this.Handle, global::App.Embedding.PskReceipt.selSetUserEmail_Handle, arg0_ptr);
				} else {
					global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr(base.SuperHandle, global::App.Embedding.PskReceipt.selSetUserEmail_Handle, arg0_ptr);
				}
				NSString.ReleaseNative (arg0_ptr);
			}
		}

		public virtual string UserId {
			[Export ("userId")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend(this.Handle, global::App.Embedding.PskReceipt.selUserIdHandle));
				} else {
					return NSString.FromHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper(base.SuperHandle, global::App.Embedding.PskReceipt.selUserIdHandle));
				}
			}
			[Export ("setUserId:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");
				var arg0_ptr = NSString.CreateNative (value);
				if (IsDirectBinding) {
					global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr(this.Handle, global::App.Embedding.PskReceipt.selSetUserId_Handle, arg0_ptr);
				} else {
					global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr(base.SuperHandle, global::App.Embedding.PskReceipt.selSetUserId_Handle, arg0_ptr);
				}
				NSString.ReleaseNative (arg0_ptr);
			}
		}

		/// <summary>
		/// Cached references are dropped only once the native handle is gone, so a Dispose that
		/// leaves the handle in place keeps them.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			if (Handle == IntPtr.Zero) {
				__mt_LastActivated_var = default (NSDate);
				__mt_ReceivedData_var = default (NSMutableData);
				__mt_Delegate_var = default (NSObject);
			}
		}
	}

	public static class StoreKitExtensions {
		/// <summary>
		/// Sends the products to any delegate, even one implemented only in native code; the array
		/// is built just for the call and disposed after.
		/// </summary>
		public static void NotifyProductsReceived (this IPaddleStoreKitDelegate This, NSObject[] products)
		{
			if (products == null) {
				throw new ArgumentNullException ("products");
			}
			var _products = NSArray.FromNSObjects (products);
			global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr(This.Handle, Selector.GetHandle ("PSKProductsReceived:"), _products.Handle);
			_products.Dispose ();
		}
	}
}

namespace App.Logging {
	/// <summary>
	/// Stands in for a native object that adopts the delegate protocol but has no managed subclass,
	/// forwarding each call to it as an Objective-C message.
	/// </summary>
	internal sealed unsafe class StoreKitDelegateWrapper : BaseWrapper, global::App.Embedding.IPaddleStoreKitDelegate {
		static readonly IntPtr selProductPurchased_Handle = Selector.GetHandle ("PSKProductPurchased:");

		static readonly IntPtr selDidFailWithError_Handle = Selector.GetHandle ("PSKDidFailWithError:");

		static readonly IntPtr selDidCancelHandle = Selector.GetHandle ("PSKDidCancel");

		/// <summary>
		/// Defaults to not owning the handle, so disposing the wrapper does not release the native
		/// delegate.
		/// </summary>
		public StoreKitDelegateWrapper (IntPtr handle) : base (handle, false)
		{
		}

		/// <summary>
		/// Kept by the linker only when this type is kept, since the runtime may create it by
		/// reflection with this signature.
		/// </summary>
		[Preserve (Conditional = true)]
		public StoreKitDelegateWrapper (IntPtr handle, bool owns) : base (handle, owns)
		{
		}

		[Export ("PSKProductPurchased:")]
		public void OnProductPurchased (global::App.Embedding.PskReceipt transactionReceipt)
		{
			// Null arguments are refused before messaging, so the native delegate never gets a nil
			// receipt or error through this wrapper.
			if (transactionReceipt == null)
				throw new ArgumentNullException ("transactionReceipt");
			global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr(this.Handle, global::App.Logging.StoreKitDelegateWrapper.selProductPurchased_Handle, transactionReceipt.Handle);
		}

		[Export ("PSKDidFailWithError:")]
		public void OnPurchaseFailed (NSError error)
		{
			if (error == null)
				throw new ArgumentNullException ("error");
			global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr(this.Handle, global::App.Logging.StoreKitDelegateWrapper.selDidFailWithError_Handle, error.Handle);
		}

		[Export ("PSKDidCancel")]
		public void OnPurchaseCancelled ()
		{
			global::ApiDefinitions.NativeBindings.void_objc_msgSend(this.Handle, global::App.Logging.StoreKitDelegateWrapper.selDidCancelHandle);
		}
	}
}
