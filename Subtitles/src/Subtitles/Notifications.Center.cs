// The part of Notifications that tells whether the notification center can be used.
using Foundation;

namespace Subtitles
{
	public static partial class Notifications
	{
		/// <summary>
		/// The notification center exists only from OS X 10.8 on; without it Notify shows a sheet.
		/// </summary>
		public static bool IsNotificationCenterAvailable ()
		{
			return NSUserNotificationCenter.DefaultUserNotificationCenter != null;
		}
	}
}
