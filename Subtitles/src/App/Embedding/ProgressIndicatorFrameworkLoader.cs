/*
 * Loads the bundled ITProgressIndicator native library once and keeps its dlopen handle in a
 * static field, so later calls do nothing; a failed load throws and is retried next call.
 */
using System;
using ObjCRuntime;
using Foundation;
using AppKit;
namespace App.Embedding {
	public static class ProgressIndicatorFrameworkLoader
	{
		public static void LoadFramework() {
			if(s_handle == IntPtr.Zero) {
				string dir = System.Reflection.Assembly.GetExecutingAssembly().Location;
				// Climbs parent directories from the assembly's path until reaching the one named
				// Contents.
				for( ; !string.IsNullOrEmpty(dir) && System.IO.Path.GetFileName(dir) != "Contents" ; dir = System.IO.Path.GetDirectoryName(dir)) ;
				var fileName = dir+"/Frameworks/ITProgressIndicator.framework/ITProgressIndicator";
				s_handle = ObjCRuntime.Dlfcn.dlopen(fileName, 0);
				if (s_handle == IntPtr.Zero) {
					throw new Exception ("could not load shared library "+fileName);
				}

			}
		}
		static IntPtr s_handle = IntPtr.Zero;
	}
}
