// Stand-in for UnityEngine.Application's network reachability, written from the game's callers
// (MultiplayerManager.IsInternetAvailable). The host or a test may set internetReachability to act offline.
namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static partial class Application
    {
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
    }
}
