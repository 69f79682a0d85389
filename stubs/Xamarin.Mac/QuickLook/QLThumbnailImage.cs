// Stand-in for QuickLook.QLThumbnailImage of Xamarin.Mac (headless): there is no Quick Look here,
// so no thumbnail is ever made and callers take their no-thumbnail path.
using Foundation;
using CoreGraphics;

namespace QuickLook
{
	public static class QLThumbnailImage
	{
		public static CGImage Create (NSUrl url, CGSize maxThumbnailSize, nfloat scaleFactor = default, bool iconMode = false)
		{
			return null;
		}
	}
}
