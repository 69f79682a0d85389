using System;
using System.ComponentModel;
using System.Drawing;

using Foundation;
using CoreGraphics;
using AppKit;
using ObjCRuntime;
using System.Reflection;
namespace App.Embedding
{
	/// <summary>
	/// Managed binding for the native SUStandardVersionComparator. Registering it with the same
	/// native name (the second argument is true) ties this type to the existing native class rather
	/// than creating a new one.
	/// </summary>
	[Register("SUStandardVersionComparator", true)]
	public class VersionComparator : NSObject
	{
		private const string compareVersionToVersionKey = "compareVersion:toVersion:";
		private const string defaultComparatorKey = "defaultComparator";
		/// <summary>
		/// Holds the last DefaultComparer wrapper only when the newer refcount mode is off.
		/// </summary>
		private static object __mt_DefaultComparer_var;

		[EditorBrowsable(EditorBrowsableState.Advanced), Export("init")]
		public VersionComparator() : base(NSObjectFlag.Empty)
		{
			// Direct binding is used only when the runtime type is this exact binding class from
			// this assembly. A managed subclass defined elsewhere goes through objc_msgSendSuper
			// instead, so the call reaches the native implementation rather than looping back into
			// the subclass's exported override.
			IsDirectBinding = GetType().Assembly == ApiDefinitions.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle(ApiDefinitions.Messaging.IntPtr_objc_msgSend(this.Handle, ObjCRuntime.Selector.GetHandle("init")), "init");
			} else {
				InitializeHandle(ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, ObjCRuntime.Selector.GetHandle("init")), "init");
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected VersionComparator(NSObjectFlag t) : base(t)
		{
			IsDirectBinding = GetType().Assembly == ApiDefinitions.Messaging.this_assembly;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected internal VersionComparator(IntPtr handle) : base(handle)
		{
			IsDirectBinding = GetType().Assembly == ApiDefinitions.Messaging.this_assembly;
		}

		public override IntPtr ClassHandle {
			get { return class_ptr; }
		}
		/// <summary>
		/// Selector handles are looked up once, when the type is initialised, and reused on every
		/// call.
		/// </summary>
		private static readonly IntPtr selCompareVersion_ToVersion_ = ObjCRuntime.Selector.GetHandle("compareVersion:toVersion:");

		/// <summary>
		/// Both arguments must be non-null; a null throws before any native call is made. The
		/// result is whatever the native comparator returns, cast to NSComparisonResult.
		/// </summary>
		[Export("compareVersion:toVersion:")]
		public virtual NSComparisonResult CompareVersions(string versionA, string versionB)
		{
			if (versionA == null)
				throw new ArgumentNullException("versionA");
			if (versionB == null)
				throw new ArgumentNullException("versionB");
			// Both strings are converted to native NSStrings before the call and released
			// afterwards. If the send throws, the two native strings are not released, because
			// there is no try/finally.
			var nsversionA = NSString.CreateNative(versionA);
			var nsversionB = NSString.CreateNative(versionB);
			NSComparisonResult ret;
			if (IsDirectBinding) {
				// The NSComparisonResult return is a native integer: it is 64-bit on 64-bit
				// processes and 32-bit otherwise. The matching msgSend variant must be used, or
				// the return value is read with the wrong width.
				if (IntPtr.Size == 8) {
					ret = (NSComparisonResult) ApiDefinitions.Messaging.Int64_objc_msgSend_IntPtr_IntPtr(this.Handle, selCompareVersion_ToVersion_, nsversionA, nsversionB);
				} else {
					ret = (NSComparisonResult) ApiDefinitions.Messaging.int_objc_msgSend_IntPtr_IntPtr(this.Handle, selCompareVersion_ToVersion_, nsversionA, nsversionB);
				}
			} else {
				if (IntPtr.Size == 8) {
					ret = (NSComparisonResult) ApiDefinitions.Messaging.Int64_objc_msgSendSuper_IntPtr_IntPtr(this.SuperHandle, selCompareVersion_ToVersion_, nsversionA, nsversionB);
				} else {
					ret = (NSComparisonResult) ApiDefinitions.Messaging.int_objc_msgSendSuper_IntPtr_IntPtr(this.SuperHandle, selCompareVersion_ToVersion_, nsversionA, nsversionB);
				}
			}
			NSString.ReleaseNative(nsversionA);
			NSString.ReleaseNative(nsversionB);
			return ret;
		}

		static readonly IntPtr selDefaultComparator = ObjCRuntime.Selector.GetHandle("defaultComparator");
		static readonly IntPtr class_ptr = ObjCRuntime.Class.GetHandle("SUStandardVersionComparator");

		public static VersionComparator DefaultComparer {
			[Export("defaultComparator")]
			get {
				var __ret = Runtime.GetNSObject<VersionComparator>(ApiDefinitions.Messaging.IntPtr_objc_msgSend(class_ptr, selDefaultComparator));
				// Without the newer refcount mode, the returned wrapper is cached in a static
				// field so it stays reachable for as long as the process runs. With the newer mode
				// the runtime tracks ownership itself, and the field is left alone.
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_DefaultComparer_var = __ret;
				return __ret;
			}
		}
	}
}
namespace App.Logging
{
	sealed class SUVersionDisplayWrapper : ObjCRuntime.BaseWrapper, App.Embedding.ISUVersionDisplay
	{
		/// <summary>
		/// Wraps a native handle without taking ownership. The two-argument form lets the caller
		/// state whether ownership is taken, and it is preserved for the runtime to use when
		/// creating wrappers.
		/// </summary>
		public SUVersionDisplayWrapper (IntPtr handle)
			: base(handle, false)
		{
		}

