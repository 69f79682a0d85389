using System;
using System.ComponentModel;
using System.IO;
using Foundation;
using ObjCRuntime;
using App.Embedding;

namespace App.Embedding {
	// @interface SUAppcast : NSObject
	[Register ("SUAppcast", true)]
	public class SUAppcast : NSObject {
		static readonly IntPtr class_ptr = Class.GetHandle ("SUAppcast");

		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal SUAppcast (IntPtr handle) : base (handle)
		{
		}

		public override IntPtr ClassHandle {
			get { return class_ptr; }
		}
	}

	/// <summary>
	/// Loads Sparkle.framework from the app bundle once, the way the other framework loaders do.
	/// </summary>
	public static class SparkleFrameworkLoader {
		static IntPtr handle = IntPtr.Zero;

		public static void LoadFramework ()
		{
			if (handle != IntPtr.Zero)
				return;
			string path = System.Reflection.Assembly.GetExecutingAssembly ().Location;
			while (!string.IsNullOrEmpty (path) && Path.GetFileName (path) != "Contents")
				path = Path.GetDirectoryName (path);
			string library = path + "/Frameworks/Sparkle.framework/Sparkle";
			handle = Dlfcn.dlopen (library, 0);
			if (handle == IntPtr.Zero)
				throw new Exception ("could not load shared library " + library);
		}
	}
}

namespace App.Logging {
	// @protocol SUUpdaterDelegate <NSObject>
	[Protocol]
	[Register ("SUUpdaterDelegate", false)]
	[Model]
	public class UpdaterDelegate : NSObject {
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal UpdaterDelegate (IntPtr handle) : base (handle)
		{
		}
	}

	internal sealed class AppcastDelegateWrapper : BaseWrapper, ISUAppcastDelegate {
		static readonly IntPtr selAppcastDidFinishLoading_Handle = Selector.GetHandle ("appcastDidFinishLoading:");
		static readonly IntPtr selAppcastFailedToLoadWithError_Handle = Selector.GetHandle ("appcast:failedToLoadWithError:");

		public AppcastDelegateWrapper (IntPtr handle) : base (handle, false)
		{
		}

		[Preserve (Conditional = true)]
		public AppcastDelegateWrapper (IntPtr handle, bool owns) : base (handle, owns)
		{
		}

		[Export ("appcastDidFinishLoading:")]
		public void OnAppcastLoaded (SUAppcast appcast)
		{
			if (appcast == null)
				throw new ArgumentNullException ("appcast");
			global::ApiDefinitions.Messaging.void_objc_msgSend_IntPtr (this.Handle, selAppcastDidFinishLoading_Handle, appcast.Handle);
		}

		[Export ("appcast:failedToLoadWithError:")]
		public void OnAppcastFailed (SUAppcast appcast, NSError error)
		{
			if (appcast == null)
				throw new ArgumentNullException ("appcast");
			if (error == null)
				throw new ArgumentNullException ("error");
			global::ApiDefinitions.Messaging.void_objc_msgSend_IntPtr_IntPtr (this.Handle, selAppcastFailedToLoadWithError_Handle, appcast.Handle, error.Handle);
		}
	}
}
