/*
 * Per-event string constants for tracked events: each struct's Key names the event, and its other
 * constants name properties or property values sent with it.
 */
namespace Xamarin.InsightsCore.Resources.TrackStrings {
    internal struct NetworkChange {
		public const string Key = "X-Network-Change";
        public const string Status = "genericStatus";
        public const string StatusWifi = "wifi";
        public const string StatusCellular = "cellular";
        public const string StatusRoaming = "roaming";
        public const string StatusUnknown = "unavailable";
        /// <summary>
        /// Unknown status is sent as unavailable here, not as the unknown text in States.Network.
        /// </summary>
        public const string StatusWired = "wired";
        public const string DetailedStatus = "detailedStatus";
    }
	internal struct StartupTiming {
        public const string Key = "X-Startup-Timing";
        /// <summary>
        /// Same text as TrackTime.Key, so startup time and timed events share one duration property
        /// name.
        /// </summary>
        public const string EstimatedStartupTime = "X-Xamarin-Duration";
    }
    internal struct TrackTime {
        public const string Key = "X-Xamarin-Duration";
    }
    internal struct UIChanged {
        public const string Key = "X-UIView-Changed";
        public const string Title = "viewTitle";
        public const string Handle = "viewHandle";
        public const string NibName = "nibName";
    }
}
