/*
 * Coarse network cost classes, ranked Unlimited, Limited, Expensive, then None.
 */
namespace Xamarin.InsightsCore.States {
    internal enum FuzzyNetworkState {
        Unlimited,
        Limited,
        Expensive,
        None
    }
}
