// In-memory stand-in for Unity Transport (Unity.Networking.Transport and Unity.Networking.Transport.Relay),
// written from the game's callers. The game only names the namespaces (using lines in GameManager);
// nothing of them is called.
namespace Unity.Networking.Transport
{
    public struct NetworkEndpoint
    {
    }
}

namespace Unity.Networking.Transport.Relay
{
    public struct RelayServerData
    {
    }
}
