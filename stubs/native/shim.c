/* Stand-in for the macOS C libraries the program calls by DllImport: CoreFoundation and
   ApplicationServices (Launch Services). Each function forwards to the managed stand-in in
   stubs/Xamarin.Mac/Shim, which hands its function pointers over through shim_register. */
#include <stdint.h>

typedef void *ref;

static void *fn[14];

void shim_register (void **table, int count)
{
	for (int i = 0; i < count && i < 14; i++)
		fn[i] = table[i];
}

#define FORWARD(index, result, name, params, args) \
	result name params { return ((result (*) params) fn[index]) args; }

FORWARD (0, ref, CFStringCreateWithCString, (ref allocator, const char *value, int encoding), (allocator, value, encoding))
FORWARD (1, void, CFRelease, (ref handle), (handle))
FORWARD (2, ref, CFURLCopyFileSystemPath, (ref url, int style), (url, style))
FORWARD (3, ref, CFURLCreateWithFileSystemPath, (ref allocator, ref path, int style, int isDirectory), (allocator, path, style, isDirectory))
FORWARD (4, int32_t, CFArrayGetCount, (ref array), (array))
FORWARD (5, ref, CFArrayGetValueAtIndex, (ref array, int32_t index), (array, index))
FORWARD (6, ref, LSCopyApplicationURLsForURL, (ref url, uint32_t roles), (url, roles))
FORWARD (7, ref, LSSharedFileListCreate, (ref allocator, ref listType, ref options), (allocator, listType, options))
FORWARD (8, ref, LSSharedFileListInsertItemURL, (ref list, ref after, ref name, ref icon, ref url, ref set, ref clear), (list, after, name, icon, url, set, clear))
FORWARD (9, ref, LSSharedFileListCopySnapshot, (ref list, ref seed), (list, seed))
FORWARD (10, ref, LSSharedFileListItemCopyProperty, (ref item, ref name), (item, name))
FORWARD (11, ref, LSSharedFileListItemCopyDisplayName, (ref item), (item))
FORWARD (12, int32_t, LSSharedFileListItemResolve, (ref item, uint32_t flags, ref *url, ref fileRef), (item, flags, url, fileRef))
FORWARD (13, int32_t, LSSharedFileListItemRemove, (ref list, ref item), (list, item))
