/*
 * Manages the macOS session login-items list through the ApplicationServices shared-file-list
 * functions, so the running app bundle can be added to or removed from the items launched at
 * login. LoginItems resolves the needed native constants when the type initializes and opens
 * native lists, which it wraps in a disposable SharedFileList. Each query opens a fresh session
 * list inside a using block and matches entries by comparing each item's Url string exactly with
 * the bundle URL string. Native failures come back as null or false rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ObjCRuntime;
using Foundation;

namespace Subtitles
{
	public class LoginItems
	{
		private const String ApplicationServicesLibrary = "/System/Library/Frameworks/ApplicationServices.framework/Versions/A/ApplicationServices";
		
		/// <summary>
		/// Static initializers run in declaration order, so this handle is loaded before the three
		/// constants below are read from it.
		/// </summary>
		private static readonly IntPtr LibraryHandle = Dlfcn.dlopen (ApplicationServicesLibrary, 0);
		internal static readonly NSString SessionLoginItems = Dlfcn.GetStringConstant (LibraryHandle, "kLSSharedFileListSessionLoginItems");
		internal static readonly NSString LoginItemHidden = Dlfcn.GetStringConstant (LibraryHandle, "kLSSharedFileListLoginItemHidden");
		internal static readonly IntPtr LoginItemLast = Dlfcn.GetIntPtr (LibraryHandle, "kLSSharedFileListItemLast");

		[DllImport (ApplicationServicesLibrary, EntryPoint = "LSSharedFileListCreate")]
		public extern static IntPtr SharedFileListCreate(IntPtr allocator, IntPtr listType, IntPtr listOptions);

		[DllImport (ApplicationServicesLibrary, CharSet = CharSet.Unicode)]
		public extern static void CFRelease(IntPtr handle);

		[DllImport (ApplicationServicesLibrary, EntryPoint = "LSSharedFileListInsertItemURL")]
		public extern static IntPtr SharedFileListInsertItemURL(IntPtr list, IntPtr insertAfter, IntPtr displayName, IntPtr icon, IntPtr url, IntPtr propertiesToSet, IntPtr propertiesToClear);

		[DllImport (ApplicationServicesLibrary, EntryPoint = "LSSharedFileListCopySnapshot")]
		public extern static IntPtr SharedFileListCopySnapshot(IntPtr list, IntPtr seed);

		[DllImport (ApplicationServicesLibrary, EntryPoint = "LSSharedFileListItemCopyProperty")]
		public extern static IntPtr SharedFileListItemCopyProperty(IntPtr item, IntPtr propertyName);

		[DllImport (ApplicationServicesLibrary, EntryPoint = "LSSharedFileListItemCopyDisplayName")]
		public extern static IntPtr SharedFileListItemCopyDisplayName(IntPtr item);

		[DllImport (ApplicationServicesLibrary, EntryPoint = "LSSharedFileListItemResolve")]
		public extern static Int32 SharedFileListItemResolve(IntPtr item, uint flags, out IntPtr url, IntPtr fileRef);

		[DllImport (ApplicationServicesLibrary, EntryPoint = "LSSharedFileListItemRemove")]
		public extern static Int32 SharedFileListItemRemove(IntPtr list, IntPtr item);

		public static SharedFileList OpenSessionList()
		{
			return OpenList(SessionLoginItems);
		}

		public static SharedFileList OpenList(NSString listType)
		{
			var list = SharedFileListCreate(IntPtr.Zero, listType.Handle, IntPtr.Zero);
			// A zero handle means the list could not be created; callers treat the null return as
			// failure.
			if (list == IntPtr.Zero) {
				return null;
			}

			return new SharedFileList(list);
		}

		public static LoginItem[] GetItems(NSString ns)
		{
			using (var list = OpenSessionList ()) {
				if (list != null) {
					return list.GetItems ();
				}
			}
			return null;
		}
		
		public static bool ContainsUrl (string url)
		{
			using (var list = OpenSessionList ()) {
				if (list != null) {
					var items = list.GetItems ();
					if (items != null) {
						foreach (var item in items) {
							if (item.Url == url) {
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		public static bool IsRegisteredAsLoginItem()
		{
			string path = NSBundle.MainBundle.BundleUrl.ToString();
			return ContainsUrl (path);
		}

		public static bool SetLoginItem (bool addToStart)
		{
			// The bundle URL string is the same key that ContainsUrl and Remove compare against.
			string path = NSBundle.MainBundle.BundleUrl.ToString();
			// Inserts only when the bundle is absent, so repeated calls add no duplicate entry.
			if (addToStart && !ContainsUrl (path)) {
				using (var list = OpenSessionList ()) {
					if (list != null) {
						var item = new LoginItem();
						item.Url = path;
						return list.Insert (item);
					} else {
						return false;
					}
				}
			} else if (!addToStart && ContainsUrl (path)) {
				using (var list = OpenSessionList ()) {
					if (list != null) {
						return list.Remove (path);
					}
				}
				return false;
			} else {
				// Reached when the list already matches the request, which counts as success.
				return true;
			}
		}
	}

	public class LoginItem
	{
		public LoginItem ()
		{
		}

		public string DisplayName { get; set; }

		public string Url { get; set; }

		public bool Hidden { get; set; }
	}

	public partial class SharedFileList : IDisposable
	{
		/// <summary>
		/// Native list reference from the shared-file-list create call; Insert refuses to work when
		/// it is zero.
		/// </summary>
		private IntPtr handle;
		
		internal SharedFileList (IntPtr handle)
		{
			this.handle = handle;
		}
		
		public bool Insert (LoginItem item)
		{
			if (this.handle == IntPtr.Zero || item == null) {
				return false;
			}
			
			NSString name = null;
			NSUrl url = null;
			NSDictionary hiddenProperty = null;
			if (!String.IsNullOrEmpty (item.DisplayName)) {
				name = new NSString (item.DisplayName);
			}
			if (!String.IsNullOrEmpty (item.Url)) {
				url = new NSUrl (item.Url);
			}
			
			if (item.Hidden) {
				// A hidden item is requested by passing a dictionary that maps the hidden-item key
				// to true as the properties to set.
				hiddenProperty = NSDictionary.FromObjectAndKey (new NSNumber (true), LoginItems.LoginItemHidden);
			}
			
			// New items go at the end of the list; a null display name or URL is passed as a zero
			// pointer.
			var result = LoginItems.SharedFileListInsertItemURL (this.handle, LoginItems.LoginItemLast, name == null ? IntPtr.Zero : name.Handle, IntPtr.Zero, url == null ? IntPtr.Zero : url.Handle, hiddenProperty == null ? IntPtr.Zero : hiddenProperty.Handle, IntPtr.Zero);
			if (result == IntPtr.Zero) {
				return false;
			}
			// The inserted item returned by the call is not kept, so it is released at once; a
			// zero result means the insert failed.
			LoginItems.CFRelease (result);
			return true;
		}

		public bool Remove (string url)
		{
			var items = this.GetItems ();
			if (items != null) {
				int index = -1;
				for (int i = 0; i < items.Length; i++) {
					if (items [i].Url == url) {
						index = i;
						break;
					}
				}
				if (index >= 0) {
					// The index found via GetItems selects the native item from a fresh snapshot,
					// so both must list the items in the same order.
					var array = LoginItems.SharedFileListCopySnapshot (handle, IntPtr.Zero);
					if (array == IntPtr.Zero) {
						return false;
					}
					var nsa = (NSArray) ObjCRuntime.Runtime.GetNSObject (array);
					var item = nsa.ValueAt ((nuint)index);
					var i = LoginItems.SharedFileListItemRemove (handle, item);
					// The snapshot is released after the remove, and a status of 0 from the remove
					// is treated as success.
					LoginItems.CFRelease (array);
					
					return i == 0;
				}
			}
			return false;
		}
	}
}
