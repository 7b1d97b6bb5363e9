// In-memory stand-in for Unity Relay (Unity.Services.Relay), written from the game's callers.
// The game only names the namespace (a using line in GameManager); nothing of it is called.
namespace Unity.Services.Relay
{
    public static class RelayService
    {
    }
}
