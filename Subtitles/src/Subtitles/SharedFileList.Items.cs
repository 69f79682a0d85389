// The part of SharedFileList that reads the login items and closes the list.
using System;
using System.Collections.Generic;
using Foundation;

namespace Subtitles
{
	public partial class SharedFileList
	{
		/// <summary>
		/// Reads a snapshot of the list; items that cannot be resolved are left out, and null means
		/// no snapshot could be taken.
		/// </summary>
		public LoginItem[] GetItems ()
		{
			if (this.handle == IntPtr.Zero) {
				return null;
			}
			var array = LoginItems.SharedFileListCopySnapshot (handle, IntPtr.Zero);
			if (array == IntPtr.Zero) {
				return null;
			}
			var nsa = (NSArray) ObjCRuntime.Runtime.GetNSObject (array);
			var items = new List<LoginItem> ();
			for (nuint i = 0; i < nsa.Count; i++) {
				var entry = nsa.ValueAt (i);
				IntPtr url;
				// 3 is kLSSharedFileListNoUserInteraction | kLSSharedFileListDoNotMountVolumes.
				if (LoginItems.SharedFileListItemResolve (entry, 3, out url, IntPtr.Zero) != 0) {
					continue;
				}
				var item = new LoginItem ();
				item.Url = ObjCRuntime.Runtime.GetNSObject (url).ToString ();
				LoginItems.CFRelease (url);
				var name = LoginItems.SharedFileListItemCopyDisplayName (entry);
				if (name != IntPtr.Zero) {
					item.DisplayName = ObjCRuntime.Runtime.GetNSObject (name).ToString ();
					LoginItems.CFRelease (name);
				}
				var hidden = LoginItems.SharedFileListItemCopyProperty (entry, LoginItems.LoginItemHidden.Handle);
				if (hidden != IntPtr.Zero) {
					item.Hidden = ((NSNumber) ObjCRuntime.Runtime.GetNSObject (hidden)).BoolValue;
					LoginItems.CFRelease (hidden);
				}
				items.Add (item);
			}
			LoginItems.CFRelease (array);
			return items.ToArray ();
		}

		public void Dispose ()
		{
			if (this.handle != IntPtr.Zero) {
				LoginItems.CFRelease (this.handle);
				this.handle = IntPtr.Zero;
			}
		}
	}
}
