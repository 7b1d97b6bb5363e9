// In-memory stand-in for Unity Lobby (Unity.Services.Lobbies), written from the game's callers.
// One store per process; every call completes at once. Lobbies handed out are the stored objects, so a
// player who joins later shows up in the Lobby that the creator holds. Sign-in is not enforced.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies.Models;

namespace Unity.Services.Lobbies
{
    public class CreateLobbyOptions
    {
        public bool? IsPrivate { get; set; }
        public Player Player { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class JoinLobbyByIdOptions
    {
        public Player Player { get; set; }
    }

    public class LobbyService
    {
        public static LobbyService Instance { get; } = new LobbyService();

        private readonly List<Lobby> lobbies = new List<Lobby>();
        private readonly Random random = new Random();

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = null)
        {
            Lobby lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N"),
                LobbyCode = MakeLobbyCode(),
                Name = lobbyName,
                MaxPlayers = maxPlayers,
                IsPrivate = options?.IsPrivate ?? false,
                Data = options?.Data ?? new Dictionary<string, DataObject>()
            };
            if (options?.Player != null)
            {
                options.Player.Id ??= AuthenticationService.Instance.PlayerId;
                lobby.Players.Add(options.Player);
            }
            lobbies.Add(lobby);
            return Task.FromResult(lobby);
        }

        /// <summary>The public lobbies, oldest first.</summary>
        public Task<QueryResponse> QueryLobbiesAsync()
        {
            return Task.FromResult(new QueryResponse { Results = lobbies.Where(lobby => !lobby.IsPrivate).ToList() });
        }

        public Task<Lobby> GetLobbyAsync(string lobbyId)
        {
            return Task.FromResult(lobbies.FirstOrDefault(l => l.Id == lobbyId)
                ?? throw new KeyNotFoundException($"Lobby {lobbyId} not found."));
        }

        public Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options = null)
        {
            Lobby lobby = GetLobbyAsync(lobbyId).Result;
            if (lobby.Players.Count >= lobby.MaxPlayers)
                throw new InvalidOperationException($"Lobby {lobbyId} is full.");

            lobby.Players.Add(options?.Player ?? new Player(id: AuthenticationService.Instance.PlayerId));
            return Task.FromResult(lobby);
        }

        /// <summary>Stand-in only (for Engine.Reset in this assembly): forget every lobby.</summary>
        internal void Clear()
        {
            lobbies.Clear();
        }

        private string MakeLobbyCode()
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            char[] code = new char[6];
            for (int i = 0; i < code.Length; i++) code[i] = letters[random.Next(letters.Length)];
            return new string(code);
        }
    }
}
