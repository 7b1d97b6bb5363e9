using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Netcode;
using UnityEngine;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;

/// <summary>
/// One in every scene: tells PlayerCore whether the table is solo (Normal) or online, keeps the
/// joined lobby and which Netcode client is which lobby player, and starts the online hand.
/// </summary>
public class MultiplayerManager : NetworkBehaviour
{
    public static MultiplayerManager Instance { get; private set; }

    public MultiplayerGameMode activeGameMode;
    public Lobby joinedLobby;
    public Dictionary<ulong, Unity.Services.Lobbies.Models.Player> clientToLobbyPlayerMap = new Dictionary<ulong, Unity.Services.Lobbies.Models.Player>();

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Scenes without a table (the lobby) have no GameManager; Spin & Go starts itself.
        if (GameManager.Instance != null && GameManager.Instance.currentGameMode != GameManager.GameMode.SpinAndGo)
        {
            StartCoroutine(StartOnlineGameNextFrame());
        }
    }

    private IEnumerator StartOnlineGameNextFrame()
    {
        // GameManager.Start picks networkedGameMode; wait a frame so it has run whatever the order.
        yield return null;

        if (NetworkManager.Singleton.IsServer)
        {
            // The lobby chosen on the lobby screen comes into this scene by its id (DataManager).
            Task<Lobby> lobby = LobbyService.Instance.GetLobbyAsync(DataManager.Instance.LobbyId);
            while (!lobby.IsCompleted) yield return null;
            joinedLobby = lobby.Result;
            StartOnlineGame();
        }
    }

    public void StartOnlineGame()
    {
        var clientIds = NetworkManager.Singleton.ConnectedClientsIds;

        // Clients are matched to lobby players in the order both joined.
        clientToLobbyPlayerMap.Clear();
        for (int i = 0; i < clientIds.Count; i++)
        {
            clientToLobbyPlayerMap[clientIds[i]] = joinedLobby.Players[i];
        }

        var mode = GameManager.Instance.networkedGameMode;
        mode.Initialize(GameManager.Instance);
        mode.SetRewardMoneyServerRpc();

        for (int i = 0; i < clientIds.Count; i++)
        {
            ulong clientId = clientIds[i];
            string playerName = clientToLobbyPlayerMap[clientId].Data["PlayerName"].Value;

            GameObject playerObject = mode.SpawnNetworkPlayer(GameManager.Instance.spawnPositions[i], false, playerName, clientId);
            playerObject.GetComponent<PlayerCore>().InitializePlayer();
            playerObject.GetComponent<NetworkPlayer>().SetPlayerDetailsClientRpc(clientId);
        }

        mode.DealHoleCardsServerRpc();
        SyncPlayerCardsServerRpc();
        mode.SetupPreFlopServerRpc();
    }

    public void OnPotAmountChanged(int previous, int current)
    {
        NetworkedGameMode mode = GameManager.Instance.networkedGameMode;
        mode.PotUI.text = "Port: " + current;
        mode.chipSystem.UpdateMoney(current, true);
    }

    [ServerRpc]
    public void SyncPlayerCardsServerRpc()
    {
        ClientRpcParams allClients = new ClientRpcParams
        {
            Send = new ClientRpcSendParams { TargetClientIds = NetworkManager.Singleton.ConnectedClientsIds.ToArray() }
        };

        foreach (PlayerCore seat in GameManager.Instance.networkedGameMode.AllPlayers)
        {
            CardData[] cards = seat.hand.Select(card => new CardData(card.Suit, card.Rank)).ToArray();
            seat.networkPlayer.SetPlayerCardsClientRpc(cards, seat.GetComponent<NetworkObject>().OwnerClientId, allClients);
        }
    }

    public bool IsInternetAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }
}
