// Stand-in for ObjCRuntime.Dlfcn of Xamarin.Mac: the bound native frameworks are blank placeholder
// files, so dlopen answers for a file that exists; the macOS C libraries are the C shim
// (Shim/NativeShim.cs), whose constants are NSStrings named after their symbol.
using System;
using System.Collections.Generic;
using System.IO;
using Foundation;
using Shim;

namespace ObjCRuntime
{
	public static class Dlfcn
	{
		static readonly Dictionary<string, IntPtr> files = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<string, NSString> constants = new Dictionary<string, NSString> ();

		public static IntPtr dlopen (string path, int mode)
		{
			if (NativeShim.Serves (path))
				return NativeShim.Load ();
			if (!File.Exists (path))
				return IntPtr.Zero;
			lock (files) {
				if (!files.TryGetValue (path, out var handle))
					files [path] = handle = Runtime.NewHandle ();
				return handle;
			}
		}

		public static NSString GetStringConstant (IntPtr handle, string symbol)
		{
			if (handle == IntPtr.Zero || handle != NativeShim.Library)
				return null;
			lock (constants) {
				if (!constants.TryGetValue (symbol, out var value))
					constants [symbol] = value = new NSString (symbol);
				return value;
			}
		}

		public static IntPtr GetIntPtr (IntPtr handle, string symbol)
		{
			var value = GetStringConstant (handle, symbol);
			return value == null ? IntPtr.Zero : value.Handle;
		}
	}
}
