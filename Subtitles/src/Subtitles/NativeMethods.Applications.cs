// The part of NativeMethods that asks Launch Services which applications open a file.
using System;
namespace Subtitles
{
    internal static partial class NativeMethods
    {
        /// <summary>
        /// The paths of the applications that open the file in one of the roles; empty when there
        /// is none. Every handle made here is released before returning.
        /// </summary>
        public static String[] GetApplications(String path, RoleMask roles)
        {
            IntPtr filePath = CreateCFString(path);
            IntPtr url = CFURLCreateWithFileSystemPath(IntPtr.Zero, filePath, PathStyle.Posix, false);
            IntPtr array = LSCopyApplicationURLsForURL(url, roles);
            String[] apps = new String[array == IntPtr.Zero ? 0 : CFArrayGetCount(array)];
            for (Int32 i = 0; i < apps.Length; i++)
            {
                // Values taken from the array belong to it; only the copied path is released.
                IntPtr appPath = CFURLCopyFileSystemPath(CFArrayGetValueAtIndex(array, i), PathStyle.Posix);
                apps[i] = ToManagedString(appPath);
                CFRelease(appPath);
            }
            if (array != IntPtr.Zero)
            {
                CFRelease(array);
            }
            CFRelease(url);
            CFRelease(filePath);
            return apps;
        }
    }
}
