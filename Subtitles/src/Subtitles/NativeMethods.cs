/*
 * Declares platform-invoke bindings to CoreFoundation and Launch Services functions in the system
 * frameworks, together with the struct and enums their signatures take and two helpers for moving
 * strings between managed and CoreFoundation form. The enums and struct are passed by value to
 * native code, so their underlying types and field order have to match what those functions
 * expect.
 */
using System;
using System.Runtime.InteropServices;
namespace Subtitles
{
    internal static partial class NativeMethods
    {
        private const String CoreFoundationLibrary = "/System/Library/Frameworks/CoreFoundation.framework/Versions/A/CoreFoundation";

        private const String ApplicationServicesLibrary = "/System/Library/Frameworks/ApplicationServices.framework/Versions/A/ApplicationServices";

        [DllImport(CoreFoundationLibrary)]
        private static extern IntPtr CFStringCreateWithCString(IntPtr allocator, [MarshalAs(UnmanagedType.LPStr)] String value, int encoding);

        [DllImport(CoreFoundationLibrary)]
        public static extern void CFRelease(IntPtr handle);

        [DllImport(CoreFoundationLibrary, CharSet = CharSet.Unicode)]
        private static extern int CFStringGetLength(IntPtr theString);

        [DllImport(CoreFoundationLibrary, CharSet = CharSet.Unicode)]
        private static extern IntPtr CFStringGetCharactersPtr(IntPtr theString);

        [DllImport(CoreFoundationLibrary, CharSet = CharSet.Unicode)]
        private static extern IntPtr CFStringGetCharacters(IntPtr theString, CharRange range, IntPtr buffer);

        [DllImport(CoreFoundationLibrary)]
        private static extern IntPtr CFURLCopyFileSystemPath(IntPtr url, PathStyle pathStyle);

        [DllImport(CoreFoundationLibrary)]
        private static extern IntPtr CFURLCreateWithFileSystemPath(IntPtr allocator, IntPtr filePath, PathStyle pathStyle, bool isDirectory);

        [DllImport(ApplicationServicesLibrary)]
        private static extern IntPtr LSCopyApplicationURLsForURL(IntPtr url, RoleMask roles);

        [DllImport(ApplicationServicesLibrary)]
        private static extern Int32 LSGetApplicationForURL(IntPtr url, RoleMask roles, IntPtr appRef, ref IntPtr appUrl);

        [DllImport(CoreFoundationLibrary)]
        private static extern Int32 CFArrayGetCount(IntPtr array);

        [DllImport(CoreFoundationLibrary)]
        private static extern IntPtr CFArrayGetValueAtIndex(IntPtr array, Int32 index);

        private struct CharRange
        {
            /// <summary>
            /// Sequential struct passed by value as the range argument of CFStringGetCharacters: a
            /// start index followed by a count of characters.
            /// </summary>
            public Int32 Location;

            public Int32 Length;

            public CharRange(Int32 location, Int32 length)
            {
                this.Location = location;
                this.Length = length;
            }
        }

        [Flags]
        public enum RoleMask : uint
        {
            /// <summary>
            /// Roles are single bits combined with bitwise or; None occupies bit 0 rather than
            /// being zero, and All sets all 32 bits.
            /// </summary>
            None = 1U << 0,
            Viewer = 1U << 1,
            Editor = 1U << 2,
            Shell = 1U << 3,

            All = 0xffffffff
        }

        private enum PathStyle : int
        {
            Posix = 0,
            Hfs = 1,
            Windows = 2
        }

        public static IntPtr CreateCFString(String value)
        {
            // IntPtr.Zero selects the default allocator; the returned string follows the
            // CoreFoundation create rule, so the caller must pass it to CFRelease.
            return CFStringCreateWithCString(IntPtr.Zero, value, 0x08000100);
        }

        public static String ToManagedString(IntPtr handle)
        {
            // Wraps the native handle as an NSString through ObjCRuntime; a handle to any other
            // object type makes the cast throw InvalidCastException.
            return ((Foundation.NSString) ObjCRuntime.Runtime.GetNSObject(handle)).ToString();
        }
    }
}
