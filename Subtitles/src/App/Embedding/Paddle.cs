/*
 * Wraps three native Objective-C classes, PaddleStoreKit, PaddleAnalyticsKit and PaddleToolKit, as
 * managed NSObject subclasses, and loads the framework that provides them from the app bundle.
 * Each wrapper method turns its managed arguments into native handles and sends one Objective-C
 * message through objc_msgSend or objc_msgSendSuper. It converts any result back with
 * Runtime.GetNSObject or NSArray.ArrayFromHandle, then releases the temporary native objects it
 * created. Each wrapper type looks up its class handle and selectors in static fields when the
 * type is first initialized. PaddleFrameworkLoader.LoadFramework therefore has to run before any
 * of these types is first touched, or the class names cannot be resolved. PaddleStore and
 * PaddleToolkit are reached through their SharedInstance properties, while PaddleAnalytics exposes
 * only static class messages.
 */
using System;
using System.ComponentModel;
using System.IO;
using ObjCRuntime;
using Foundation;
using AppKit;
using CoreGraphics;
using MediaPlayer;
using App.Logging;

namespace App.Embedding
{
	/// <summary>
	/// Binds this managed type to the existing native class PaddleStoreKit; the true flag marks it
	/// as a wrapper, so the runtime looks up that class instead of registering a new one.
	/// </summary>
	[Register("PaddleStoreKit", true)]
	public unsafe class PaddleStore : NSObject
	{
		/// <summary>
		/// Selectors are resolved once when the type loads and are reused on every call, so no
		/// wrapper call repeats a runtime name lookup.
		/// </summary>
		private static readonly IntPtr selAllProducts = Selector.GetHandle ("allProducts");
		private static readonly IntPtr selDelegate = Selector.GetHandle ("delegate");
		private static readonly IntPtr selPurchaseProduct_ = Selector.GetHandle ("purchaseProduct:");
		private static readonly IntPtr selReceiptForProductId_ = Selector.GetHandle ("receiptForProductId:");
		private static readonly IntPtr selSetDelegate_ = Selector.GetHandle ("setDelegate:");
		private static readonly IntPtr selSharedInstance = Selector.GetHandle ("sharedInstance");
		private static readonly IntPtr selShowProduct_ = Selector.GetHandle ("showProduct:");
		private static readonly IntPtr selShowStoreView = Selector.GetHandle ("showStoreView");
		private static readonly IntPtr selShowStoreViewForProductIds_ = Selector.GetHandle ("showStoreViewForProductIds:");
		private static readonly IntPtr selShowStoreViewForProductType_ = Selector.GetHandle ("showStoreViewForProductType:");
		private static readonly IntPtr selValidReceipts = Selector.GetHandle ("validReceipts");
		/// <summary>
		/// Handle of the native class, returned from ClassHandle and used as the receiver of the
		/// class message behind SharedInstance.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("PaddleStoreKit");

		/// <summary>
		/// Holds the last shared instance returned, but only when the new refcount mode is off, so
		/// the managed wrapper stays reachable from a static root.
		/// </summary>
		static object __mt_SharedInstance_var_static;
		/// <summary>
		/// This field and the next keep the managed objects most recently returned by ValidReceipts
		/// and the delegate property reachable for the life of this wrapper; Dispose clears both.
		/// </summary>
		object __mt_ValidReceipts_var;
		object __mt_Delegate_var;
		public override IntPtr ClassHandle { get { return class_ptr; } }