		[global::Foundation.Preserve (Conditional=true)]
		public SUVersionDisplayWrapper (IntPtr handle, bool owns)
			: base(handle, owns)
		{
		}

		static readonly IntPtr selFormatVersion_AndVersion_Handle = Selector.GetHandle ("formatVersion:andVersion:");

		[Export ("formatVersion:andVersion:")]
		public unsafe void FormatVersion (ref string inOutVersion, ref string inOutBuildVersion)
		{
			IntPtr version = NSString.CreateNative (inOutVersion);
			IntPtr build = NSString.CreateNative (inOutBuildVersion);
			IntPtr versionIn = version, buildIn = build;
			global::ApiDefinitions.Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selFormatVersion_AndVersion_Handle, (IntPtr) (&version), (IntPtr) (&build));
			inOutVersion = NSString.FromHandle (version);
			inOutBuildVersion = NSString.FromHandle (build);
			NSString.ReleaseNative (versionIn);
			NSString.ReleaseNative (buildIn);
		}
	}
}
namespace App.Embedding
{
	/// <summary>
	/// Managed binding for the native SUUpdater. Each member forwards a single selector, and
	/// reference-typed results are cached in __mt_ fields so the managed wrappers stay alive.
	/// </summary>
	[Register("SUUpdater", true)]
	public class Updater : NSObject
	{
		private object __mt_FeedURL_var;
		private object __mt_HostBundle_var;
		private object __mt_HttpHeaders_var;
		private object __mt_LastUpdateCheckDate_var;
		private static object __mt_SharedUpdater_var;
		private object __mt_WeakDelegate;

		[EditorBrowsable(EditorBrowsableState.Advanced), Export("init")]
		public Updater() : base(NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType().Assembly == ApiDefinitions.Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle(ApiDefinitions.Messaging.IntPtr_objc_msgSend(this.Handle, ObjCRuntime.Selector.GetHandle("init")), "init");
			} else {
				InitializeHandle(ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, ObjCRuntime.Selector.GetHandle("init")), "init");
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected Updater(NSObjectFlag t) : base(t)
		{
			IsDirectBinding = GetType().Assembly == ApiDefinitions.Messaging.this_assembly;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected internal Updater(IntPtr handle) : base(handle)
		{
			IsDirectBinding = GetType().Assembly == ApiDefinitions.Messaging.this_assembly;
		}

		/// <summary>
		/// Once the base dispose has cleared the handle, the cached references are dropped so they
		/// no longer keep those objects reachable. If the handle is still set, the caches are kept.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (Handle == IntPtr.Zero) {
				__mt_FeedURL_var = null;
				__mt_HostBundle_var = null;
				__mt_HttpHeaders_var = null;
				__mt_LastUpdateCheckDate_var = null;
				__mt_WeakDelegate = null;
			}
		}

