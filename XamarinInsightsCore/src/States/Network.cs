/*
 * Connection type names plus None, Unknown and a generic Connected; several texts differ from the
 * NetworkChange status values.
 */
namespace Xamarin.InsightsCore.States {
    internal static class Network {
        public const string Wired = "wired";
        public const string Wifi = "wifi";
        public const string Cellular = "cellular";
        public const string Roaming = "roaming";
        public const string None = "none";
        public const string Unknown = "unknown";
        public const string Connected = "connected";
    }
}
