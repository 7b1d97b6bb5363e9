// In-memory stand-in for Unity Lobby's data models (Unity.Services.Lobbies.Models), written from the game's callers.
// Plain settable properties; the stand-in lobby service hands out its stored objects themselves, not copies.
using System.Collections.Generic;

namespace Unity.Services.Lobbies.Models
{
    public class Lobby
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string LobbyCode { get; set; }
        public string HostId { get; set; }
        public int MaxPlayers { get; set; }
        public bool IsPrivate { get; set; }
        public List<Player> Players { get; set; } = new List<Player>();
        public Dictionary<string, DataObject> Data { get; set; } = new Dictionary<string, DataObject>();
    }

    public class Player
    {
        public Player(string id = null, string connectionInfo = null, Dictionary<string, PlayerDataObject> data = null)
        {
            Id = id;
            ConnectionInfo = connectionInfo;
            Data = data;
        }

        public string Id { get; set; }
        public string ConnectionInfo { get; set; }
        public Dictionary<string, PlayerDataObject> Data { get; set; }
    }

    public class PlayerDataObject
    {
        public enum VisibilityOptions { Public, Member, Private }

        public PlayerDataObject(VisibilityOptions visibility, string value = null)
        {
            Visibility = visibility;
            Value = value;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
    }

    public class DataObject
    {
        public enum VisibilityOptions { Public, Member, Private }

        public DataObject(VisibilityOptions visibility, string value = null)
        {
            Visibility = visibility;
            Value = value;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
    }

    public class QueryResponse
    {
        public List<Lobby> Results { get; set; } = new List<Lobby>();
    }
}