		private const string automaticallyChecksForUpdatesKey = "automaticallyChecksForUpdates";
		private const string automaticallyDownloadsUpdatesKey = "automaticallyDownloadsUpdates";
		private const string checkForUpdateInformationKey = "checkForUpdateInformation";
		private const string checkForUpdatesKey = "checkForUpdates:";
		private const string checkForUpdatesInBackgroundKey = "checkForUpdatesInBackground";
		private const string delegateKey = "delegate";
		private const string feedURLKey = "feedURL";
		private const string hostBundleKey = "hostBundle";
		private const string httpHeadersKey = "httpHeaders";
		private const string initForBundleKey = "initForBundle:";
		private const string lastUpdateCheckDateKey = "lastUpdateCheckDate";
		private const string resetUpdateCycleKey = "resetUpdateCycle";
		private const string sendsSystemProfileKey = "sendsSystemProfile";
		private const string setAutomaticallyChecksForUpdatesKey = "setAutomaticallyChecksForUpdates:";
		private const string setAutomaticallyDownloadsUpdatesKey = "setAutomaticallyDownloadsUpdates:";
		private const string setDelegateKey = "setDelegate:";
		private const string setFeedURLKey = "setFeedURL:";
		private const string setHttpHeadersKey = "setHttpHeaders:";
		private const string setSendsSystemProfileKey = "setSendsSystemProfile:";
		private const string setUpdateCheckIntervalKey = "setUpdateCheckInterval:";
		private const string setUserAgentStringKey = "setUserAgentString:";
		private const string sharedUpdaterKey = "sharedUpdater";
		private const string updateCheckIntervalKey = "updateCheckInterval";
	    private const string updateInProgressKey = "updateInProgress";
	    private const string updaterForBundleKey = "updaterForBundle:";
	    private const string userAgentStringKey = "userAgentString";
	    private static readonly IntPtr selAutomaticallyChecksForUpdates = ObjCRuntime.Selector.GetHandle ("automaticallyChecksForUpdates");
		private static readonly IntPtr selAutomaticallyDownloadsUpdates = ObjCRuntime.Selector.GetHandle ("automaticallyDownloadsUpdates");
		private static readonly IntPtr selCheckForUpdateInformation = ObjCRuntime.Selector.GetHandle ("checkForUpdateInformation");
		private static readonly IntPtr selCheckForUpdates_ = ObjCRuntime.Selector.GetHandle ("checkForUpdates:");
		private static readonly IntPtr selCheckForUpdatesInBackground = ObjCRuntime.Selector.GetHandle ("checkForUpdatesInBackground");
		private static readonly IntPtr selDelegate = ObjCRuntime.Selector.GetHandle ("delegate");
		private static readonly IntPtr selFeedURL = ObjCRuntime.Selector.GetHandle ("feedURL");
		private static readonly IntPtr selHostBundle = ObjCRuntime.Selector.GetHandle ("hostBundle");
		private static readonly IntPtr selHttpHeaders = ObjCRuntime.Selector.GetHandle ("httpHeaders");
		private static readonly IntPtr selInitForBundle_ = ObjCRuntime.Selector.GetHandle ("initForBundle:");
		private static readonly IntPtr selLastUpdateCheckDate = ObjCRuntime.Selector.GetHandle ("lastUpdateCheckDate");
		private static readonly IntPtr selResetUpdateCycle = ObjCRuntime.Selector.GetHandle ("resetUpdateCycle");
		private static readonly IntPtr selSendsSystemProfile = ObjCRuntime.Selector.GetHandle ("sendsSystemProfile");
		private static readonly IntPtr selSetAutomaticallyChecksForUpdates_ = ObjCRuntime.Selector.GetHandle ("setAutomaticallyChecksForUpdates:");
		private static readonly IntPtr selSetAutomaticallyDownloadsUpdates_ = ObjCRuntime.Selector.GetHandle ("setAutomaticallyDownloadsUpdates:");
		private static readonly IntPtr selSetDelegate_ = ObjCRuntime.Selector.GetHandle ("setDelegate:");
		private static readonly IntPtr selSetFeedURL_ = ObjCRuntime.Selector.GetHandle ("setFeedURL:");
		private static readonly IntPtr selSetHttpHeaders_ = ObjCRuntime.Selector.GetHandle ("setHttpHeaders:");
		private static readonly IntPtr selSetSendsSystemProfile_ = ObjCRuntime.Selector.GetHandle ("setSendsSystemProfile:");
		private static readonly IntPtr selSetUpdateCheckInterval_ = ObjCRuntime.Selector.GetHandle ("setUpdateCheckInterval:");
		private static readonly IntPtr selSetUserAgentString_ = ObjCRuntime.Selector.GetHandle ("setUserAgentString:");
		private static readonly IntPtr selSharedUpdater = ObjCRuntime.Selector.GetHandle ("sharedUpdater");
		private static readonly IntPtr selUpdateCheckInterval = ObjCRuntime.Selector.GetHandle ("updateCheckInterval");
		private static readonly IntPtr selUpdateInProgress = ObjCRuntime.Selector.GetHandle ("updateInProgress");
		private static readonly IntPtr selUpdaterForBundle_ = ObjCRuntime.Selector.GetHandle ("updaterForBundle:");
		private static readonly IntPtr selUserAgentString = ObjCRuntime.Selector.GetHandle ("userAgentString");
		private static readonly IntPtr class_ptr = ObjCRuntime.Class.GetHandle ("SUUpdater");