		[Export ("init")]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		public PaddleStore() : base (NSObjectFlag.Empty)
		{
			// IsDirectBinding is true only when the runtime type's assembly equals
			// NativeBindings.this_assembly. A subclass from another assembly gets false, and every
			// call then goes to the superclass implementation through SuperHandle, so an override
			// that calls base reaches the native method rather than looping back into itself.
			IsDirectBinding = this.GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
			if (IsDirectBinding) {
				// Sends init to the freshly allocated native object and adopts the handle it
				// returns, which may differ from the one the message was sent to.
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		/// <summary>
		/// Lets a subclass construct without creating a native object, leaving it to set up the
		/// handle itself.
		/// </summary>
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected PaddleStore (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = this.GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}

		/// <summary>
		/// Wraps an existing native object by handle, as happens when Runtime.GetNSObject produces
		/// a PaddleStore for a handle coming back from native code.
		/// </summary>
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected internal PaddleStore (IntPtr handle) : base (handle)
		{
			IsDirectBinding = this.GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}

		[Export ("allProducts")]
		public virtual void AllProducts ()
		{
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend (this.Handle, selAllProducts);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper (this.SuperHandle, selAllProducts);
			}
		}

		[Export ("purchaseProduct:")]
		public virtual void PurchaseProduct (string productId)
		{
			// Null is rejected before any native string is created, so nothing needs releasing on
			// this path.
			if (productId == null)
				throw new ArgumentNullException ("productId");
			// CreateNative makes a native copy of the string that this method owns; it is released
			// once the message has returned.
			var nsproductId = NSString.CreateNative (productId);
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr (this.Handle, selPurchaseProduct_, nsproductId);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selPurchaseProduct_, nsproductId);
			}
			NSString.ReleaseNative (nsproductId);
		}

