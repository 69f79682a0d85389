// Stand-in for CoreFoundation.CFString of Xamarin.Mac (headless): CFString is toll-free bridged to
// NSString, so a CFString handle is an NSString handle of the runtime registry.
using System;
using Foundation;

namespace CoreFoundation
{
	public class CFString
	{
		public static string FromHandle (IntPtr handle) => NSString.FromHandle (handle);

		public static IntPtr CreateNative (string value) => NSString.CreateNative (value);

		public static void ReleaseNative (IntPtr handle) => NSString.ReleaseNative (handle);
	}
}