		/// <summary>
		/// A null bundle throws before any native init is attempted.
		/// </summary>
		[Export("initForBundle:")]
		public Updater (NSBundle bundle) : base (NSObjectFlag.Empty)
		{
			if (bundle == null)
				throw new ArgumentNullException ("bundle");

			IsDirectBinding = GetType ().Assembly == ApiDefinitions.Messaging.this_assembly;

			if (IsDirectBinding) {
				InitializeHandle (ApiDefinitions.Messaging.IntPtr_objc_msgSend_IntPtr(this.Handle, selInitForBundle_, bundle.Handle), "initForBundle:");
			} else {
				InitializeHandle (ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper_IntPtr(this.SuperHandle, selInitForBundle_, bundle.Handle), "initForBundle:");
			}
		}

		public override IntPtr ClassHandle {
			get { return class_ptr; }
		}

		[Export("checkForUpdateInformation")]
		public virtual void CheckForUpdateInformation ()
		{
			if (IsDirectBinding)
				ApiDefinitions.Messaging.void_objc_msgSend(this.Handle, selCheckForUpdateInformation);
			else
				ApiDefinitions.Messaging.void_objc_msgSendSuper(this.SuperHandle, selCheckForUpdateInformation);
		}

		[Export("checkForUpdates:")]
		public virtual void CheckForUpdates (NSObject sender)
		{
			// A null sender throws rather than being passed on as a nil action sender.
			if (sender == null)
				throw new ArgumentNullException ("sender");

			if (IsDirectBinding)
				ApiDefinitions.Messaging.void_objc_msgSend_IntPtr(this.Handle, selCheckForUpdates_, sender.Handle);
			else
				ApiDefinitions.Messaging.void_objc_msgSendSuper_IntPtr(this.SuperHandle, selCheckForUpdates_, sender.Handle);
		}