		/// <summary>
		/// Returns the object that native code gives back for the product id, wrapped by
		/// Runtime.GetNSObject; the native string is released only after that wrapper is already
		/// held in ret.
		/// </summary>
		[Export ("receiptForProductId:")]
		public virtual NSObject ReceiptForProductId (string productId)
		{
			if (productId == null)
				throw new ArgumentNullException ("productId");
			var nsproductId = NSString.CreateNative (productId);
			NSObject ret;
			if (IsDirectBinding) {
				ret = Runtime.GetNSObject (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend_IntPtr (this.Handle, selReceiptForProductId_, nsproductId));
			} else {
				ret = Runtime.GetNSObject (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, selReceiptForProductId_, nsproductId));
			}
			NSString.ReleaseNative (nsproductId);
			return ret;
		}

		[Export ("showProduct:")]
		public virtual void ShowProduct (string productId)
		{
			if (productId == null)
				throw new ArgumentNullException ("productId");
			var nsproductId = NSString.CreateNative (productId);
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr (this.Handle, selShowProduct_, nsproductId);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selShowProduct_, nsproductId);
			}
			NSString.ReleaseNative (nsproductId);
		}

		[Export ("showStoreView")]
		public virtual void ShowStoreView ()
		{
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend (this.Handle, selShowStoreView);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper (this.SuperHandle, selShowStoreView);
			}
		}

		/// <summary>
		/// Copies the managed array into a temporary NSArray whose handle is the only argument
		/// sent; the managed array itself never crosses over.
		/// </summary>
		[Export ("showStoreViewForProductIds:")]
		public virtual void ShowStoreViewForProductIds (NSString[] productIds)
		{
			if (productIds == null)
				throw new ArgumentNullException ("productIds");
			var nsarrayproductIds = NSArray.FromNSObjects(productIds);
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr (this.Handle, selShowStoreViewForProductIds_, nsarrayproductIds.Handle);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selShowStoreViewForProductIds_, nsarrayproductIds.Handle);
			}
			// Disposes the managed NSArray wrapper after the call, giving up this method's
			// reference to it.
			nsarrayproductIds.Dispose ();
		}

		[Export ("showStoreViewForProductType:")]
		public virtual void ShowStoreViewForProductType (Channel productType)
		{
			if (IsDirectBinding) {
				// The enum is passed as a 32-bit unsigned value, so its numeric value is what the
				// native method receives.
				global::ApiDefinitions.NativeBindings.void_objc_msgSend_UInt32 (this.Handle, selShowStoreViewForProductType_, (uint) productType);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_UInt32 (this.SuperHandle, selShowStoreViewForProductType_, (uint) productType);
			}
		}


		/// <summary>
		/// Typed view of Delegate: the getter yields null when the current delegate is not a
		/// StoreKitDelegate, and the setter goes through Delegate, so it updates the native side
		/// and the cached reference the same way.
		/// </summary>
		public StoreKitDelegate TypedDelegate {
			get { return Delegate as StoreKitDelegate; }
			set { Delegate = (NSObject) value; }
		}

		public static PaddleStore SharedInstance {
			[Export ("sharedInstance")]
			get {
				// Sent to the class handle rather than an instance, so no IsDirectBinding branch
				// is needed; GetNSObject<PaddleStore> reuses a live wrapper for the handle or
				// creates one through the IntPtr constructor.
				var __ret = Runtime.GetNSObject<PaddleStore>(global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend (class_ptr, selSharedInstance));
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_SharedInstance_var_static = __ret;
				return __ret;
			}
		}

		/// <summary>
		/// Converts the returned native NSArray into a managed NSObject array; each read fetches a
		/// fresh array from native code.
		/// </summary>
		public virtual NSObject[] ValidReceipts {
			[Export ("validReceipts")]
			get {
				NSObject[] __ret;
				if (IsDirectBinding) {
					__ret = NSArray.ArrayFromHandle<NSObject> (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend (this.Handle, selValidReceipts));
				} else {
					__ret = NSArray.ArrayFromHandle<NSObject> (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper (this.SuperHandle, selValidReceipts));
				}
				// With the new refcount mode off, the array is kept in a field so its element
				// wrappers stay reachable while this object lives.
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_ValidReceipts_var = __ret;
				return __ret;
			}
		}

		/// <summary>
		/// The native property uses assign semantics, so the native object does not retain its
		/// delegate; the managed field set in both accessors is what keeps the delegate object
		/// alive while this wrapper lives.
		/// </summary>
		public virtual NSObject Delegate {
			[Export ("delegate", ArgumentSemantic.Assign)]
			get {
				NSObject __ret;
				if (IsDirectBinding) {
					__ret = Runtime.GetNSObject (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend (this.Handle, selDelegate));
				} else {
					__ret = Runtime.GetNSObject (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper (this.SuperHandle, selDelegate));
				}
				MarkDirty ();
				// Unlike ValidReceipts, the delegate is cached whatever the refcount mode.
				__mt_Delegate_var = __ret;
				return __ret;
			}
			[Export ("setDelegate:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding) {
					// Passing null sends a nil handle, which clears the native delegate; the
					// cached field is then set to null as well.
					global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr (this.Handle, selSetDelegate_, value == null ? IntPtr.Zero : value.Handle);
				} else {
					global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetDelegate_, value == null ? IntPtr.Zero : value.Handle);
				}
				MarkDirty ();
				__mt_Delegate_var = value;
			}
		}

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			// Cached references are dropped only once the native handle is zero, so a wrapper
			// still bound to a native object keeps them; the static shared-instance field is not
			// touched here.
			if (Handle == IntPtr.Zero) {
				__mt_ValidReceipts_var = null;
				__mt_Delegate_var = null;
			}
		}
	}

	/// <summary>
	/// Wraps the native class PaddleAnalyticsKit; every member below is a class message sent to
	/// class_ptr, so none of them needs an instance.
	/// </summary>
	[Register("PaddleAnalyticsKit", true)]
	public unsafe class PaddleAnalytics : NSObject
	{
		private static readonly IntPtr selDisableTracking = Selector.GetHandle ("disableTracking");
		private static readonly IntPtr selEnableOptin = Selector.GetHandle ("enableOptin");
		private static readonly IntPtr selEnableTracking = Selector.GetHandle ("enableTracking");
		private static readonly IntPtr selIdentify_ = Selector.GetHandle ("identify:");
		private static readonly IntPtr selIsOptedIn = Selector.GetHandle ("isOptedIn");
		private static readonly IntPtr selPayment_currency_product_store_ = Selector.GetHandle ("payment:currency:product:store:");
		private static readonly IntPtr selPresentOptinDialog = Selector.GetHandle ("presentOptinDialog");
		private static readonly IntPtr selStartTracking = Selector.GetHandle ("startTracking");
		private static readonly IntPtr selTrack_properties_ = Selector.GetHandle ("track:properties:");
		static readonly IntPtr class_ptr = Class.GetHandle ("PaddleAnalyticsKit");

		public override IntPtr ClassHandle { get { return class_ptr; } }


		[Export ("init")]
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		public PaddleAnalytics() : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = this.GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected PaddleAnalytics (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = this.GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected internal PaddleAnalytics (IntPtr handle) : base (handle)
		{
			IsDirectBinding = this.GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}

		/// <summary>
		/// Like EnableOptin, EnableTracking, PresentOptinDialog and StartTracking, this is a single
		/// argument-free class message with no result and no conversion.
		/// </summary>
		[Export ("disableTracking")]
		public static void DisableTracking ()
		{
			global::ApiDefinitions.NativeBindings.void_objc_msgSend (class_ptr, selDisableTracking);
		}

		[Export ("enableOptin")]
		public static void EnableOptin ()
		{
			global::ApiDefinitions.NativeBindings.void_objc_msgSend (class_ptr, selEnableOptin);
		}

		[Export ("enableTracking")]
		public static void EnableTracking ()
		{
			global::ApiDefinitions.NativeBindings.void_objc_msgSend (class_ptr, selEnableTracking);
		}

		[Export ("identify:")]
		public static void Identify (string identifier)
		{
			if (identifier == null)
				throw new ArgumentNullException ("identifier");
			var nsidentifier = NSString.CreateNative (identifier);
			global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr (class_ptr, selIdentify_, nsidentifier);
			NSString.ReleaseNative (nsidentifier);
		}

		/// <summary>
		/// amount is passed by its existing handle and stays owned by the caller. currency and
		/// product get temporary native strings that are released after the call, and store goes
		/// across as an unsigned 32-bit value.
		/// </summary>
		[Export ("payment:currency:product:store:")]
		public static void Payment (NSNumber amount, string currency, string product, ProductKind store)
		{
			if (amount == null)
				throw new ArgumentNullException ("amount");
			if (currency == null)
				throw new ArgumentNullException ("currency");
			if (product == null)
				throw new ArgumentNullException ("product");
			var nscurrency = NSString.CreateNative (currency);
			var nsproduct = NSString.CreateNative (product);
			global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr_IntPtr_IntPtr_UInt32 (class_ptr, selPayment_currency_product_store_, amount.Handle, nscurrency, nsproduct, (uint) store);
			NSString.ReleaseNative (nscurrency);
			NSString.ReleaseNative (nsproduct);
		}

		[Export ("presentOptinDialog")]
		public static void PresentOptinDialog ()
		{
			global::ApiDefinitions.NativeBindings.void_objc_msgSend (class_ptr, selPresentOptinDialog);
		}

		[Export ("startTracking")]
		public static void StartTracking ()
		{
			global::ApiDefinitions.NativeBindings.void_objc_msgSend (class_ptr, selStartTracking);
		}

		/// <summary>
		/// properties is passed by its existing handle and stays owned by the caller; only action
		/// is converted and then released.
		/// </summary>
		[Export ("track:properties:")]
		public static void Track (string action, NSDictionary properties)
		{
			if (action == null)
				throw new ArgumentNullException ("action");
			if (properties == null)
				throw new ArgumentNullException ("properties");
			var nsaction = NSString.CreateNative (action);
			global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr_IntPtr (class_ptr, selTrack_properties_, nsaction, properties.Handle);
			NSString.ReleaseNative (nsaction);
		}

		/// <summary>
		/// Reads the native opt-in flag on every access; nothing is cached.
		/// </summary>
		public static bool IsOptedIn {
			[Export ("isOptedIn")]
			get {
				return global::ApiDefinitions.NativeBindings.bool_objc_msgSend (class_ptr, selIsOptedIn);
			}
		}
	}

	/// <summary>
	/// Wraps the native class PaddleToolKit; its presenting methods are instance messages, reached
	/// through SharedInstance.
	/// </summary>
	[Register("PaddleToolKit", true)]
	public unsafe class PaddleToolkit : NSObject
	{
		private static readonly IntPtr selPresentAppStoreRatingWithSchedule_appId_ = Selector.GetHandle ("presentAppStoreRatingWithSchedule:appId:");
		private static readonly IntPtr selPresentEmailSubscribePromptWithSchedule_message_ = Selector.GetHandle ("presentEmailSubscribePromptWithSchedule:message:");
		private static readonly IntPtr selPresentFeedbackViewWithSchedule_message_label_ = Selector.GetHandle ("presentFeedbackViewWithSchedule:message:label:");
		private static readonly IntPtr selPresentHappinessViewWithSchedule_message_ = Selector.GetHandle ("presentHappinessViewWithSchedule:message:");
		private static readonly IntPtr selPresentRatingViewWithSchedule_message_ = Selector.GetHandle ("presentRatingViewWithSchedule:message:");
		private static readonly IntPtr selSharedInstance = Selector.GetHandle ("sharedInstance");
		static readonly IntPtr class_ptr = Class.GetHandle ("PaddleToolKit");

		/// <summary>
		/// Holds the last shared instance in a static field when the new refcount mode is off,
		/// matching PaddleStore.
		/// </summary>
		static object __mt_SharedInstance_var_static;
		public override IntPtr ClassHandle { get { return class_ptr; } }


		[Export ("init")]
		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		public PaddleToolkit() : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = this.GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected PaddleToolkit (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = this.GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}

		[EditorBrowsableAttribute (EditorBrowsableState.Advanced)]
		protected internal PaddleToolkit (IntPtr handle) : base (handle)
		{
			IsDirectBinding = this.GetType ().Assembly == global::ApiDefinitions.NativeBindings.this_assembly;
		}

		/// <summary>
		/// schedule is the only string left unchecked for null in this method and the four after
		/// it; it is handed to CreateNative as given, while every other string argument throws
		/// ArgumentNullException first.
		/// </summary>
		[Export ("presentAppStoreRatingWithSchedule:appId:")]
		public virtual void PresentAppStoreRating (string schedule, string appId)
		{
			if (appId == null)
				throw new ArgumentNullException ("appId");
			var nsschedule = NSString.CreateNative (schedule);
			var nsappId = NSString.CreateNative (appId);
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selPresentAppStoreRatingWithSchedule_appId_, nsschedule, nsappId);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selPresentAppStoreRatingWithSchedule_appId_, nsschedule, nsappId);
			}
			NSString.ReleaseNative (nsschedule);
			NSString.ReleaseNative (nsappId);
		}

		[Export ("presentEmailSubscribePromptWithSchedule:message:")]
		public virtual void PresentEmailSubscribePrompt (string schedule, string message)
		{
			if (message == null)
				throw new ArgumentNullException ("message");
			var nsschedule = NSString.CreateNative (schedule);
			var nsmessage = NSString.CreateNative (message);
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selPresentEmailSubscribePromptWithSchedule_message_, nsschedule, nsmessage);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selPresentEmailSubscribePromptWithSchedule_message_, nsschedule, nsmessage);
			}
			NSString.ReleaseNative (nsschedule);
			NSString.ReleaseNative (nsmessage);
		}

		/// <summary>
		/// Three temporary native strings are created, sent in one message and then released in the
		/// same order.
		/// </summary>
		[Export ("presentFeedbackViewWithSchedule:message:label:")]
		public virtual void PresentFeedbackView (string schedule, string message, string label)
		{
			if (message == null)
				throw new ArgumentNullException ("message");
			if (label == null)
				throw new ArgumentNullException ("label");
			var nsschedule = NSString.CreateNative (schedule);
			var nsmessage = NSString.CreateNative (message);
			var nslabel = NSString.CreateNative (label);
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr_IntPtr_IntPtr (this.Handle, selPresentFeedbackViewWithSchedule_message_label_, nsschedule, nsmessage, nslabel);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr_IntPtr_IntPtr (this.SuperHandle, selPresentFeedbackViewWithSchedule_message_label_, nsschedule, nsmessage, nslabel);
			}
			NSString.ReleaseNative (nsschedule);
			NSString.ReleaseNative (nsmessage);
			NSString.ReleaseNative (nslabel);
		}

		[Export ("presentHappinessViewWithSchedule:message:")]
		public virtual void PresentHappinessView (string schedule, string message)
		{
			if (message == null)
				throw new ArgumentNullException ("message");
			var nsschedule = NSString.CreateNative (schedule);
			var nsmessage = NSString.CreateNative (message);
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selPresentHappinessViewWithSchedule_message_, nsschedule, nsmessage);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selPresentHappinessViewWithSchedule_message_, nsschedule, nsmessage);
			}
			NSString.ReleaseNative (nsschedule);
			NSString.ReleaseNative (nsmessage);
		}

		[Export ("presentRatingViewWithSchedule:message:")]
		public virtual void PresentRatingView (string schedule, string message)
		{
			if (message == null)
				throw new ArgumentNullException ("message");
			var nsschedule = NSString.CreateNative (schedule);
			var nsmessage = NSString.CreateNative (message);
			if (IsDirectBinding) {
				global::ApiDefinitions.NativeBindings.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selPresentRatingViewWithSchedule_message_, nsschedule, nsmessage);
			} else {
				global::ApiDefinitions.NativeBindings.void_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selPresentRatingViewWithSchedule_message_, nsschedule, nsmessage);
			}
			NSString.ReleaseNative (nsschedule);
			NSString.ReleaseNative (nsmessage);
		}

		/// <summary>
		/// Follows the same pattern as PaddleStore.SharedInstance: a class message returning the
		/// shared native object, wrapped by GetNSObject&lt;PaddleToolkit&gt;.
		/// </summary>
		public static PaddleToolkit SharedInstance {
			[Export ("sharedInstance")]
			get {
				var __ret = Runtime.GetNSObject<PaddleToolkit>(global::ApiDefinitions.NativeBindings.IntPtr_objc_msgSend (class_ptr, selSharedInstance));
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_SharedInstance_var_static = __ret;
				return __ret;
			}
		}
	}

	/// <summary>
	/// Loads the framework binary once per process and keeps its dlopen handle; a failed load
	/// leaves the handle at zero, so the next call tries again.
	/// </summary>
	public static class PaddleFrameworkLoader
	{
		static IntPtr handle = IntPtr.Zero;
		public static void LoadFramework ()
		{
			// The zero check makes repeat calls cost nothing and keeps the library from being
			// opened twice.
			if (handle == IntPtr.Zero){
				string bundle = System.Reflection.Assembly.GetExecutingAssembly ().Location;
				// Walks up from the executing assembly's path until a component named Contents is
				// reached. For /A/X.app/Contents/MonoBundle/App.dll it steps to
				// /A/X.app/Contents/MonoBundle, then stops at /A/X.app/Contents. If no such
				// ancestor exists, the loop ends when the path runs out.
				while (!string.IsNullOrEmpty (bundle) && Path.GetFileName (bundle) != "Contents")
					bundle = Path.GetDirectoryName (bundle);

				// The framework is expected under Contents/Frameworks, giving
				// /A/X.app/Contents/Frameworks/Paddle.framework/Paddle for the example above.
				string lib = bundle + "/Frameworks/Paddle.framework/Paddle";
				handle = Dlfcn.dlopen (lib, 0);
				// A zero handle means dlopen could not load the library; the exception names the
				// path that was tried.
				if (handle == IntPtr.Zero)
					throw new Exception ("could not load shared library " + lib);
			}
		}
	}
}
