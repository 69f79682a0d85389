// Stand-in for the macOS C libraries CoreFoundation and ApplicationServices, managed side: the C
// shim (stubs/native/shim.c, built beside this assembly) is loaded for those two library paths and
// forwards each function to the [UnmanagedCallersOnly] functions here and in LaunchServices.cs.
// CFString, CFURL and CFArray are the NSString, NSUrl and NSArray handles (toll-free bridging).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Foundation;
using ObjCRuntime;

namespace Shim
{
	static unsafe partial class NativeShim
	{
		const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/Versions/A/CoreFoundation";
		const string ApplicationServices = "/System/Library/Frameworks/ApplicationServices.framework/Versions/A/ApplicationServices";

		static readonly object sync = new object ();
		static readonly HashSet<IntPtr> owned = new HashSet<IntPtr> ();

		/// <summary>The loaded shim, zero until one of its libraries is asked for.</summary>
		internal static IntPtr Library { get; private set; }

#pragma warning disable CA2255
		[ModuleInitializer]
#pragma warning restore CA2255
		internal static void Initialize ()
		{
			AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) => Serves (name) ? Load () : IntPtr.Zero;
		}

		internal static bool Serves (string path) => path == CoreFoundation || path == ApplicationServices;

		internal static IntPtr Load ()
		{
			lock (sync) {
				if (Library == IntPtr.Zero) {
					var library = NativeLibrary.Load (Path.Combine (Path.GetDirectoryName (typeof (NativeShim).Assembly.Location), "libmacshim.so"));
					var table = new IntPtr [] {
						(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, int, IntPtr>) &CFStringCreateWithCString,
						(IntPtr) (delegate* unmanaged<IntPtr, void>) &CFRelease,
						(IntPtr) (delegate* unmanaged<IntPtr, int, IntPtr>) &CFURLCopyFileSystemPath,
						(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, int, int, IntPtr>) &CFURLCreateWithFileSystemPath,
						(IntPtr) (delegate* unmanaged<IntPtr, int>) &CFArrayGetCount,
						(IntPtr) (delegate* unmanaged<IntPtr, int, IntPtr>) &CFArrayGetValueAtIndex,
						(IntPtr) (delegate* unmanaged<IntPtr, uint, IntPtr>) &LSCopyApplicationURLsForURL,
						(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr>) &LSSharedFileListCreate,
						(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) &LSSharedFileListInsertItemURL,
						(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr>) &LSSharedFileListCopySnapshot,
						(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr>) &LSSharedFileListItemCopyProperty,
						(IntPtr) (delegate* unmanaged<IntPtr, IntPtr>) &LSSharedFileListItemCopyDisplayName,
						(IntPtr) (delegate* unmanaged<IntPtr, uint, IntPtr*, IntPtr, int>) &LSSharedFileListItemResolve,
						(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, int>) &LSSharedFileListItemRemove,
					};
					var register = (delegate* unmanaged<IntPtr*, int, void>) NativeLibrary.GetExport (library, "shim_register");
					fixed (IntPtr* entries = table)
						register (entries, table.Length);
					Library = library;
				}
				return Library;
			}
		}

		/// <summary>An object handed out by a Create or Copy function: the caller releases it.</summary>
		static IntPtr Own (NSObject obj)
		{
			lock (owned)
				owned.Add (obj.Handle);
			return obj.Handle;
		}

		[UnmanagedCallersOnly]
		static IntPtr CFStringCreateWithCString (IntPtr allocator, IntPtr value, int encoding)
		{
			// The program asks for kCFStringEncodingUTF8 only.
			return Own (new NSString (Marshal.PtrToStringUTF8 (value)));
		}

		[UnmanagedCallersOnly]
		static void CFRelease (IntPtr handle)
		{
			lock (owned)
				if (owned.Remove (handle))
					Runtime.Unbind (handle);
		}

		[UnmanagedCallersOnly]
		static IntPtr CFURLCopyFileSystemPath (IntPtr url, int style)
		{
			return Own (new NSString (Runtime.GetNSObject<NSUrl> (url).Path));
		}

		[UnmanagedCallersOnly]
		static IntPtr CFURLCreateWithFileSystemPath (IntPtr allocator, IntPtr path, int style, int isDirectory)
		{
			return Own (NSUrl.FromFilename (Runtime.GetNSObject (path).ToString ()));
		}

		[UnmanagedCallersOnly]
		static int CFArrayGetCount (IntPtr array)
		{
			return (int) Runtime.GetNSObject<NSArray> (array).Count;
		}

		[UnmanagedCallersOnly]
		static IntPtr CFArrayGetValueAtIndex (IntPtr array, int index)
		{
			return Runtime.GetNSObject<NSArray> (array).ValueAt ((nuint) index);
		}
	}
}
