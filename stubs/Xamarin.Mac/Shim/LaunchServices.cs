// Stand-in for Launch Services (ApplicationServices), reached through the C shim: the applications
// are the *.app folders in $HOME/Applications and /Applications, and the session login items are
// kept in $HOME/Library/LoginItems.txt, one URL a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;

namespace Shim
{
	static unsafe partial class NativeShim
	{
		static string Home => Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);

		static string LoginItemsFile => Path.Combine (Home, "Library", "LoginItems.txt");

		static List<string> ReadLoginItems () => File.Exists (LoginItemsFile) ? File.ReadAllLines (LoginItemsFile).Where (l => l.Length > 0).ToList () : new List<string> ();

		static void WriteLoginItems (List<string> urls)
		{
			Directory.CreateDirectory (Path.GetDirectoryName (LoginItemsFile));
			File.WriteAllLines (LoginItemsFile, urls);
		}

		/// <summary>Every application found opens the file, in any role; NULL when there is none.</summary>
		[UnmanagedCallersOnly]
		static IntPtr LSCopyApplicationURLsForURL (IntPtr url, uint roles)
		{
			var apps = new [] { Path.Combine (Home, "Applications"), "/Applications" }.Where (Directory.Exists)
				.SelectMany (d => Directory.GetDirectories (d, "*.app").Order ()).Select (p => NSUrl.FromFilename (p)).ToArray ();
			return apps.Length == 0 ? IntPtr.Zero : Own (NSArray.FromNSObjects (apps));
		}

		/// <summary>Only the session login-items list exists; its items are the URLs in the file.</summary>
		[UnmanagedCallersOnly]
		static IntPtr LSSharedFileListCreate (IntPtr allocator, IntPtr listType, IntPtr options)
		{
			return Runtime.GetNSObject (listType)?.ToString () == "kLSSharedFileListSessionLoginItems" ? Own (new NSObject ()) : IntPtr.Zero;
		}

		/// <summary>Appends the URL (the program inserts at the end only) and returns the new item.</summary>
		[UnmanagedCallersOnly]
		static IntPtr LSSharedFileListInsertItemURL (IntPtr list, IntPtr after, IntPtr name, IntPtr icon, IntPtr url, IntPtr set, IntPtr clear)
		{
			if (url == IntPtr.Zero)
				return IntPtr.Zero;
			var urls = ReadLoginItems ();
			urls.Add (Runtime.GetNSObject (url).ToString ());
			WriteLoginItems (urls);
			return Own (new NSUrl (urls [urls.Count - 1]));
		}

		/// <summary>The items are the lines' URLs.</summary>
		[UnmanagedCallersOnly]
		static IntPtr LSSharedFileListCopySnapshot (IntPtr list, IntPtr seed)
		{
			return Own (NSArray.FromNSObjects (ReadLoginItems ().Select (u => new NSUrl (u)).ToArray ()));
		}

		/// <summary>The file keeps no item properties, so none is set.</summary>
		[UnmanagedCallersOnly]
		static IntPtr LSSharedFileListItemCopyProperty (IntPtr item, IntPtr name)
		{
			return IntPtr.Zero;
		}

		/// <summary>The file's name without its extension, as Finder shows an application.</summary>
		[UnmanagedCallersOnly]
		static IntPtr LSSharedFileListItemCopyDisplayName (IntPtr item)
		{
			return Own (new NSString (Path.GetFileNameWithoutExtension (Path.TrimEndingDirectorySeparator (Runtime.GetNSObject<NSUrl> (item).Path))));
		}

		[UnmanagedCallersOnly]
		static int LSSharedFileListItemResolve (IntPtr item, uint flags, IntPtr* url, IntPtr fileRef)
		{
			*url = Own (new NSUrl (Runtime.GetNSObject (item).ToString ()));
			return 0;
		}

		/// <summary>Removes the item's line; fnfErr when it is no longer in the list.</summary>
		[UnmanagedCallersOnly]
		static int LSSharedFileListItemRemove (IntPtr list, IntPtr item)
		{
			var urls = ReadLoginItems ();
			if (!urls.Remove (Runtime.GetNSObject (item).ToString ()))
				return -43;
			WriteLoginItems (urls);
			return 0;
		}
	}
}
