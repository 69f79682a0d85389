using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;

namespace App.Embedding {
	// @interface AMMessage : NSObject
	[Register ("AMMessage", true)]
	public class MessagePresenter : NSObject {
		static readonly IntPtr selDictionary = Selector.GetHandle ("dictionary");
		static readonly IntPtr selId = Selector.GetHandle ("ID");
		static readonly IntPtr selInitWithDictionary = Selector.GetHandle ("initWithDictionary:");
		static readonly IntPtr selMessage = Selector.GetHandle ("message");
		static readonly IntPtr selPresent = Selector.GetHandle ("present");
		static readonly IntPtr selPresentIfNeeded = Selector.GetHandle ("presentIfNeeded");
		static readonly IntPtr selRepeat = Selector.GetHandle ("repeat");
		static readonly IntPtr selScheduleMessagePresentation = Selector.GetHandle ("scheduleMessagePresentation");
		static readonly IntPtr selScheduleMessagePresentationWithUrl = Selector.GetHandle ("scheduleMessagePresentationWithURL:interval:");
		static readonly IntPtr selSetPresented = Selector.GetHandle ("setPresented:");
		static readonly IntPtr selShouldBePresented = Selector.GetHandle ("shouldBePresented");
		static readonly IntPtr selTitle = Selector.GetHandle ("title");
		static readonly IntPtr selUnscheduleMessagePresentation = Selector.GetHandle ("unscheduleMessagePresentation");
		static readonly IntPtr classHandle = Class.GetHandle ("AMMessage");

		object dictionaryCache;

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public MessagePresenter () : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinitions.Messaging.this_assembly;
			InitializeHandle (SendIntPtr (Selector.GetHandle ("init")), "init");
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected MessagePresenter (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinitions.Messaging.this_assembly;
		}

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal MessagePresenter (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == ApiDefinitions.Messaging.this_assembly;
		}

		// -(instancetype _Nonnull)initWithDictionary:(NSDictionary * _Nonnull)aDict;
		[DesignatedInitializer]
		[Export ("initWithDictionary:")]
		public MessagePresenter (NSDictionary aDict) : base (NSObjectFlag.Empty)
		{
			if (aDict == null)
				throw new ArgumentNullException ("aDict");
			IsDirectBinding = GetType ().Assembly == ApiDefinitions.Messaging.this_assembly;
			var handle = IsDirectBinding
				? ApiDefinitions.Messaging.IntPtr_objc_msgSend_IntPtr (Handle, selInitWithDictionary, aDict.Handle)
				: ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper_IntPtr (SuperHandle, selInitWithDictionary, aDict.Handle);
			InitializeHandle (handle, "initWithDictionary:");
		}

		public override IntPtr ClassHandle {
			get { return classHandle; }
		}

		IntPtr SendIntPtr (IntPtr selector)
		{
			return IsDirectBinding
				? ApiDefinitions.Messaging.IntPtr_objc_msgSend (Handle, selector)
				: ApiDefinitions.Messaging.IntPtr_objc_msgSendSuper (SuperHandle, selector);
		}

		bool SendBool (IntPtr selector)
		{
			return IsDirectBinding
				? ApiDefinitions.Messaging.bool_objc_msgSend (Handle, selector)
				: ApiDefinitions.Messaging.bool_objc_msgSendSuper (SuperHandle, selector);
		}

		// -(BOOL)present;
		[Export ("present")]
		public virtual bool Present ()
		{
			return SendBool (selPresent);
		}

		// -(BOOL)presentIfNeeded;
		[Export ("presentIfNeeded")]
		public virtual bool PresentIfNeeded ()
		{
			return SendBool (selPresentIfNeeded);
		}

		// +(void)scheduleMessagePresentation;
		[Export ("scheduleMessagePresentation")]
		public static void ScheduleMessagePresentation ()
		{
			ApiDefinitions.Messaging.void_objc_msgSend (classHandle, selScheduleMessagePresentation);
		}

		// +(void)scheduleMessagePresentationWithURL:(NSURL * _Nonnull)theURL interval:(double)interval;
		[Export ("scheduleMessagePresentationWithURL:interval:")]
		public static void ScheduleMessagePresentationWithUrl (NSUrl theURL, double interval)
		{
			if (theURL == null)
				throw new ArgumentNullException ("theURL");
			ApiDefinitions.Messaging.void_objc_msgSend_IntPtr_Double (classHandle, selScheduleMessagePresentationWithUrl, theURL.Handle, interval);
		}