		[Export("checkForUpdatesInBackground")]
		public virtual void CheckForUpdatesInBackground ()
		{
			if (IsDirectBinding)
				ApiDefinitions.Messaging.void_objc_msgSend(this.Handle, selCheckForUpdatesInBackground);
			else
				ApiDefinitions.Messaging.void_objc_msgSendSuper(this.SuperHandle, selCheckForUpdatesInBackground);
		}

		[Export("resetUpdateCycle")]
		public virtual void ResetUpdateCycle ()
		{
			if (IsDirectBinding)
				ApiDefinitions.Messaging.void_objc_msgSend(this.Handle, selResetUpdateCycle);
			else
				ApiDefinitions.Messaging.void_objc_msgSendSuper(this.SuperHandle, selResetUpdateCycle);
		}

		/// <summary>
		/// The native side may hand back an existing updater for the bundle. Runtime.GetNSObject
		/// reuses an existing managed wrapper for the same handle when there is one.
		/// </summary>
		[Export("updaterForBundle:")]
		public static Updater UpdaterForBundle (NSBundle bundle)
		{
			if (bundle == null)
				throw new ArgumentNullException ("bundle");

			return Runtime.GetNSObject<Updater> (ApiDefinitions.Messaging.IntPtr_objc_msgSend_IntPtr(class_ptr, selUpdaterForBundle_, bundle.Handle));
		}

		public virtual bool AutomaticallyChecksForUpdates {
			[Export ("automaticallyChecksForUpdates")]
			get {
				if (IsDirectBinding) {
					return ApiDefinitions.Messaging.bool_objc_msgSend(this.Handle, selAutomaticallyChecksForUpdates);
				} else {
					return ApiDefinitions.Messaging.bool_objc_msgSendSuper(this.SuperHandle, selAutomaticallyChecksForUpdates);
				}
			}
			[Export ("setAutomaticallyChecksForUpdates:")]
			set {
				if (IsDirectBinding) {
					ApiDefinitions.Messaging.void_objc_msgSend_bool(this.Handle, selSetAutomaticallyChecksForUpdates_, value);
				} else {
					ApiDefinitions.Messaging.void_objc_msgSendSuper_bool(this.SuperHandle, selSetAutomaticallyChecksForUpdates_, value);
				}
			}
		}

		public virtual bool AutomaticallyDownloadsUpdates {
			[Export ("automaticallyDownloadsUpdates")]
			get {
				if (IsDirectBinding) {
					return ApiDefinitions.Messaging.bool_objc_msgSend(this.Handle, selAutomaticallyDownloadsUpdates);
				} else {
					return ApiDefinitions.Messaging.bool_objc_msgSendSuper(this.SuperHandle, selAutomaticallyDownloadsUpdates);
				}
			}
			[Export ("setAutomaticallyDownloadsUpdates:")]
			set {
				if (IsDirectBinding) {
					ApiDefinitions.Messaging.void_objc_msgSend_bool(this.Handle, selSetAutomaticallyDownloadsUpdates_, value);
				} else {
					ApiDefinitions.Messaging.void_objc_msgSendSuper_bool(this.SuperHandle, selSetAutomaticallyDownloadsUpdates_, value);
				}
			}
		}

		/// <summary>
		/// Returns null when the delegate is set but is not an UpdaterDelegate. Setting this
		/// property goes through Delegate, so the keep-alive handling there applies here as well.
		/// </summary>
		public App.Logging.UpdaterDelegate TypedDelegate {
			get { return Delegate as App.Logging.UpdaterDelegate; }
			set { Delegate = value; }
		}

