/*
 * Runs a networked Texas hold'em table on Unity Netcode: it spawns seated players, keeps dealer,
 * blind and turn seat indices in network variables, deals hole and community cards, runs timed
 * betting turns and pays out pots at showdown. A hand flows from WaitAndStartNextHand through
 * DealHoleCardsServerRpc and SetupPreFlopServerRpc into PokerRound, which gives each seat a turn
 * through NetworkedPlayerAction and calls StartNextPhase to deal the flop, turn and river, each of
 * which starts a new PokerRound through StartRound. After the river, DetermineWinnerServerRpc
 * scores hands, credits winners and either ends the game or loops back to WaitAndStartNextHand.
 * The player action RPCs apply a move through PlayerActions, add the player to PlayedPlayers and
 * clear waitingForPlayerAction, which the turn coroutine polls to know the turn is over. Seat
 * indices all point into AllPlayers, so its order is the seating order, and Initialize must run
 * first because it creates that list.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using static AfterShowDownMessageHandler;

public partial class NetworkedGameMode : NetworkBehaviour
{
    /// <summary>
    /// Assigned again by Initialize, which overrides any value set in the inspector.
    /// </summary>
    [Space, Header("Network Specific Variables"), SerializeField] protected GameManager gameManager;
    /// <summary>
    /// StartNextPhase moves through these in order, dealing 3 cards when leaving PreFlop and 1 card
    /// when leaving Flop and Turn; leaving River deals nothing and goes to scoring.
    /// </summary>
    public enum GamePhase
    {
        PreFlop,
        Flop,
        Turn,
        River
    }

    /// <summary>
    /// Target type for the JSON returned by the player lookup in GetPlayerIDByUsername; only Id is
    /// read from it.
    /// </summary>
    private class PlayerResponse
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// A plain field rather than a NetworkVariable, so it only changes on the instance that runs
    /// SetupPreFlopServerRpc and StartNextPhase.
    /// </summary>
    public GamePhase currentPhase;
    /// <summary>
    /// Seat index into AllPlayers. SetupPreFlopServerRpc searches from dealerIndex - 1, so the
    /// search begins at this seat, and AssignRolesServerRpc then moves it one non-folded seat
    /// further.
    /// </summary>
    public NetworkVariable<int> dealerIndex = new NetworkVariable<int>(1);
    public NetworkVariable<int> smallBlindIndex = new NetworkVariable<int>(0);
    public NetworkVariable<int> bigBlindIndex = new NetworkVariable<int>(0);
    public NetworkVariable<int> currentPlayerIndex = new NetworkVariable<int>(0);

    /// <summary>
    /// Set by SetRewardMoneyServerRpc as lobby player count times buy-in price; for example, 4
    /// players at a buy-in of 50 gives 200.
    /// </summary>
    public NetworkVariable<int> rewardMoney = new NetworkVariable<int>(0);


    public Deck deck;
    public List<Card> communityCards = new List<Card>();
    protected List<GameObject> CommunityCardObjects = new List<GameObject>();
    /// <summary>
    /// Card x position is communityCardStartX + index * cardSpacing, so the five cards sit at -242,
    /// -122, -2, 118 and 238.
    /// </summary>
    private float communityCardStartX = -242f;
    private float cardSpacing = 120f;
    public Chips ChipData;
    /// <summary>
    /// bigBlind is also the amount every seat posts in IndividualPreflopSetupServerRpc, the floor
    /// for PlayerAction_Bet_ServerRpc and the threshold used by AreAllPlayersBroke.
    /// </summary>
    public NetworkVariable<int> smallBlind = new NetworkVariable<int>(10);
    public NetworkVariable<int> bigBlind = new NetworkVariable<int>(20);
    public NetworkVariable<int> currentHighestBet = new NetworkVariable<int>(0);
    /// <summary>
    /// True while a seat's turn is open. Every PlayerAction RPC is ignored unless this is true, and
    /// the turn loop in NetworkedPlayerAction ends as soon as it turns false.
    /// </summary>
    public NetworkVariable<bool> waitingForPlayerAction = new NetworkVariable<bool>(false);

    /// <summary>
    /// Set once by SetSingleton; a second instance calling Initialize keeps the first one here.
    /// </summary>
    public static NetworkedGameMode Instance { get; private set; }

    [SerializeField] protected GameObject playerPrefab;
    public GameObject LoadingScreen;

    /// <summary>
    /// Order of entry is the seat order that dealerIndex, smallBlindIndex, bigBlindIndex and
    /// currentPlayerIndex refer to; entries are added by PopulatePlayerListsClientRpc and removed
    /// by RemovePlayer.
    /// </summary>
    public List<PlayerCore> AllPlayers;
    /// <summary>
    /// Seats that have acted in the current betting round. The round is complete when its count
    /// equals the number of non-folded seats, and it is cleared whenever a new street begins.
    /// </summary>
    public List<PlayerCore> PlayedPlayers;
    /// <summary>
    /// Filled by MadeBroke and emptied by PromoteWinners after each main-pot payout.
    /// </summary>
    public List<PlayerCore> BrokePlayers { get; protected set; }
    public PlayerCore BiggestSpender;

    public TextMeshProUGUI WinnerCardUI;
    public Transform communityDeck;

    /// <summary>
    /// Mirrors the highest bet made in the current round; ResetRoundClientRpc sets it back to 0.
    /// </summary>
    public int tableBet;
    public TextMeshProUGUI handDescriptionUI;
    public TextMeshProUGUI PotUI;
    public ChipSystem chipSystem;
    public GameObject CloseBtn;
    public NetworkVariable<int> PotAmount = new NetworkVariable<int>(0); 
    /// <summary>
    /// Raised on the dealing instance after each community card is added and sent to clients.
    /// </summary>
    public static event Action<Card> OnNetworkCommunityCardDealt;
     
    /// <summary>
    /// Set when the main pot is paid so DetermineWinnerServerRpc only pays once per hand;
    /// WaitAndStartNextHand clears it.
    /// </summary>
    public NetworkVariable<bool> isWinnerDetermined = new NetworkVariable<bool>(false);
    /// <summary>
    /// While true, PokerRound's betting loop stops taking turns; set by ForceShowdownServerRpc and
    /// cleared in WaitAndStartNextHand.
    /// </summary>
    public NetworkVariable<bool> ShowDownActive = new NetworkVariable<bool>(false);
    /// <summary>
    /// Makes StartNextPhase exit at once if a deal is already in progress, so two callers cannot
    /// deal the same street twice.
    /// </summary>
    public NetworkVariable<bool> isDealingCards = new NetworkVariable<bool>(false);
  

    /// <summary>
    /// Order matters: the singleton is set first, the deck and chip data are taken from the
    /// GameManager object, and InitializeGame creates AllPlayers and BrokePlayers before anything
    /// reads them. PlayedPlayers is not created here; ResetPlayerListsClientRpc creates it.
    /// </summary>
    public void Initialize(GameManager gameManager)
    {
        SetSingleton();
        this.gameManager = gameManager;

        deck = gameManager.GetComponent<Deck>();
        ChipData = gameManager.GetComponent<Chips>(); 
        InitializeGame();
        UpdatePotServerRpc();
        CloseBtn.SetActive(false);
    }

    private void OnEnable()
    {
        // Needs MultiplayerManager.Instance to exist by the time this component is enabled; the
        // same handler is detached in OnDisable so a disabled table stops pushing pot changes.
        PotAmount.OnValueChanged += MultiplayerManager.Instance.OnPotAmountChanged;
    }

    private void OnDisable()
    {
        PotAmount.OnValueChanged -= MultiplayerManager.Instance.OnPotAmountChanged;
    }

    private void SetSingleton()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void InitializeGame()
    {
        AllPlayers = new List<PlayerCore>();
        BrokePlayers = new List<PlayerCore>();
        tableBet = 0;
    }


    [ServerRpc]
    public void SetRewardMoneyServerRpc()
    {
        if (!IsServer) return; 

        // Uses the live lobby size, so players who left the lobby before this call are not
        // counted.
        rewardMoney.Value = MultiplayerManager.Instance.joinedLobby.Players.Count * DataManager.Instance.BuyInPrice;
    }
    


    [ServerRpc(RequireOwnership = false)]
    protected void UpdatePotServerRpc()
    {
        // As a ServerRpc this runs on the server, so the label and chip display are refreshed on
        // the server's instance from the replicated PotAmount.
        PotUI.text = "Port: " + PotAmount.Value.ToString();
        chipSystem.UpdateMoney(PotAmount.Value, true);
    }



    // Handle money transactions in multiplayer
    [ServerRpc(RequireOwnership = false)]
    public void AddToPotServerRpc(int amount)
    {
        // The new total replicates through the NetworkVariable and fires OnPotAmountChanged on
        // each subscribed instance; the amount itself is not range-checked.
        PotAmount.Value += amount;
        UpdatePotServerRpc();
        chipSystem.UpdateMoney(PotAmount.Value, true);

    }

    // Handle money transactions in multiplayer
    [ServerRpc(RequireOwnership = false)]
    public void ReduceFromPotServerRpc(int amount)
    {
        // Nothing clamps the result, so taking more than the pot holds leaves PotAmount negative.
        PotAmount.Value -= amount;
        UpdatePotServerRpc();
        chipSystem.UpdateMoney(PotAmount.Value, true);
    }



    // Server-side RPC to remove a player from the list
    [ServerRpc(RequireOwnership = false)]
    public void RemoveFromPlayedPlayersServerRpc(NetworkObjectReference playerRef)
    {
        // A reference that cannot be resolved only logs a warning, and removing a seat that is not
        // in PlayedPlayers changes nothing.
        if (playerRef.TryGet(out NetworkObject playerObject))
        {
            var player = playerObject.GetComponent<PlayerCore>();
            if (PlayedPlayers.Contains(player))
            {
                PlayedPlayers.Remove(player);
            }
        }
        else
        {
            Debug.LogWarning("Failed to retrieve networked object for player removal.");
        }
    }

    public int GetPotAmount()
    {
        return PotAmount.Value;
    }

    /// <summary>
    /// Must run on the server, because SpawnWithOwnership is a server-side call. The new object is
    /// parented under spawnPosition, given ownership by clientId, and then added to AllPlayers on
    /// each client.
    /// </summary>
    public GameObject SpawnNetworkPlayer(Transform spawnPosition, bool isAI, string playerName, ulong clientId)
    {
        // Instantiate the base player prefab
        GameObject playerObject = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity, spawnPosition);

        // Set the local scale of the player object to a specific value
        playerObject.GetComponent<RectTransform>().localScale = Vector3.one;

        playerObject.name = playerName;
        playerObject.transform.localScale = Vector3.one;

        NetworkObject networkObject = playerObject.GetComponent<NetworkObject>();
        // The object must be spawned before PopulatePlayerListsClientRpc runs, since a
        // NetworkObjectReference can only point at a spawned object.
        networkObject.SpawnWithOwnership(clientId);

        // Dynamically populate the AllPlayers list
        PopulatePlayerListsClientRpc(networkObject);

        return playerObject;
    }

    // Client-side RPC to populate AllPlayers
    [ClientRpc]
    private void PopulatePlayerListsClientRpc(NetworkObjectReference playerRef)
    {
        // If a client cannot resolve the object the seat is skipped there; the Contains check
        // keeps a repeated call from seating the same player twice.
        if (playerRef.TryGet(out NetworkObject networkObject))
        {
            var player = networkObject.GetComponent<PlayerCore>();
            if (!AllPlayers.Contains(player))
            {
                AllPlayers.Add(player);
            }
        }
    }



    /// <summary>
    /// One seat's turn. A folded seat returns after a frame, and a seat with no money forces a
    /// showdown. Otherwise the turn opens, a human gets up to 8 seconds and is auto-folded on
    /// timeout, and an AI acts after a random pause. The caller checks waitingForPlayerAction
    /// afterwards to decide whether to move on.
    /// </summary>
    private IEnumerator NetworkedPlayerAction(PlayerCore player)
    {
        if (player.GetFoldStatus())
        {
            yield return null;
        }
        else
        {
            if (player.GetPlayerMoney() <= 0)
            {
                GameManager.Instance.ForceShowDown();
                yield return null;
            }
            else 
            {
                // Also sets the AI pause range: Random.Range(0.2, 8 - 2) gives a pause between 0.2
                // and 6 seconds.
                float decisionTime = 8f; // Max decision time
                player.progressBarImage.fillAmount = 1f;
                // Raised before the one-second UI pause, so an action RPC that arrives during that
                // pause is already accepted.
                waitingForPlayerAction.Value = true; 

                yield return new WaitForSeconds(1f); // Give time for UI to update
                Coroutine progressBarCoroutine = StartCoroutine(player.AnimateProgressBar(decisionTime));
                Multiplayer_UIManager.Instance.ToggleActionScreenClientRpc(true); 
                Multiplayer_UIManager.Instance.BaseLogic.UpdateUI();
                float elapsedTime = 0f;

                // The loop only runs for humans. Each frame the remaining share is sent to all
                // clients; for example, after 2 of 8 seconds the fill is 1 - 2/8 = 0.75.
                while (waitingForPlayerAction.Value && elapsedTime < decisionTime && !player.isAI)
                {
                    elapsedTime += Time.deltaTime;
                    float fillAmount = Mathf.Clamp01(1f - (elapsedTime / decisionTime));

                    // Sync the progress bar across clients
                    UpdateProgressBarClientRpc(player.GetComponent<NetworkObject>(), fillAmount);

                    yield return null;
                }

                // Still waiting after the time ran out means no action RPC arrived, so the seat is
                // folded on its behalf.
                if (waitingForPlayerAction.Value && !player.isAI)
                {
                    Auto_Fold_ServerRpc();
                }

                Multiplayer_UIManager.Instance.ToggleActionScreenClientRpc(false);

                // Stops the local bar animation so it cannot overwrite the zero fill sent next.
                if (progressBarCoroutine != null)
                {
                    StopCoroutine(progressBarCoroutine);
                }

                // Reset the progress bar on all clients
                UpdateProgressBarClientRpc(player.GetComponent<NetworkObject>(), 0f);

                // Handle AI behavior
                if (player.isAI)
                {
                    // The AI's decision is recorded through ProcessPlayerAction_ServerRpc, which
                    // adds the seat to PlayedPlayers and clears waitingForPlayerAction.
                    float thinkingTime = UnityEngine.Random.Range(0.2f, decisionTime - 2f);
                    yield return new WaitForSeconds(thinkingTime);
                    player.StartAIDecision();
                    ProcessPlayerAction_ServerRpc(player.GetComponent<NetworkObject>());
                }
            }
        }
        
    }

    // Client-side RPC to update the progress bar
    [ClientRpc]
    public void UpdateProgressBarClientRpc(NetworkObjectReference playerRef, float progress)
    {
        // Runs on each client; objects that cannot be resolved or have no PlayerCore are skipped.
        if (playerRef.TryGet(out NetworkObject networkObject))
        {
            var player = networkObject.GetComponent<PlayerCore>();
            if (player != null)
            {
                player.progressBarImage.fillAmount = progress;
            }
        }
    }


    [ServerRpc]
    protected void NetworkedPreFlopServerRpc()
    {
        if (!IsServer) return; 
        
        StartCoroutine(NetworkedPreFlop());
    }
    /// <summary>
    /// Runs the pre-flop betting round to its end, then pauses one second.
    /// </summary>
    private IEnumerator NetworkedPreFlop()
    {
        yield return StartCoroutine(PokerRound());
        yield return new WaitForSeconds(1f);
    }


    /// <summary>
    /// A seat counts as active while it has not folded; broke seats still count unless they folded.
    /// </summary>
    private int ActivePlayersCount()
    {
        return AllPlayers.Count(p => !p.GetFoldStatus());
    }

    public List<PlayerCore> GetActivePlayers()
    {
        return AllPlayers.Where(p => !p.GetFoldStatus()).ToList();
    }

    /// <summary>
    /// Reads GameManager's current player, which UpdateCurrentPlayerClientRpc keeps in step on
    /// every instance.
    /// </summary>
    public PlayerCore GetAccurateCurrentPlayer()
    {
        return GameManager.Instance.currentPlayer;

    }

    /// <summary>
    /// Runs one betting street. Turns are taken while more than one seat is live, not every live
    /// seat has acted, and no showdown is active. It then either opens the next street with the
    /// small blind seat first, deals the remaining cards, or pays out. StartNextPhase calls
    /// StartRound, which starts a new PokerRound, so each street runs in a fresh coroutine.
    /// </summary>
    private IEnumerator PokerRound()
    {
        // Main Betting Loop
        while (ActivePlayersCount() > 1 && PlayedPlayers.Count < ActivePlayersCount() && !ShowDownActive.Value)
        {
            yield return StartCoroutine(NetworkedPlayerAction(GameManager.Instance.currentPlayer));

            // Proceed to the next player if not waiting for input
            if (!waitingForPlayerAction.Value)
            {
                MoveToNextPlayerServerRpc();
                GameManager.Instance.currentPlayer.UpdateMoneyUI();
                yield return new WaitForSeconds(1f);
            }
        }

        // Transition to the Next Phase
        if (PlayedPlayers.Count == ActivePlayersCount() || ShowDownActive.Value)
        {
            // Before the river with several live seats, a new street starts: actions and
            // PlayedPlayers are reset and the turn goes to the small blind seat, or the next
            // non-folded seat after it.
            if (ActivePlayersCount() > 1 && currentPhase != GamePhase.River)
            {
                PlayerActions.Instance.ResetActions();
                PlayedPlayers.Clear();

                var firstPlayer = AllPlayers[smallBlindIndex.Value];
                var firstPlayerNetworkObject = firstPlayer.GetComponent<NetworkObject>();

                VerifyCurrentPlayerServerRpc(firstPlayerNetworkObject);


                yield return StartCoroutine(StartNextPhase());
                yield return new WaitForSeconds(1f);
            }
            
            else
            {
                // Reached with one live seat or on the river: missing community cards are dealt
                // first, and scoring only happens once all five are out.
                if (communityCards.Count < 5)
                {
                    yield return StartCoroutine(StartNextPhase());
                    yield return new WaitForSeconds(1f);
                }
                else
                {
                    DetermineWinnerServerRpc();
                }
            }
        }
        else
        {
            // Reached when the loop stopped with a PlayedPlayers count that differs from the live
            // count, for example when folds leave one seat that never acted; that seat gets one
            // more turn before a showdown check and a move to the next seat.
            yield return StartCoroutine(NetworkedPlayerAction(GameManager.Instance.currentPlayer));

            // Proceed to the next player if not waiting for input
            if (!waitingForPlayerAction.Value)
            {
                PlayerActions.Instance.CheckForShowdown();
                MoveToNextPlayerServerRpc();
                GameManager.Instance.currentPlayer.UpdateMoneyUI();
            }
        }
    }

    [ServerRpc]
    protected void MoveToNextPlayerServerRpc()
    {
        // Get the next player who is not folded (first)
        var nextPlayer = GetNextActivePlayerAfterIndex(currentPlayerIndex.Value);
        if (nextPlayer != null)
        {
            // Get the NetworkObject (owner of the next player object)
            var nextPlayerNetworkObject = nextPlayer.GetComponent<NetworkObject>();

            // Update the currentPlayerIndex
            currentPlayerIndex.Value = AllPlayers.IndexOf(nextPlayer);

            // PASS THE CORRECT NetworkObject after the player has been set
            VerifyCurrentPlayerServerRpc(nextPlayerNetworkObject);
        }
        else
        {
            // With no next seat, the table moves to the next street; a deal already running makes
            // this call end at once through isDealingCards.
            StartCoroutine(StartNextPhase());
        }
    }
    /// <summary>
    /// Resolves the requested seat and makes it the current player. A folded seat is replaced by
    /// the next non-folded one, a table with a single seat forces a showdown, and a search that
    /// finds nobody moves on to the next street.
    /// </summary>
    [ServerRpc]
    protected void VerifyCurrentPlayerServerRpc(NetworkObjectReference playerNetworkObject)
    {
        if (!IsServer) return;
        
        if (playerNetworkObject.TryGet(out NetworkObject networkObject))
        {
            PlayerCore player = networkObject.GetComponent<PlayerCore>();

            if (player == null)
            {
                Debug.LogError("VerifyCurrentPlayerServerRpc: Player not found in AllPlayers list!");
                return;
            }

            // Counts seats, not live players; a one-seat table cannot take turns.
            if (AllPlayers.Count == 1)
            {
                ForceShowdownServerRpc();
                return;
            }

            // Ensure the player is not folded
            int playerIndex = AllPlayers.IndexOf(player);

            // If the player is folded, find the next available player
            if (player.GetFoldStatus())
            {
                Debug.Log($"Player {player.gameObject.name} is folded. Searching for the next available player...");
                player = GetNextNonFoldedPlayerAfterIndex(playerIndex);
            }

            if (player != null)
            {
                // The index is looked up again because the chosen seat may differ from the
                // requested one.
                currentPlayerIndex.Value = AllPlayers.IndexOf(player);
                SetAndSyncCurrentPlayer(player);
            }
            else
            {
                StartCoroutine(StartNextPhase());
                Debug.Log("No non-folded players found.");
            }
        }
    }







    // Get the next player who is not folded
    private PlayerCore GetNextNonFoldedPlayerAfterIndex(int startIndex)
    {
        if (ActivePlayersCount() == 1)
        {
            ForceShowdownServerRpc();

            return null;
        }

        int nextIndex = startIndex;
        for (int i = 0; i < AllPlayers.Count; i++)
        {
            nextIndex = (nextIndex + 1) % AllPlayers.Count;
            if (!AllPlayers[nextIndex].GetFoldStatus())
            {
                return AllPlayers[nextIndex];
            }
        }

        return null; // No active players found
    }
    

    // Get the next active player after a given index
    public PlayerCore GetNextActivePlayerAfterIndex(int startIndex)
    {
        if (AllPlayers == null || AllPlayers.Count == 0)
        {
            return null; // No players to iterate through
        }

        if (ActivePlayersCount() == 1 && !isWinnerDetermined.Value)
        {
            ForceShowdownServerRpc();

            return null;
        }

        // Wrapping lets callers pass index - 1 to start the search at the index itself: with 4
        // seats, -1 + 1 gives seat 0, and 3 + 1 wraps to 0.
        startIndex = WrapPositionAmongAllPlayers(startIndex + 1);
        int start = startIndex;

        while (AllPlayers[startIndex].GetFoldStatus())
        {
            startIndex = WrapPositionAmongAllPlayers(startIndex + 1);

            // Returning to the first checked seat means every seat is folded.
            if (startIndex == start)
            {
                return null;
            }
        }

        return AllPlayers[startIndex];
    }


    /// <summary>
    /// The double modulo keeps the result in range for negative input, because C# % keeps the sign
    /// of the dividend. With 4 seats, 5 maps to 1 and -1 maps to 3; an empty table maps everything
    /// to 0.
    /// </summary>
    public int WrapPositionAmongAllPlayers(int index)
    {
        int count = AllPlayers.Count;

        if (count == 0) return 0;

        return (index % count + count) % count;
    }







    public IEnumerator StartNextPhase()
    {
        // Only one deal runs at a time; every path below clears the flag before ending.
        if (isDealingCards.Value) yield break;

        isDealingCards.Value = true;

        switch (currentPhase)
        {
            case GamePhase.PreFlop:
                yield return StartCoroutine(DealCommunityCards(3));
                currentPhase = GamePhase.Flop;
                break;
            case GamePhase.Flop:
                yield return StartCoroutine(DealCommunityCards(1));
                currentPhase = GamePhase.Turn;
                break;
            case GamePhase.Turn:
                yield return StartCoroutine(DealCommunityCards(1));
                currentPhase = GamePhase.River;
                // Clears hasPostedBlind on every seat as the river begins.
                PrepareNextPostBlind();
                break;
            case GamePhase.River:
                // Cleared here because yield break skips the reset at the end of the method.
                isDealingCards.Value = false;
                DetermineWinnerServerRpc();
                yield break;
        }

        // Wait for any animations to complete
        yield return new WaitForSeconds(.5f); // Adjust delay as necessary
        // Starts the next betting street without waiting for it; isDealingCards is cleared only
        // afterwards.
        StartRound();
        isDealingCards.Value = false;
    }

    /// <summary>
    /// Deals one card every 1.2 seconds, so the flop takes 3.6 seconds.
    /// </summary>
    protected IEnumerator DealCommunityCards(int numberOfCards)
    {
        for (int i = 0; i < numberOfCards; i++)
        {
            DealCommunityCard();
            yield return new WaitForSeconds(1.2f); // Adjust delay between cards as needed
        }
    }

    /// <summary>
    /// Draws on the calling instance, adds the card to that instance's communityCards, and sends
    /// only suit and rank to the clients.
    /// </summary>
    protected void DealCommunityCard()
    {
        Card card = deck.DealCard();
        communityCards.Add(card);

        CardData cardData = new CardData(card.Suit, card.Rank);
        SyncCommunityCardClientRpc(cardData);
        OnNetworkCommunityCardDealt?.Invoke(card);
    }


    /// <summary>
    /// Builds a UI image for one community card under communityDeck and records it in
    /// CommunityCardObjects so DestroyDeckCardsClientRpc can remove it. The x position comes from
    /// the card index; for example, index 2 is placed at -242 + 2 * 120 = -2.
    /// </summary>
    protected void UpdateCommunityCardUI(Card card, int cardIndex)
    {

        GameObject cardObj = new GameObject("CommunityCard");
        cardObj.AddComponent<Image>().sprite = card.CardSprite;
        cardObj.transform.SetParent(communityDeck);
        CommunityCardObjects.Add(cardObj);


        if (!cardObj.TryGetComponent<RectTransform>(out var rectTransform))
        {
            rectTransform = cardObj.AddComponent<RectTransform>();
        }

        // Set the local position and scale of the card
        rectTransform.anchoredPosition = Vector2.zero;
        // The card is stretched more vertically (1.3) than horizontally (1.1).
        rectTransform.localScale = new Vector3(1.1f, 1.3f, 1.3f);


        // Set the position in the layout
        float cardX = communityCardStartX + (cardIndex * cardSpacing);
        rectTransform.anchoredPosition = new Vector2(cardX, 0f); // Assuming Y is 0

    }

    /// <summary>
    /// Every seat is reset, folded ones included.
    /// </summary>
    private void PrepareNextPostBlind()
    {
        // Allow post blinds again for the next phase
        for (int i = 0; i < AllPlayers.Count; i++)
        {
            AllPlayers[i].networkPlayer.hasPostedBlind = false;
        }
    }

    /// <summary>
    /// Sets up a new hand in order: phase back to PreFlop, PlayedPlayers recreated, highest bet
    /// zeroed and actions reset. It then fixes the dealer, assigns roles, gives the turn to the
    /// small blind and has every seat post before betting starts.
    /// </summary>
    [ServerRpc]
    public void SetupPreFlopServerRpc()
    {
        currentPhase = GamePhase.PreFlop;

        ResetPlayerListsClientRpc();

        currentHighestBet.Value = 0;
        PlayerActions.Instance.ResetActions();

        // Move the index to the next player who is not folded
        // Each turn, the index will move to the next non-folded player
        // and assign it straight away
        dealerIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(dealerIndex.Value - 1));
        AssignRolesServerRpc();

        currentPlayerIndex.Value = smallBlindIndex.Value;

        // Goes through VerifyCurrentPlayerServerRpc so a folded seat is skipped and GameManager's
        // current player is synced.
        VerifyCurrentPlayerServerRpc(GetAccurateCurrentPlayer().GetComponent<NetworkObject>());

        IndividualPreflopSetupServerRpc();
    }

    // Method to individually Pre-flop setup for each player
    [ServerRpc]
    private void IndividualPreflopSetupServerRpc()
    {
        if (!IsServer) return;

        for (int i = 0; i < AllPlayers.Count; i++)
        {
            AllPlayers[i].SetCurrentBet(0);

            AllPlayers[i].networkPlayer.PostBlindServerRpc(bigBlind.Value);
        }

        NetworkedPreFlopServerRpc();
    }


    // Synchronize the current player
    public void SetAndSyncCurrentPlayer(PlayerCore nextPlayer)
    {
        if (IsServer)
        {
            UpdateCurrentPlayerClientRpc(nextPlayer.GetComponent<NetworkObject>());
        }
        else
        {
            UpdateCurrentPlayerServerRpc(nextPlayer.GetComponent<NetworkObject>());
        }
    }

    // ServerRpc to sync the current player
    [ServerRpc(RequireOwnership = false)]
    private void UpdateCurrentPlayerServerRpc(NetworkObjectReference playerRef)
    {
        if (!IsServer) return;

        if (playerRef.TryGet(out NetworkObject networkObject))
        {
            var currentPlayer = networkObject.GetComponent<PlayerCore>();
            GameManager.Instance.currentPlayer = currentPlayer;
            UpdateCurrentPlayerClientRpc(playerRef);
        }
    }

    // ClientRpc to update the current player on all clients
    [ClientRpc]
    private void UpdateCurrentPlayerClientRpc(NetworkObjectReference playerRef)
    {
        if (playerRef.TryGet(out NetworkObject networkObject))
        {
            var currentPlayer = networkObject.GetComponent<PlayerCore>();
            GameManager.Instance.currentPlayer = currentPlayer;
        }
    }

    /// <summary>
    /// A new list replaces the old one on each receiving instance, so references held to the
    /// previous list keep their contents.
    /// </summary>
    [ClientRpc]
    protected void ResetPlayerListsClientRpc()
    {
        // Reset the played players list
        PlayedPlayers = new List<PlayerCore>();
    }

    /// <summary>
    /// Shuffles and then gives each seat two consecutive cards in seat order; 3 seats use the top 6
    /// cards.
    /// </summary>
    [ServerRpc]
    public void DealHoleCardsServerRpc()
    {
        deck.ShuffleDeck();
        foreach (var player in AllPlayers)
        {
            player.ReceiveCard(deck.DealCard(), false);
            player.ReceiveCard(deck.DealCard(), false);
        }
    }

    /// <summary>
    /// Shows each live seat's real card sprites; hand cards beyond the seat's number of card slots
    /// are skipped.
    /// </summary>
    [ClientRpc]
    private void ShowCardsClientRpc()
    {
        foreach (var player in GetActivePlayers())
        {
            for (int i = 0; i < player.hand.Count; i++)
            {
               if (i < player.playerCards.Count)
               {
                    player.playerCards[i].GetComponent<Image>().sprite = player.hand[i].CardSprite;
               }
            }
        }
    }

    // determine winner
    [ServerRpc(RequireOwnership = false)]
    public void DetermineWinnerServerRpc()
    {
        if (communityCards.Count == 5)
        {
            if (isWinnerDetermined.Value) return;

            isWinnerDetermined.Value = true;
            int potAmount = PotAmount.Value;
            var potDictionary = PlayerActions.Instance.sidePots;
            int sidePotAmount = potDictionary.Sum(pot => pot.Key);
            int remainingPot = potAmount - sidePotAmount;
            List<PlayerCore> eligiblePlayers = GetActivePlayers();

            // Determine winner for side pots (if any), then the main pot, whose winner is announced
            if (remainingPot > 0)
            {
                foreach (var pot in potDictionary)
                {
                    // Each side pot goes to its best non-folded contributor; lastPot false credits
                    // the money only, leaving the announcement and next-hand steps to the main pot
                    // call.
                    DetermineWinnerForPot(pot.Key, pot.Value.Where(p => !p.GetFoldStatus()).ToList(), false);
                }

                DetermineWinnerForPot(remainingPot, eligiblePlayers);
            }
            else
            {
                // When the side pots account for the whole pot or more, the full pot is paid as a
                // single main pot to all live seats.
                DetermineWinnerForPot(potAmount, eligiblePlayers);
            }
        }
    }

    /// <summary>
    /// Runs the showdown check and per-round reset before starting the betting coroutine, which is
    /// not waited on.
    /// </summary>
    protected void StartRound()
    {
        PlayerActions.Instance.CheckForShowdown();
        ResetRoundClientRpc();
        StartCoroutine(PlayRound());
    }


    // start the round, reset the table, set up the variables
    [ClientRpc]
    protected void ResetRoundClientRpc()
    {
        var players = GetActivePlayers();

        SetCurrentHighestBetServerRpc(0);
        tableBet = 0;

        foreach (var player in players)
        {
            player.ResetForNewRound();
        }
    }

    [ClientRpc]
    private void CleanUIClientRpc()
    {
        WinnerCardUI.text = "";
        handDescriptionUI.text = "";
    }


    /// <summary>
    /// RequireOwnership is false, so any client can set the highest bet; the value is not checked.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SetCurrentHighestBetServerRpc(int value)
    {
            currentHighestBet.Value = value;
    }

    protected IEnumerator PlayRound()
    {
        yield return StartCoroutine(PokerRound());
    }
    
    // Check if all players have less money than the bigBlind instead of 0 (allows betting)
    public bool AreAllPlayersBroke()
    {
        return GetActivePlayers().All(player => player.networkPlayer.playerMoney.Value < bigBlind.Value);
    }


    /// <summary>
    /// Records each seat at most once per street and closes its turn. A folded seat is taken out
    /// again at once, so PlayedPlayers only ever holds live seats that acted. A repeat call for a
    /// seat already recorded does nothing, not even clearing the wait flag.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void ProcessPlayerAction_ServerRpc(NetworkObjectReference playerRef)
    {
        if (playerRef.TryGet(out NetworkObject networkObject))
        {
            var actionPlayer = networkObject.GetComponent<PlayerCore>();
            if (!PlayedPlayers.Contains(actionPlayer))
            {
                // Add to PlayedPlayers list
                PlayedPlayers.Add(actionPlayer);

                waitingForPlayerAction.Value = false;
                actionPlayer.ResetProgressBar();

                // Check if the player has folded
                if (actionPlayer.GetFoldStatus())
                {
                    // A folded player no longer counts among those who acted; the turn moves on from it
                    PlayedPlayers.Remove(actionPlayer);
                }
            }
        }
        else
        {
            Debug.LogWarning("ProcessPlayerAction: Failed to retrieve networked object for player.");
        }
    }


    /// <summary>
    /// Null is ignored, and duplicates are not checked.
    /// </summary>
    public void MadeBroke(PlayerCore player)
    {
        if (player != null)
        {
            BrokePlayers.Add(player);
        }
    }

    /// <summary>
    /// Scores each eligible seat's seven cards (hand plus community) and keeps every seat that
    /// shares the top score. The pot is split by integer division; for example, 101 split two ways
    /// credits 50 each and the leftover 1 is not credited here. Side pots stop after crediting,
    /// while the main pot also clears the pot, shows the results and decides whether the game ends.
    /// </summary>
    protected void DetermineWinnerForPot(int potAmount, List<PlayerCore> eligiblePlayers, bool lastPot = true)
    {
        if (eligiblePlayers.Count == 0) return;

        // Calculate hand strengths
        float highestHandValue = 0;
        List<PlayerCore> winners = new List<PlayerCore>();
        Dictionary<PlayerCore, float> playerScores = new Dictionary<PlayerCore, float>();

        foreach (var player in eligiblePlayers)
        {
            List<Card> fullHand = new List<Card>(player.hand);
            fullHand.AddRange(communityCards);

            var (handDescription, totalScore) = PokerHandEvaluator.GetHandStrength(fullHand);

            playerScores[player] = totalScore;
            // Stored on the seat so other views can show the hand name and strength.
            player.networkPlayer.playerHandDescription = handDescription;
            player.networkPlayer.playerHandStrength = totalScore;


            if (totalScore > highestHandValue)
            {
                // Update the winner
                highestHandValue = totalScore;
                winners.Clear();
                winners.Add(player);
            }
            else if (totalScore == highestHandValue)
            {
                // We have a tie
                winners.Add(player);
            }
        }


        // Distribute the pot among the winners
        int winningsPerPlayer = potAmount / winners.Count;

        foreach (var winner in winners)
        {
            winner.networkPlayer.playerMoney.Value += winningsPerPlayer;
            winner.UpdateMoneyUI();
        }
        if (!lastPot) return;

        PotAmount.Value = 0;
        UpdatePotServerRpc();


        ShowWinners(winners, playerScores);

        // The game ends when exactly one seat has money left; in that case the first listed winner
        // gets the final award and the reward lookup.
        if (IsUltimateWinner(AllPlayers))
        {
            AwardFinalWinnerClientRpc(winners[0].GetComponent<NetworkObject>());
            ProcessUltimateWinnerAsync(winners[0].GetComponent<NetworkObject>());
            // Game ends
        }
        else
        {
            // Otherwise broke seats are removed and, if more than one seat remains, the next hand
            // is scheduled.
            PromoteWinners(winners);
        }
    }

    /// <summary>
    /// Resolves the winner's name and starts the account lookup that ends in
    /// RewardUltimateWinnerServerRpc.
    /// </summary>
    private void ProcessUltimateWinnerAsync(NetworkObjectReference winnerObject)
    {
        if (!winnerObject.TryGet(out NetworkObject winner)) return;

        string username = winner.GetComponent<PlayerCore>().GetPlayerName();
        StartCoroutine(GetPlayerIDByUsername(winnerObject, username));

    }



    /// <summary>
    /// Requests the player record by name from the reward service, escaping the name and using an
    /// empty segment for null. A failed request is logged and ends the coroutine. A body that fails
    /// to parse, including one that deserializes to null, is caught and logged, so no reward is
    /// sent.
    /// </summary>
    public IEnumerator GetPlayerIDByUsername(NetworkObjectReference winner, string username)
    {
        string endpoint = $"{MoneyTransactionsManager.ApiBaseUrl}/api/Players/by-name/{Uri.EscapeDataString(username ?? string.Empty)}";

        using (UnityWebRequest request = UnityWebRequest.Get(endpoint))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Failed to retrieve PlayerID for {username}: {request.error}");
                yield break;
            }

            try
            {
                PlayerResponse player = JsonConvert.DeserializeObject<PlayerResponse>(request.downloadHandler.text);

                RewardUltimateWinnerServerRpc(winner, player.Id);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error parsing PlayerID response: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Pays the amount from GameManager.GetRewardMoney to the looked-up account id, and only if the
    /// winner object still resolves.
    /// </summary>
    [ServerRpc]
    private void RewardUltimateWinnerServerRpc(NetworkObjectReference winnerObject, int userID)
    {
        if (winnerObject.TryGet(out NetworkObject winner))
        {
            StartCoroutine(MoneyTransactionsManager.Instance.RewardCoroutine(userID, GameManager.Instance.GetRewardMoney()));
        }

    }

    /// <summary>
    /// Runs on every client: names the winner and shows the close button that leads back to the
    /// lobby.
    /// </summary>
    [ClientRpc]
    public void AwardFinalWinnerClientRpc(NetworkObjectReference winnerObject)
    {
        if (winnerObject.TryGet(out NetworkObject winner))
        {
            var player = winner.GetComponent<PlayerCore>();
            WinnerCardUI.text = $"{player.GetPlayerName()} is the winner!\n";
            CloseBtn.SetActive(true);
        }
        
    }

    /// <summary>
    /// The server despawns and destroys every spawned network object, shuts down and loads the
    /// Lobby scene. A client only shuts down its connection and stays in the current scene.
    /// </summary>
    public void GoToLobby()
    {
        if (NetworkManager.Singleton.IsServer)
        {
            // Despawn all networked objects
            foreach (var networkObject in FindObjectsOfType<NetworkObject>())
            {
                if (networkObject.IsSpawned)
                {
                    networkObject.Despawn(true);
                }
            }

            NetworkManager.Singleton.Shutdown();
            SceneManager.LoadScene("Lobby");
        }
        else
        {
            NetworkManager.Singleton.Shutdown();
        } 

    }

    // When the host chooses to leave the game
    [ServerRpc(RequireOwnership = false)]
    private void NotifyClientsBeforeShutdownServerRpc()
    {
        NotifyClientsBeforeShutdownClientRpc();
    }

    [ClientRpc]
    private void NotifyClientsBeforeShutdownClientRpc()
    {
        Debug.Log("Host is leaving! Disconnecting...");
        NetworkManager.Singleton.Shutdown();
    }

    /// <summary>
    /// Winners are taken out of BrokePlayers first because they were just paid. Every seat still
    /// listed is then removed from the table, and the list is emptied of them. The next hand is
    /// only scheduled while at least two seats remain.
    /// </summary>
    protected void PromoteWinners(List<PlayerCore> winners)
    {
        // Remove all winners from the BrokePlayers list
        BrokePlayers.RemoveAll(player => winners.Contains(player));

        // Remove non-winners from the game
        List<PlayerCore> playersToRemove = new List<PlayerCore>();

        foreach (var player in BrokePlayers)
        {
            if (!winners.Contains(player))
            {
                playersToRemove.Add(player);
            }
        }

        // Remove players from the game
        foreach (var player in playersToRemove)
        {
            RemovePlayer(player);
        }

        // Remove them from the BrokePlayers list to avoid repeated removal attempts
        BrokePlayers.RemoveAll(player => playersToRemove.Contains(player));


        if (AllPlayers.Count > 1)
        {
            StartCoroutine(WaitAndStartNextHand());
        }
    }

    /// <summary>
    /// Reveals live hands, then sends each live seat its share of the summed scores as a truncated
    /// percentage; scores 3 and 1 give 75 and 25. A single winner is named. A tie lists all names,
    /// and the trailing separator is trimmed to give "It's a tie between: A, B!".
    /// </summary>
    private void ShowWinners(List<PlayerCore> winners, Dictionary<PlayerCore, float> playerScores)
    {
        ShowCardsClientRpc();


        float totalScore = playerScores.Sum(kvp => kvp.Value);

        foreach (var player in GetActivePlayers())
        {
            int winPercentage = (int)((playerScores[player] / totalScore) * 100);
            player.networkPlayer.ShowWinPercentageClientRpc(winPercentage);

            if (winners.Contains(player) && (winners.Count <= 1))
            {
                string winningMessage = $"{player.networkPlayer.playerName.Value.Value} is the winner!\n";
                AnnounceWinnersClientRpc(winningMessage);
            }
        }

        // Handle tie scenario
        if (winners.Count > 1)
        {
            string winnerNames = "It's a tie between: ";
            foreach (var winner in winners)
            {
                string playerName = winner.networkPlayer.playerName.Value.Value;
                winnerNames += playerName + ", ";
            }

            winnerNames = winnerNames.TrimEnd(',', ' ');
            AnnounceWinnersClientRpc($"{winnerNames}!");
        }
    }

    [ClientRpc]
    private void AnnounceWinnersClientRpc(string announcement)
    {
        WinnerCardUI.text = announcement;
    }

    /// <summary>
    /// True only when exactly one seat has money above zero; zero such seats or several give false.
    /// </summary>
    private bool IsUltimateWinner(List<PlayerCore> players)
    {
        return players.Count(player => player.GetPlayerMoney() > 0) == 1;
    }

    // Remove a player AFTER he is broke
    public void RemovePlayer(PlayerCore player)
    {
        if (player == null) return;

        
        int removedPlayerIndex = AllPlayers.IndexOf(player);
        
        
        // Remove from lists
        AllPlayers.Remove(player);
        PlayedPlayers.Remove(player);

        // Adjust indices if the removed player was before the current indices
        if (removedPlayerIndex <= dealerIndex.Value)
        {
            dealerIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(dealerIndex.Value - 1)); // Rotate dealer to next active player
        }
        if (removedPlayerIndex <= smallBlindIndex.Value)
        {
            smallBlindIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(smallBlindIndex.Value - 1)); // Rotate small blind to next active player
        }
        if (removedPlayerIndex <= bigBlindIndex.Value)
        {
            bigBlindIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(bigBlindIndex.Value - 1)); // Rotate big blind to next active player
        }

        if (removedPlayerIndex <= currentPlayerIndex.Value)
        {
            currentPlayerIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(currentPlayerIndex.Value - 1)); // Update current player index
        }

        // Reassign roles if necessary
        if (player.isDealer || player.isSmallBlind || player.isBigBlind)
        {
            AssignRolesServerRpc();
        }
    }

    /// <summary>
    /// Despawns the referenced object for all peers; an unresolved reference is ignored.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void DespawnPlayerServerRpc(NetworkObjectReference playerObjectRef)
    {
        if (playerObjectRef.TryGet(out NetworkObject networkObject))
        {
            networkObject.Despawn();
        }
    }





    // Re-evaluate all player positions after a player folds
    [ServerRpc(RequireOwnership = false)]
    private void ReEvaluatePlayerPositionsServerRpc(int removedPlayerIndex)
    {
        if (ActivePlayersCount() == 1)
        {
            
            ForceShowdownServerRpc();
            return;
        }

        // Adjust indices if the removed player was before the current indices
        if (removedPlayerIndex <= dealerIndex.Value)
        {
            dealerIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(dealerIndex.Value - 1)); // Rotate dealer to next active player
        }
        if (removedPlayerIndex <= smallBlindIndex.Value)
        {
            smallBlindIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(smallBlindIndex.Value - 1)); // Rotate small blind to next active player
        }
        if (removedPlayerIndex <= bigBlindIndex.Value)
        {
            bigBlindIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(bigBlindIndex.Value - 1)); // Rotate big blind to next active player
        }

        if (removedPlayerIndex <= currentPlayerIndex.Value)
        {
            currentPlayerIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(currentPlayerIndex.Value - 1)); // Update current player index
        }

        ReAssignRolesServerRpc();      
    }

    /// <summary>
    /// Clears every role flag, then chains the roles: dealer is the next live seat after the old
    /// dealer, small blind the next after the dealer, big blind the next after the small blind, and
    /// the turn starts at the small blind. With two live seats, the big blind lands on the dealer
    /// seat. Each search must find a seat, because a null result gives index -1.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    protected void AssignRolesServerRpc()
    {
        foreach (var player in AllPlayers)
        {
            player.isDealer = player.isSmallBlind = player.isBigBlind = false;
        }

        dealerIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(dealerIndex.Value));
        AllPlayers[dealerIndex.Value].isDealer = true;

        
        smallBlindIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(dealerIndex.Value));
        AllPlayers[smallBlindIndex.Value].isSmallBlind = true;


        bigBlindIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(smallBlindIndex.Value)); 
        AllPlayers[bigBlindIndex.Value].isBigBlind = true;


        currentPlayerIndex.Value = smallBlindIndex.Value;
        VerifyCurrentPlayerServerRpc(AllPlayers[currentPlayerIndex.Value].GetComponent<NetworkObject>());
    }

    /// <summary>
    /// With a single seat, all indices go to 0, that seat becomes current and a showdown is forced.
    /// Otherwise each role moves from its own previous index rather than from the dealer; for
    /// example, dealer 0, small blind 1 and big blind 2 on four live seats become 1, 2 and 3.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    protected void ReAssignRolesServerRpc()
    {
        if (AllPlayers == null) return;

        if (AllPlayers.Count == 1)
        {
            currentPlayerIndex.Value = dealerIndex.Value = smallBlindIndex.Value = bigBlindIndex.Value = 0;

            SetAndSyncCurrentPlayer(AllPlayers[0]);


            GameManager.Instance.ForceShowDown();

            return;
        }


        foreach (var player in AllPlayers)
        {
            player.isDealer = player.isSmallBlind = player.isBigBlind = false;
        }

        dealerIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(dealerIndex.Value));
        AllPlayers[dealerIndex.Value].isDealer = true;

        smallBlindIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(smallBlindIndex.Value));
        AllPlayers[smallBlindIndex.Value].isSmallBlind = true;


        bigBlindIndex.Value = AllPlayers.IndexOf(GetNextActivePlayerAfterIndex(bigBlindIndex.Value));
        AllPlayers[bigBlindIndex.Value].isBigBlind = true;


        currentPlayerIndex.Value = smallBlindIndex.Value;
        var firstPlayer = AllPlayers[currentPlayerIndex.Value];
        var firstPlayerNetworkObject = firstPlayer.GetComponent<NetworkObject>();

        VerifyCurrentPlayerServerRpc(firstPlayerNetworkObject);
    }


    /// <summary>
    /// Zeroes the pot at once and waits 5 seconds so the result stays on screen. It then clears the
    /// hand flags, lets each seat check its stack and return, moves the turn on, resets round state
    /// and the UI and removes the community cards. Only after that are new hole cards dealt and
    /// synced and pre-flop set up.
    /// </summary>
    protected IEnumerator WaitAndStartNextHand()
    {
        PotAmount.Value = 0;

        yield return new WaitForSeconds(5f);
        // Cleared before MoveToNextPlayerServerRpc, because GetNextActivePlayerAfterIndex reads
        // this flag to decide whether one live seat forces a showdown.
        isWinnerDetermined.Value = false;
        ShowDownActive.Value = false;

        UpdatePotServerRpc();


        for (int i = 0; i < AllPlayers.Count; i++)
        {
            AllPlayers[i].CheckIfPlayerIsntBroke();
        }
        ProceedToReIncarnet(AllPlayers);

        MoveToNextPlayerServerRpc();
        ResetRoundClientRpc();
        CleanUIClientRpc();
        DestroyDeckCardsClientRpc();


        // Closes any turn still marked open from the previous hand so the new hand's first turn
        // starts clean.
        waitingForPlayerAction.Value = false;


        DealHoleCardsServerRpc();
        MultiplayerManager.Instance.SyncPlayerCardsServerRpc();
        SetupPreFlopServerRpc();
    }

    /// <summary>
    /// Calls ReIncarnet on each seat in the given list and hides the winning billboard for the seat
    /// at the same index in AllPlayers.
    /// </summary>
    private void ProceedToReIncarnet(List<PlayerCore> players)
    {
        for (int i = 0; i < players.Count; i++)
        {
            players[i].ReIncarnet();
            AllPlayers[i].networkPlayer.HideWinningBillboardClientRpc();
        }
    }



    /// <summary>
    /// Each receiving instance destroys its community card images and empties both card lists, so
    /// the next hand starts with no community cards there.
    /// </summary>
    [ClientRpc]
    public void DestroyDeckCardsClientRpc()
    {      
        foreach (GameObject obj in CommunityCardObjects)
        {
            Destroy(obj);
        }
        CommunityCardObjects.Clear();
        communityCards.Clear();
    }


    /// <summary>
    /// Like every action RPC below, this one ignores calls unless a turn is open and acts on
    /// GameManager's current player, not on the caller; RequireOwnership is false, so any client
    /// can send it. After the action it records the seat and closes the turn.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void PlayerAction_Bet_ServerRpc()
    {

        int currentBet;

        // The recorded bet is the player's current bet if it exceeds the big blind, otherwise the
        // big blind; with a big blind of 20, a bet of 15 records 20 and a bet of 50 records 50. It
        // is read before PlayerActions.Bet runs.
        if (GameManager.Instance.currentPlayer.GetCurrentBet() > bigBlind.Value)
        {
            currentBet = GameManager.Instance.currentPlayer.GetCurrentBet();
        }
        else
        {
            currentBet = bigBlind.Value; 
        }


        if (waitingForPlayerAction.Value)
        {
            PlayerActions.Instance.Bet(GameManager.Instance.currentPlayer);

            // The highest bet and tableBet only ever rise here.
            if (currentBet > currentHighestBet.Value)
            {
                currentHighestBet.Value = currentBet;
                tableBet = currentBet;
            }

            ProcessPlayerAction_ServerRpc(GameManager.Instance.currentPlayer.GetComponent<NetworkObject>());
            FinishPlayerAction();
        }
    }


    [ServerRpc(RequireOwnership = false)]
    public void PlayerAction_Fold_ServerRpc()
    {
        if (waitingForPlayerAction.Value)
        {
            PlayerActions.Instance.Fold(GameManager.Instance.currentPlayer);
            ProcessPlayerAction_ServerRpc(GameManager.Instance.currentPlayer.GetComponent<NetworkObject>());
            FinishPlayerAction();
        }
    }

    /// <summary>
    /// Called when a human's time runs out. If only one seat is live, a showdown is forced instead
    /// of a fold, and the turn flag is left set.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void Auto_Fold_ServerRpc()
    {

        if (waitingForPlayerAction.Value)
        {
            if (ActivePlayersCount() == 1)
            {
                ForceShowdownServerRpc();
                return;

            }

            PlayerActions.Instance.Fold(GameManager.Instance.currentPlayer);
            ProcessPlayerAction_ServerRpc(GameManager.Instance.currentPlayer.GetComponent<NetworkObject>());
            FinishPlayerAction();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayerAction_Double_ServerRpc()
    {
        if (waitingForPlayerAction.Value)
        {
            PlayerActions.Instance.Double(GameManager.Instance.currentPlayer);
            ProcessPlayerAction_ServerRpc(GameManager.Instance.currentPlayer.GetComponent<NetworkObject>());
            FinishPlayerAction();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayerAction_BetMin_ServerRpc()
    {
        if (waitingForPlayerAction.Value)
        {
            PlayerActions.Instance.BetMinimum(GameManager.Instance.currentPlayer);
            ProcessPlayerAction_ServerRpc(GameManager.Instance.currentPlayer.GetComponent<NetworkObject>());
            FinishPlayerAction();
        }
    }


    [ServerRpc(RequireOwnership = false)]
    public void PlayerAction_BetHalfPot_ServerRpc()
    {
        if (waitingForPlayerAction.Value)
        {
            PlayerActions.Instance.BetHalfPot(GameManager.Instance.currentPlayer);
            ProcessPlayerAction_ServerRpc(GameManager.Instance.currentPlayer.GetComponent<NetworkObject>());
            FinishPlayerAction();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayerAction_BetPot_ServerRpc()
    {
        if (waitingForPlayerAction.Value)
        {
            PlayerActions.Instance.BetPot(GameManager.Instance.currentPlayer);
            ProcessPlayerAction_ServerRpc(GameManager.Instance.currentPlayer.GetComponent<NetworkObject>());
            FinishPlayerAction();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayerAction_All_In_ServerRpc()
    {
        if (waitingForPlayerAction.Value)
        {
            PlayerActions.Instance.All_In(GameManager.Instance.currentPlayer);
            ProcessPlayerAction_ServerRpc(GameManager.Instance.currentPlayer.GetComponent<NetworkObject>());
            FinishPlayerAction();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayerAction_Call_ServerRpc()
    {
        if (waitingForPlayerAction.Value)
        {
            PlayerActions.Instance.Call(GameManager.Instance.currentPlayer);
            ProcessPlayerAction_ServerRpc(GameManager.Instance.currentPlayer.GetComponent<NetworkObject>());
            FinishPlayerAction();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayerAction_Check_ServerRpc()
    {
        if (waitingForPlayerAction.Value)
        {
            PlayerActions.Instance.Check(GameManager.Instance.currentPlayer);
            ProcessPlayerAction_ServerRpc(GameManager.Instance.currentPlayer.GetComponent<NetworkObject>());
            FinishPlayerAction();
        }
    }

    /// <summary>
    /// Also clears the flag in the repeat case where ProcessPlayerAction_ServerRpc did not, and
    /// hides the action screen on all clients.
    /// </summary>
    protected void FinishPlayerAction()
    {
        waitingForPlayerAction.Value = false;
        Multiplayer_UIManager.Instance.ToggleActionScreenClientRpc(false);
    }


    /// <summary>
    /// Reveals live hands and sets ShowDownActive so PokerRound stops taking turns; the coroutine
    /// then deals what is left and scores the hand.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void ForceShowdownServerRpc()
    {
        ShowCardsClientRpc();
        ShowDownActive.Value = true;
        StartCoroutine(ForceShowdownCoroutine());
    }

    /// <summary>
    /// Calls StartNextPhase until the phase reaches River, dealing one street per pass, then waits
    /// a second before scoring. DetermineWinnerServerRpc still requires five community cards and
    /// pays only once per hand.
    /// </summary>
    private IEnumerator ForceShowdownCoroutine()
    {
        // Reveal remaining community cards until the showdown
        while (currentPhase != GamePhase.River)
        {
            yield return StartCoroutine(StartNextPhase());
        }

        // Delay for drama/UI purposes
        yield return new WaitForSeconds(1f);

        // Determine the winner
        DetermineWinnerServerRpc();
    }


}