		// -(void)setPresented:(BOOL)state;
		[Export ("setPresented:")]
		public virtual void SetPresented (bool state)
		{
			if (IsDirectBinding)
				ApiDefinitions.Messaging.void_objc_msgSend_bool (Handle, selSetPresented, state);
			else
				ApiDefinitions.Messaging.void_objc_msgSendSuper_bool (SuperHandle, selSetPresented, state);
		}

		// -(void)unscheduleMessagePresentation;
		[Export ("unscheduleMessagePresentation")]
		public static void UnscheduleMessagePresentation ()
		{
			ApiDefinitions.Messaging.void_objc_msgSend (classHandle, selUnscheduleMessagePresentation);
		}

		public virtual NSDictionary Dictionary {
			[Export ("dictionary", ArgumentSemantic.Copy)]
			get {
				var value = Runtime.GetNSObject<NSDictionary> (SendIntPtr (selDictionary));
				if (!IsNewRefcountEnabled ())
					dictionaryCache = value;
				return value;
			}
		}

		public virtual string Id {
			[Export ("ID")]
			get { return NSString.FromHandle (SendIntPtr (selId)); }
		}

		public virtual string Message {
			[Export ("message")]
			get { return NSString.FromHandle (SendIntPtr (selMessage)); }
		}

		public virtual bool Repeat {
			[Export ("repeat")]
			get { return SendBool (selRepeat); }
		}

		public virtual bool ShouldBePresented {
			[Export ("shouldBePresented")]
			get { return SendBool (selShouldBePresented); }
		}

		public virtual string Title {
			[Export ("title")]
			get { return NSString.FromHandle (SendIntPtr (selTitle)); }
		}

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			if (Handle == IntPtr.Zero)
				dictionaryCache = null;
		}
	}

	internal static partial class BlockInterop {
		[DllImport ("/usr/lib/libobjc.dylib", EntryPoint = "_Block_copy")]
		static extern IntPtr BlockCopy (IntPtr block);

		[DllImport ("/usr/lib/libobjc.dylib", EntryPoint = "_Block_release")]
		static extern void BlockRelease (IntPtr block);

		internal static partial class BlockCallbackCache {
			internal static readonly BlockInvoker Callback = Invoke;

			/// <summary>
			/// The block handle is a GCHandle of the managed handler it was made from.
			/// </summary>
			[Preserve (Conditional = true)]
			static void Invoke (IntPtr block, IntPtr message, nint result, IntPtr error)
			{
				var handler = (MessagePresentedHandler) GCHandle.FromIntPtr (block).Target;
				if (handler != null)
					handler (Runtime.GetNSObject<MessagePresenter> (message), (PresentationResult) result, Runtime.GetNSObject<NSError> (error));
			}
		}

		internal class BlockCompletionHandler {
			IntPtr block;
			BlockInvoker invoker;

			[Preserve (Conditional = true)]
			~BlockCompletionHandler ()
			{
				BlockRelease (block);
			}

			[Preserve (Conditional = true)]
			void Invoke (MessagePresenter message, PresentationResult result, NSError error)
			{
				invoker (block,
					message != null ? message.Handle : IntPtr.Zero,
					(nint) result,
					error != null ? error.Handle : IntPtr.Zero);
			}
		}

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
		internal delegate void BlockInvoker (IntPtr block, IntPtr message, nint result, IntPtr error);
	}

	public static class AppMessagesKitFrameworkLoader {
		static IntPtr libraryHandle = IntPtr.Zero;

		public static void LoadFramework ()
		{
			if (libraryHandle != IntPtr.Zero)
				return;
			string path = Assembly.GetExecutingAssembly ().Location;
			while (!string.IsNullOrEmpty (path) && Path.GetFileName (path) != "Contents")
				path = Path.GetDirectoryName (path);
			string library = path + "/Frameworks/AppMessagesKit.framework/AppMessagesKit";
			libraryHandle = Dlfcn.dlopen (library, 0);
			if (libraryHandle == IntPtr.Zero)
				throw new Exception ("could not load shared library " + library);
		}
	}

	public delegate void MessagePresentedHandler (MessagePresenter message, PresentationResult result, NSError error);
}
