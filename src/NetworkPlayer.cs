using System.Linq;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Per-seat network state for one player: balance, bet, fold and action text live in server-written
/// NetworkVariables, and most UI changes are sent out through ClientRpcs.
/// </summary>
public class NetworkPlayer : NetworkBehaviour
{
    public PlayerCore player;
    public float playerHandStrength;
    public bool hasPostedBlind = false;

    // Network variables are synchronized across all clients in the NetworkVariable.
    public NetworkVariable<bool> HasPerformedAction = new NetworkVariable<bool>(true, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);  // No conditions of reading or writing. No one but server can write.
    public NetworkVariable<FixedString32Bytes> playerName = new NetworkVariable<FixedString32Bytes>("",NetworkVariableReadPermission.Everyone,NetworkVariableWritePermission.Server);
    public NetworkVariable<int> playerMoney = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<int> currentBet = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<int> playerImageIndex = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<bool> hasFolded = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public NetworkVariable<FixedString32Bytes> playerID = new NetworkVariable<FixedString32Bytes>("",NetworkVariableReadPermission.Everyone,NetworkVariableWritePermission.Server);
    public NetworkVariable<FixedString32Bytes> recentAction = new NetworkVariable<FixedString32Bytes>("", NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public string playerHandDescription = "";


    private void Start()
    {
        // These handlers fire on each instance where the synced value changes, including the
        // server's own copy.
        playerMoney.OnValueChanged += HandlePlayerMoneyChanged;
        recentAction.OnValueChanged += HandleRecentActionChanged;
        hasFolded.OnValueChanged += HandleFoldChanged;
    }

    private void OnDisable()
    {
        playerMoney.OnValueChanged -= HandlePlayerMoneyChanged;
        recentAction.OnValueChanged -= HandleRecentActionChanged;
        hasFolded.OnValueChanged -= HandleFoldChanged;
    }

    [ClientRpc]
    public void SetPlayerDetailsClientRpc(ulong clientID)
    {
        if(NetworkManager == null || !NetworkManager.IsListening)
        {
            // This is not the server or a client, so we exit early.
            // remember switching scenes can cause late rpc calls which mean failures. Make sure only applicable players find others.
            return;
        }

        // When clientID is missing, FirstOrDefault returns a default pair whose Value is null. The
        // check below relies on this.
        var playerInLobby = MultiplayerManager.Instance.clientToLobbyPlayerMap.FirstOrDefault(kvp => kvp.Key == clientID);

        if (playerInLobby.Value != null)
        {
            player = gameObject.GetComponent<PlayerCore>();
            // Set the data for this client on the clients that need to know
            Unity.Services.Lobbies.Models.Player lobbyPlayer = playerInLobby.Value;

            // Parse the data from the lobby player and set local variables to it
            FixedString32Bytes parsedPlayerName = lobbyPlayer.Data["PlayerName"].Value;
            // int.Parse throws on a missing or non-numeric value, while the avatar index below
            // falls back to 0.
            int parsedPlayerMoney = int.Parse(lobbyPlayer.Data["PlayerMoney"].Value);
            // This is the decimal form of the ulong, at most 20 characters, so it fits the 29-byte
            // capacity of FixedString32Bytes.
            FixedString32Bytes parsedPlayerID = clientID.ToString();
            int selectedImageIndex = int.TryParse(lobbyPlayer.Data["PlayerAvatar"].Value, out int index) ? index : 0;
            gameObject.name = parsedPlayerName.Value;

            // Needed to ensure the player is swapped before anything related to blinds happens. Otherwise first player will visually auto post blind on shifts. This circumvents it and should have all players agree who is first
            TemporaryPlayerActionFixServerRpc();
            CheckAndSwapPlayerPositionClientRpc(); // will position any clients if needed before the game begins

            // Call ServerRpc to update all other entities that matter with the start game data.
            SetNetworkPlayerDataServerRpc(parsedPlayerName, parsedPlayerMoney, selectedImageIndex, parsedPlayerID);
            // The local UI is set straight from the parsed values instead of waiting for the
            // NetworkVariables to arrive.
            player.SetNetworkPlayerUI(parsedPlayerName.Value, parsedPlayerMoney, selectedImageIndex); // will set ui this resides on and create new raw image on other clients
            UpdateHandStrengthClientRpc();
        }
        else
        {
            Debug.LogError($"No matching player found for ClientID {clientID} in clientToLobbyPlayerMap.");
        }

    }

    // Make sure when calling server or client RPCs the value that needs to be shared is on the correct side using ServerRPC or ClientRPC. NetworkVariables get made on the server and sent to the clients.

    // Player money handling
    [ServerRpc(RequireOwnership = false)]
    public void SetPlayerMoneyServerRpc(int newValue, ServerRpcParams rpcParams = default)
    {
        if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return; // only the server's game moves chips; a call from a client changes nothing
        playerMoney.Value = newValue;
    }

    [ServerRpc(RequireOwnership = false)]
    public void IncreasePlayerMoneyServerRpc(int value, ServerRpcParams rpcParams = default)
    {
        if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
        playerMoney.Value += value;
    }

    [ServerRpc(RequireOwnership = false)]
    public void DecreasePlayerMoneyServerRpc(int value, ServerRpcParams rpcParams = default)
    {
        if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
        // There is no lower bound here. Taking away more than the balance leaves a negative value.
        playerMoney.Value -= value;
    }

    // Player bet handling
    [ServerRpc(RequireOwnership = false)]
    public void SetPlayerBetServerRpc(int newBet, ServerRpcParams rpcParams = default)
    {
        if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
        currentBet.Value = newBet;
    }

    [ServerRpc(RequireOwnership = false)]
    public void IncreasePlayerBetServerRpc(int value, ServerRpcParams rpcParams = default)
    {
        if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
        currentBet.Value += value;
    }

    [ServerRpc(RequireOwnership = false)]
    public void DecreasePlayerBetServerRpc(int value, ServerRpcParams rpcParams = default)
    {
        if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
        // Same rule as the money methods: the value may go below zero.
        currentBet.Value -= value;
    }

    [ServerRpc(RequireOwnership = false)]
    public void PostBlindServerRpc(int blindAmount, ServerRpcParams rpcParams = default)
    {
        if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
        // Ensure the blind is only posted once
        if (hasPostedBlind) return;
        hasPostedBlind = true;

        // The comparison is strict. With 50 held and a blind of 50, the else branch runs: 50 goes
        // to the pot and the money is set to 0, which is the same as paying the blind in full.
        if (playerMoney.Value > blindAmount)
        {
            int moneyAfterBlind = playerMoney.Value - blindAmount;
            // This runs on the server, so the sender id is the server's and the guard in
            // SetPlayerMoneyServerRpc lets the write through.
            SetPlayerMoneyServerRpc(moneyAfterBlind);
            GameManager.Instance.networkedGameMode.AddToPotServerRpc(blindAmount); // given value put into pot here
        }
        else // all in condition
        {
            // The pot amount is read before the next call zeroes the money. Swapping these two
            // lines would add 0 to the pot.
            GameManager.Instance.networkedGameMode.AddToPotServerRpc(playerMoney.Value);
            SetPlayerMoneyServerRpc(0);
        }
        // This refreshes the UI on the instance that ran the blind. Other clients update through
        // HandlePlayerMoneyChanged.
        player.UpdateMoneyUI();
    }

    // Needs to be called on each client as this checks an ownership of a local transform which cannot be set by anyone else (so no server rpcs will work)
    [ClientRpc]
    private void CheckAndSwapPlayerPositionClientRpc()
    {
        if(NetworkManager == null || !NetworkManager.IsListening)
        {
            // This is not the server or a client, so we exit early.
            // remember switching scenes can cause late rpc calls which mean failures. Make sure only applicable players find others.
            return;
        }
        
        Transform playerTransform = transform;
        NetworkObject networkObject = playerTransform.GetComponent<NetworkObject>();

        // Get the current parent transform of the player
        Transform currentParent = playerTransform.parent;

        // Ensure the player currently has a assigned spawn position
        if (currentParent == null)
        {
            Debug.LogError("Player is not parented to any spawn position!");
            return;
        }

        // Find the index of the current parent in the spawnPositions array
        int currentIndex = System.Array.IndexOf(GameManager.Instance.spawnPositions, currentParent);

        // Ensure the current parent is valid in the spawnPositions array
        if (currentIndex == -1)
        {
            Debug.LogError("Current parent is not in the spawn positions list.");
            return;
        }
        // Ensure the this parent is on the object ownership NETCODE. This stops us swapping unless the message has definitely come from this client.
        if (!networkObject.IsOwner)
        {
            // The owner check comes after the parent lookups, so the setup errors above are still
            // logged on non-owning clients.
            return; // Exit if not the owner
        }

        // Check if the player's spawn position is not the first index
        if (currentIndex != 0)
        {
            // Get the first spawn position transform is not the players
            Transform firstSpawnPosition = GameManager.Instance.spawnPositions[0];

            // Swap the positions
            Vector3 tempPosition = currentParent.position;
            // The spawn points' positions are swapped rather than reparenting the player. Whoever
            // sat at spawn 0 ends up in this player's old spot, and each owning client sees its
            // own player in the first seat.
            currentParent.position = firstSpawnPosition.position;
            firstSpawnPosition.position = tempPosition;
            // Reset the scale after swapping the parent's position.
            transform.localScale = Vector3.one;
        }
    }


    [ServerRpc(RequireOwnership = false)]
    private void TemporaryPlayerActionFixServerRpc()
    {
        PlayerActions.Instance.SetPlayerHasPerformedAction(player, true);
    }

    [ClientRpc]
    public void SetPlayerCardsClientRpc(CardData[] cardDataArray, ulong playerId, ClientRpcParams clientRpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            // Remember, switching scenes can cause late Rpc calls, leading to errors.
            // Add necessary caution for future developers to ensure the game state is not corrupt.
            return;
        }

        // Both branches clear the old cards first, so a redeal never stacks onto an earlier hand.
        // Only the extra second argument to ReceiveCard differs for players other than the local
        // one.
        if (playerId == NetworkManager.Singleton.LocalClientId)
        {
            player.DestroyCards();

            foreach (var cardData in cardDataArray)
            {
                Card card = CardDatabase.GetCard(cardData);
                player.ReceiveCard(card);
            }
        }
        else
        {
            player.DestroyCards();

            foreach (var cardData in cardDataArray)
            {
                Card card = CardDatabase.GetCard(cardData);
                player.ReceiveCard(card, true);
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void SetNetworkPlayerDataServerRpc(FixedString32Bytes parsedPlayerName, int parsedPlayerMoney, int selectedImageIndex, FixedString32Bytes parsedPlayerID, ServerRpcParams rpcParams = default)
    {
        if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return; // the server sets the same data from its own lobby map
        playerName.Value = parsedPlayerName;
        playerMoney.Value = parsedPlayerMoney;
        playerID.Value = parsedPlayerID;
        playerImageIndex.Value = selectedImageIndex;
        gameObject.name = playerName.Value.Value; // will show on both hosts and clients of who this is
    }


    #region Event Handlers
    // subscribing to the NetworkVariable's `OnValueChanged` events
    private void HandlePlayerMoneyChanged(int oldValue, int newValue)
    {
        // Adjust the player's money in the player class
        player.UpdateMoneyUI();
    }

    private void HandleFoldChanged(bool oldValue, bool newValue)
    {
        player.DarkenImageColor(newValue); // Darken instead of minimize as that can mess with dealer/small/large blind button if player minimises own cards
        if (newValue)
        {
            // This runs on every client where hasFolded becomes true. Going back to false only
            // lifts the darkening and undoes nothing else.
            PlayerActions.Instance.Fold(player);
        }
    }

    private void HandleRecentActionChanged(FixedString32Bytes oldValue, FixedString32Bytes newValue)
    {
        player.UpdateActionText(newValue.ToString());
    }

    [ClientRpc]
    public void UpdateActionTextClientRpc(string action)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            // Remember, switching scenes can cause late Rpc calls, leading to errors.
            // Add necessary caution for future developers to ensure the game state is not corrupt.
            return;
        }
        player.UpdateActionText(action);
    }

    [ClientRpc]
    public void UpdateHandStrengthClientRpc()
    {
        if(NetworkManager == null || !NetworkManager.IsListening)
        {
            // Remember, switching scenes can cause late Rpc calls, leading to errors.
            // Add necessary caution for future developers to ensure the game state is not corrupt.
            return;
        }
        // handDescriptionUI is a single shared text field. If non-owners evaluated here, they
        // would overwrite it with another player's hand.
        if(!IsOwner) { return; } // hand unique to client calling function
        var handResult = GameManager.Instance.EvaluateHand(player.hand);
        playerHandDescription = handResult.handType;
        playerHandStrength = handResult.handValue;
        GameManager.Instance.networkedGameMode.handDescriptionUI.text = playerHandDescription;
    }

    [ClientRpc]
    public void ShowWinPercentageClientRpc(float percentageChance)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            // Remember, switching scenes can cause late Rpc calls, leading to errors.
            // Add necessary caution for future developers to ensure the game state is not corrupt.
            return;
        }
        player.winningBillboard.SetActive(true);
        // The float is shown as is, with no rounding or scaling. A value of 42.5 shows "42.5%",
        // and 0.425 shows "0.425%".
        player.winningUI.text = $"{percentageChance}%";
    }

    [ClientRpc]
    public void HideWinningBillboardClientRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            // Remember, switching scenes can cause late Rpc calls, leading to errors.
            // Add necessary caution for future developers to ensure the game state is not corrupt.
            return;
        }
        player.winningBillboard.SetActive(false);
    }
    #endregion

    [ServerRpc(RequireOwnership = false)]
    public void SetActionPerformedServerRpc(bool value)
    {
        HasPerformedAction.Value = value;
    }

    [ServerRpc(RequireOwnership = false)]
    public void SetFoldStatusServerRpc(bool value)
    {
        hasFolded.Value = value;
    }

}