		public virtual NSUrl FeedUrl {
			[Export ("feedURL", ArgumentSemantic.Copy)]
			get {
				NSUrl __ret;
				if (IsDirectBinding) {
					__ret = Runtime.GetNSObject<NSUrl> (ApiDefinitions.Messaging.IntPtr_objc_msgSend(this.Handle, selFeedURL));
				} else {
					__ret = Runtime.GetNSObject<NSUrl> (ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selFeedURL));
				}
				// Caches the wrapper for the property value, as with the other getters, only when
				// the newer refcount mode is off.
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_FeedURL_var = __ret;
				return __ret;
			}
			[Export("setFeedURL:", ArgumentSemantic.Copy)]
			set {
				// The setter rejects null, so this property cannot be used to clear the feed URL.
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					ApiDefinitions.Messaging.void_objc_msgSend_IntPtr(this.Handle, selSetFeedURL_, value.Handle);
				} else {
					ApiDefinitions.Messaging.void_objc_msgSendSuper_IntPtr(this.SuperHandle, selSetFeedURL_, value.Handle);
				}
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_FeedURL_var = value;
			}
		}

		public virtual NSBundle HostBundle {
			[Export ("hostBundle", ArgumentSemantic.Retain)]
			get {
				NSBundle __ret;
				if (IsDirectBinding) {
					__ret = Runtime.GetNSObject<NSBundle> (ApiDefinitions.Messaging.IntPtr_objc_msgSend(this.Handle, selHostBundle));
				} else {
					__ret = Runtime.GetNSObject<NSBundle> (ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selHostBundle));
				}
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_HostBundle_var = __ret;
				return __ret;
			}
		}

		public virtual NSDictionary HttpHeaders {
			[Export ("httpHeaders", ArgumentSemantic.Copy)]
			get {
				NSDictionary __ret;
				if (IsDirectBinding) {
					__ret = Runtime.GetNSObject<NSDictionary> (ApiDefinitions.Messaging.IntPtr_objc_msgSend(this.Handle, selHttpHeaders));
				} else {
					__ret = Runtime.GetNSObject<NSDictionary> (ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selHttpHeaders));
				}
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_HttpHeaders_var = __ret;
				return __ret;
			}
			[Export("setHttpHeaders:", ArgumentSemantic.Copy)]
			set {
				// Null is rejected here too, so the headers cannot be cleared through this setter.
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					ApiDefinitions.Messaging.void_objc_msgSend_IntPtr(this.Handle, selSetHttpHeaders_, value.Handle);
				} else {
					ApiDefinitions.Messaging.void_objc_msgSendSuper_IntPtr(this.SuperHandle, selSetHttpHeaders_, value.Handle);
				}
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_HttpHeaders_var = value;
			}
		}

		public virtual NSDate LastUpdateCheckDate {
			[Export ("lastUpdateCheckDate", ArgumentSemantic.Copy)]
			get {
				NSDate __ret;
				if (IsDirectBinding) {
					__ret = Runtime.GetNSObject<NSDate> (ApiDefinitions.Messaging.IntPtr_objc_msgSend(this.Handle, selLastUpdateCheckDate));
				} else {
					__ret = Runtime.GetNSObject<NSDate> (ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selLastUpdateCheckDate));
				}
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_LastUpdateCheckDate_var = __ret;
				return __ret;
			}
		}

		public virtual bool SendsSystemProfile {
			[Export ("sendsSystemProfile")]
			get {
				if (IsDirectBinding) {
					return ApiDefinitions.Messaging.bool_objc_msgSend(this.Handle, selSendsSystemProfile);
				} else {
					return ApiDefinitions.Messaging.bool_objc_msgSendSuper(this.SuperHandle, selSendsSystemProfile);
				}
			}
			[Export("setSendsSystemProfile:")]
			set {
				if (IsDirectBinding) {
					ApiDefinitions.Messaging.void_objc_msgSend_bool(this.Handle, selSetSendsSystemProfile_, value);
				} else {
					ApiDefinitions.Messaging.void_objc_msgSendSuper_bool(this.SuperHandle, selSetSendsSystemProfile_, value);
				}
			}
		}

		/// <summary>
		/// Class-level call, so there is no direct/super branch. The result is cached in a static
		/// field when the newer refcount mode is off.
		/// </summary>
		public static Updater SharedUpdater {
			[Export("sharedUpdater")]
			get {
				var __ret = Runtime.GetNSObject<Updater> (ApiDefinitions.Messaging.IntPtr_objc_msgSend(class_ptr, selSharedUpdater));
				if (!NSObject.IsNewRefcountEnabled ())
					__mt_SharedUpdater_var = __ret;
				return __ret;
			}
		}

		/// <summary>
		/// This is a double passed straight through in both directions; no range check is made on
		/// the managed side.
		/// </summary>
		public virtual double UpdateCheckInterval {
			[Export ("updateCheckInterval")]
			get {
				if (IsDirectBinding) {
					return ApiDefinitions.Messaging.Double_objc_msgSend(this.Handle, selUpdateCheckInterval);
				} else {
					return ApiDefinitions.Messaging.Double_objc_msgSendSuper(this.SuperHandle, selUpdateCheckInterval);
				}
			}
			[Export("setUpdateCheckInterval:")]
			set {
				if (IsDirectBinding) {
					ApiDefinitions.Messaging.void_objc_msgSend_Double(this.Handle, selSetUpdateCheckInterval_, value);
				} else {
					ApiDefinitions.Messaging.void_objc_msgSendSuper_Double(this.SuperHandle, selSetUpdateCheckInterval_, value);
				}
			}
		}

		public virtual bool UpdateInProgress {
			[Export("updateInProgress")]
			get {
				if (IsDirectBinding) {
					return ApiDefinitions.Messaging.bool_objc_msgSend(this.Handle, selUpdateInProgress);
				} else {
					return ApiDefinitions.Messaging.bool_objc_msgSendSuper(this.SuperHandle, selUpdateInProgress);
				}
			}
		}

		public virtual string UserAgentString {
			[Export("userAgentString")]
			get {
				if (IsDirectBinding) {
					return NSString.FromHandle (ApiDefinitions.Messaging.IntPtr_objc_msgSend(this.Handle, selUserAgentString));
				} else {
					return NSString.FromHandle (ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selUserAgentString));
				}
			}
			[Export("setUserAgentString:")]
			set {
				if (value == null)
					throw new ArgumentNullException ("value");

				// The native string lives only for the duration of the call. It is released right
				// afterwards, on the assumption that the native setter keeps its own copy or
				// retain.
				var nsvalue = NSString.CreateNative(value);
				if (IsDirectBinding) {
					ApiDefinitions.Messaging.void_objc_msgSend_IntPtr(this.Handle, selSetUserAgentString_, nsvalue);
				} else {
					ApiDefinitions.Messaging.void_objc_msgSendSuper_IntPtr(this.SuperHandle, selSetUserAgentString_, nsvalue);
				}
				NSString.ReleaseNative(nsvalue);
			}
		}

		public virtual NSObject Delegate {
			[Export ("delegate", ArgumentSemantic.Assign)]
			get {
				NSObject __ret;
				if (IsDirectBinding) {
					__ret = Runtime.GetNSObject (ApiDefinitions.Messaging.IntPtr_objc_msgSend(this.Handle, selDelegate));
				} else {
					__ret = Runtime.GetNSObject (ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper(this.SuperHandle, selDelegate));
				}
				// Flags this managed wrapper as holding extra state, then keeps a managed
				// reference to the delegate. The native property is Assign, so it does not retain
				// the object; without this field the managed delegate could be collected while
				// native code still points at it.
				MarkDirty ();
				__mt_WeakDelegate = __ret;
				return __ret;
			}
			[Export ("setDelegate:", ArgumentSemantic.Assign)]
			set {
				if (IsDirectBinding) {
					ApiDefinitions.Messaging.void_objc_msgSend_IntPtr(this.Handle, selSetDelegate_, value == null ? IntPtr.Zero : value.Handle);
				} else {
					ApiDefinitions.Messaging.void_objc_msgSendSuper_IntPtr(this.SuperHandle, selSetDelegate_, value == null ? IntPtr.Zero : value.Handle);
				}
				// Same reason as the getter: the native side only assigns, so the managed
				// reference in __mt_WeakDelegate is what keeps the delegate alive. Passing null
				// clears both sides, and the native call receives IntPtr.Zero.
				MarkDirty ();
				__mt_WeakDelegate = value;
			}
		}
	}
}
