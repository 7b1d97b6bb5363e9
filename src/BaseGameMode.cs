using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Services.Authentication;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Game engine for all sorts Game Modes
public class BaseGameMode : MonoBehaviour
{
    /// <summary>
    /// Street being played. StartNextPhase deals 3 cards when leaving PreFlop and 1 when leaving
    /// Flop or Turn, and resolves the hand when called on River.
    /// </summary>
    public enum GamePhase { PreFlop, Flop, Turn, River }
    [SerializeField] protected GameManager gameManager;

    /// <summary>
    /// Players who have acted since the last reset. A betting round ends when this count reaches
    /// the count of ActivePlayers.
    /// </summary>
    public List<PlayerCore> PlayedPlayers { get; protected set; }
    /// <summary>
    /// Players who folded this hand. ShowWinners leaves their scores out of the percentage total.
    /// </summary>
    public List<PlayerCore> FoldedPlayers { get; protected set; }
    /// <summary>
    /// Filled through MadeBroke. PromoteWinners drops any players who won and removes the rest from
    /// the table.
    /// </summary>
    public List<PlayerCore> BrokePlayers { get; protected set; }

    public GamePhase currentPhase;
    public Deck deck;

    public Chips ChipData;

    [SerializeField] protected GameObject playerPrefab; // Prefab to instantiate for each player
    public GameObject dealerButton;
    public int RewardAmount;

    public List<string> availableNames;

    public List<PlayerCore> AllPlayers; // All players in the game
    /// <summary>
    /// The dealer, blind and current-player indices below all point into this list, so its order is
    /// the seat order. Folding removes a player from it, and ResetPlayerLists rebuilds it from
    /// AllPlayers at each hand.
    /// </summary>
    public List<PlayerCore> ActivePlayers; // Players still in the game
    public PlayerCore BiggestSpender;


    public TextMeshProUGUI WinnerCardUI;

    /// <summary>
    /// SpawnPlayers clamps this to 2..6 and spawns that many minus humanPlayers as AI, so
    /// spawnPositions needs an entry for each of those seats after index 0.
    /// </summary>
    [SerializeField] private int totalPlayers = 3;
    [SerializeField] private int humanPlayers = 1;
    protected int smallBlindIndex;
    protected int bigBlindIndex;
    /// <summary>
    /// Before roles are assigned, this is wrapped one seat back at the start of each hand. With 3
    /// players the first dealer is therefore (4+3)%3 = 1.
    /// </summary>
    public int dealerIndex = 5;
    protected int currentPlayerIndex;

    public List<Card> communityCards = new();
    public Transform communityDeck;

    public int tableBet; // Highest bet placed on the table
    /// <summary>
    /// Only PlayerAction_Bet raises the two bet fields, and ResetRound zeroes both; SetupPreFlop
    /// zeroes only this one.
    /// </summary>
    public int currentHighestBet; // Highest bet placed in the current round
    protected List<GameObject> CommunityCardObjects = new();
    public int smallBlind = 10; // Initial small blind value
    public int bigBlind = 20;   // Initial big blind value
    protected bool showCards;
    protected bool waitingForPlayerAction;
    /// <summary>
    /// Community card N is placed at communityCardStartX + N * cardSpacing, so the five cards sit
    /// at x = -242, -122, -2, 118 and 238.
    /// </summary>
    protected float communityCardStartX = -242f;
    protected float cardSpacing = 120f;

    public TextMeshProUGUI handDescriptionUI;
    /// <summary>
    /// Chips in the middle. AddToPot and ReduceFromPot change it, DetermineWinnerForMainPot pays it
    /// out and zeroes it, and WaitAndStartNextHand zeroes it again.
    /// </summary>
    protected int PotAmount;
    public TextMeshProUGUI PotUI;
    /// <summary>
    /// Raised once for each community card as it is placed, on both the chosen-card and the random
    /// path.
    /// </summary>
    public static event System.Action<Card> OnCommunityCardDealt;

    [SerializeField] private ChipSystem chipSystem;

    /// <summary>
    /// Lets DetermineWinner pay a hand only once when more than one path reaches it.
    /// WaitAndStartNextHand clears it.
    /// </summary>
    [SerializeField] private bool isWinnerDetermined = false;
    /// <summary>
    /// ForceShowdown sets this. It ends PokerRound's action loop, so the remaining streets are
    /// dealt without betting, and it is cleared before the next hand.
    /// </summary>
    [SerializeField] private bool ShowDownActive = false;
    [SerializeField] private bool isDealingCards = false;
    [SerializeField] private int roundNumber = 0; // Counter for the current round
    [SerializeField] private TextMeshProUGUI roundNumberUI; // Display for the current round


    /// <summary>
    /// DealCommunityCard compares this with the favoured AI's current hand size. Random.Range(1, 5)
    /// gives 1 to 4 because the int overload excludes its upper bound.
    /// </summary>
    private int favoringTurn; // Turn at which AI should have a good hand
    private PlayerCore humanPlayer;
    private PlayerCore selectedAI;

    /// <summary>
    /// Must run before any dealing. It takes Deck and Chips from the manager's object, resets the
    /// player lists and round counter, then redraws the pot.
    /// </summary>
    public virtual void Initialize(GameManager gameManager)
    {
        this.gameManager = gameManager;
        deck = gameManager.GetComponent<Deck>(); // Get Deck from GameManager
        ChipData = gameManager.GetComponent<Chips>();


        InitializeGame();
        UpdatePot();

    }
    protected void InitializeGame()
    {
        AllPlayers = new List<PlayerCore>();
        BrokePlayers = new List<PlayerCore>();

        ActivePlayers = new List<PlayerCore>(AllPlayers);
        tableBet = 0;
        // Initialize ActivePlayers to contain all players

        roundNumber = 0;
        // The round label stays empty until DealHoleCards increments the counter and writes "Round
        // N".
        roundNumberUI.text = "";
    }
    protected void SpawnPlayers()
    {
        // With totalPlayers 3 and humanPlayers 1, two AI are spawned at spawn points 1 and 2.
        // Point 0 is kept for the human even when no human is spawned.
        int aiPlayerCount = Mathf.Clamp(totalPlayers, 2, 6) - humanPlayers; // Limit total players between 2 and 6

        if(humanPlayers > 0 && gameManager.spawnPositions.Length != 0)
        {
            // Spawn human player
            SpawnPlayer(gameManager.spawnPositions[0], false);
        }

        // Spawn AI players
        for (int i = 0; i < aiPlayerCount; i++)
        {
            SpawnPlayer(gameManager.spawnPositions[i + 1], true);
        }
    }
    /// <summary>
    /// Creates one seat under the given transform, names it, gives it 300 chips and a random
    /// portrait index, and appends it to AllPlayers. Seat order therefore follows the order of
    /// calls.
    /// </summary>
    protected GameObject SpawnPlayer(Transform spawnPosition, bool isAI)
    
    {
        // Instantiate player prefab as a child of the spawn position
        GameObject player = Instantiate(playerPrefab, spawnPosition.position, Quaternion.identity, spawnPosition);
        PlayerCore playerCore = player.GetComponent<PlayerCore>();
        playerCore.isAI = isAI;

        if (isAI)
        {
            // Assign random name for AI
            playerCore.normalPlayer.playerName = AssignRandomName();
            player.GetComponent<RectTransform>().localScale = Vector3.one;
        }
        else if (AuthenticationService.Instance.IsSignedIn)
        {
            // A signed-in human gets the stored username, or an empty string if none was saved.
            playerCore.normalPlayer.playerName = PrefsHelper.GetString("Username", "");
        }
        else
        {
            playerCore.normalPlayer.playerName = "Guest"; // Default name if not signed in
        }

        // Assign money and sprite
        playerCore.normalPlayer.playerMoney = 300;
        // The sprite list is copied first, so the removal inside AssignRandomSpriteIndex leaves
        // playerSprites as it was.
        playerCore.normalPlayer.playerImageIndex = AssignRandomSpriteIndex(new List<Sprite>(playerCore.playerSprites));
        player.name = playerCore.normalPlayer.playerName; // Set player name in hierarchy
        // Finalize setup

        AllPlayers.Add(playerCore);
        playerCore.InitializePlayer();
        return player;
    }
    /// <summary>
    /// Draws names without replacement, so each AI gets a distinct name while the list holds at
    /// least as many names as there are AI seats. The list shrinks for good with each call.
    /// </summary>
    protected string AssignRandomName()
    {
        // Get a random name from the list
        string randomName = availableNames[UnityEngine.Random.Range(0, availableNames.Count)];

        // Remove the name from the list to prevent repetition
        availableNames.Remove(randomName);

        return randomName; // Return the randomly selected and filtered name
    }
    /// <summary>
    /// Returns a random index into the list as passed in and removes that entry from it. On null or
    /// empty input it logs an error and returns -1.
    /// </summary>
    public static int AssignRandomSpriteIndex(List<Sprite> availableSprites)
    {
        if (availableSprites == null || availableSprites.Count == 0)
        {
            Debug.LogError("Available sprites list is null or empty!");
            return -1;
        }

        // Select a random sprite from the available list
        int randomIndex = UnityEngine.Random.Range(0, availableSprites.Count);

        // Remove the chosen sprite from the available list
        availableSprites.RemoveAt(randomIndex);

        return randomIndex; // Return the selected index
    }

    /// <summary>
    /// Deals the next street and then opens the next betting round; when called on River it only
    /// resolves the hand.
    /// </summary>
    public IEnumerator StartNextPhase()
    {
        // Guards against re-entry while cards are being animated; the flag is cleared after
        // StartRound, or before the River branch ends the hand.
        if (isDealingCards) yield break; // Prevent overlapping calls
        isDealingCards = true;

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
                break;
            case GamePhase.River:
                isDealingCards = false;
                DetermineWinner();
                yield break;
        }

        // The half-second pause after the last card comes before the new round starts taking
        // actions.
        yield return new WaitForSeconds(0.5f); // Small delay before the next phase

        StartRound(); // Start the next betting round
        isDealingCards = false;
    }

    /// <summary>
    /// Raises the pot and refreshes both the label and the chip display.
    /// </summary>
    public void AddToPot(int amount)
    {
        PotAmount += amount;
        UpdatePot();

        chipSystem.UpdateMoney(PotAmount, false);
    }
    public void ReduceFromPot(int amount)
    {
        PotAmount -= amount;
        UpdatePot();
        chipSystem.UpdateMoney(PotAmount, false);
    }
    protected void UpdatePot()
    {
        PotUI.text = $"Port: {PotAmount}";
        chipSystem.UpdateMoney(PotAmount, false);
    }
    /// <summary>
    /// Starts a hand: it counts and labels the round, shuffles, deals two cards to every seat, then
    /// hands off to SetupPreFlop, which starts the betting.
    /// </summary>
    public void DealHoleCards()
    {
        roundNumber++;
        roundNumberUI.text = $"Round {roundNumber}";
        deck.ShuffleDeck();

        // An AI is favoured in rounds 1 and 2, and in any later round where the bank balance is
        // not above 20 buy-ins. The chosen-card path in DealCommunityCard runs only while
        // roundNumber is at most 2, so in those later rounds only the starting hand is chosen.
        if (!WeHaveTheCapacity() || roundNumber <= 2)
        {
            humanPlayer = AllPlayers.FirstOrDefault(p => !p.isAI);

            // Ordering by random keys picks one AI at random. The result is null when there are no
            // AI seats, and then every seat is dealt normally below.
            selectedAI = AllPlayers
                .Where(p => p.isAI)
                .OrderBy(_ => Random.value)
                .FirstOrDefault();
            if(selectedAI != null)
            {
                favoringTurn = Random.Range(1, 5);
                // The two chosen starting cards are removed from the deck after being handed over,
                // so they cannot be dealt again in this hand.
                List<Card> cards = deck.GetBestStartingHand();
                selectedAI.ReceiveCard(cards[0], true);
                selectedAI.ReceiveCard(cards[1], true);

                deck.RemoveCards(cards);
            }

            
            foreach (var player in AllPlayers)
            {
                // Skip the previously chosen AI
                if (player != selectedAI)
                {
                    player.ReceiveCard(deck.DealCard(), player.isAI);
                    player.ReceiveCard(deck.DealCard(), player.isAI);
                }
            }
        }
        else
        {
            // Clearing the favoured AI here keeps a previous hand's choice from reaching
            // DealCommunityCard.
            selectedAI = null;
            foreach (var player in AllPlayers)
            {
                player.ReceiveCard(deck.DealCard(), player.isAI);
                player.ReceiveCard(deck.DealCard(), player.isAI);
            }
        }
        SetupPreFlop();
    }
    /// <summary>
    /// Places cards one at a time, 1.2 seconds apart, so the flop takes 3.6 seconds before the
    /// phase changes.
    /// </summary>
    protected IEnumerator DealCommunityCards(int numberOfCards)
    {
        for (int i = 0; i < numberOfCards; i++)
        {
            DealCommunityCard();
            yield return new WaitForSeconds(1.2f); // Adjust delay time as needed
        }
    }
    /// <summary>
    /// Picks the next community card, adds it to communityCards, draws it at the next slot and
    /// raises OnCommunityCardDealt.
    /// </summary>
    void DealCommunityCard()
    {
        if(roundNumber <= 2)
        {
            Card commonCard = null;

            if (selectedAI != null)
            {
                // Retrieve the current hand of AI players
                List<Card> targetHand = selectedAI.GetCurrentHand();
                // Example: with favoringTurn 3 and a hand count of 2, this card is random; once
                // the count reaches 3, the deck's chosen card is used.
                if (targetHand.Count >= favoringTurn)
                {
                    commonCard = deck.FindBestCommunityCard(targetHand, PokerHandEvaluator.GetHandStrength(targetHand).score);
                }
            }

            // Deal a random card if no AI favoring logic is applied
            if(commonCard == null)
                commonCard = deck.DealCard();


            communityCards.Add(commonCard);
            UpdateCommunityCardUI(commonCard, communityCards.Count - 1);
            OnCommunityCardDealt?.Invoke(commonCard);
        }
        else
        {
            Card card = deck.DealCard();
            communityCards.Add(card);
            UpdateCommunityCardUI(card, communityCards.Count - 1);
            OnCommunityCardDealt?.Invoke(card);
        }

    }
    /// <summary>
    /// True only when the bank balance is above 20 buy-ins. With a buy-in of 50, the balance must
    /// exceed 1000.
    /// </summary>
    private bool WeHaveTheCapacity()
    {
        if(MoneyTransactionsManager.Instance.GetBankBalance() > (DataManager.Instance.BuyInPrice * 20))
        {
            return true;
        }
        return false;
    }

    private void UpdateCommunityCardUI(Card card, int cardIndex)
    {
        // Builds a plain UI Image under communityDeck and records it in CommunityCardObjects, so
        // DestroyDeckCards can remove it at the end of the hand.
        GameObject cardObject = new GameObject("CommunityCard");
        cardObject.AddComponent<Image>().sprite = card.CardSprite;
        cardObject.transform.SetParent(communityDeck);
        CommunityCardObjects.Add(cardObject);

        RectTransform rectTransform;
        if (!cardObject.TryGetComponent(out rectTransform))
        {
            rectTransform = cardObject.AddComponent<RectTransform>();
        }
        rectTransform.anchoredPosition = Vector2.zero; // Center relative to Community_Cards
        rectTransform.localScale = new Vector3(1.1f, 1.3f, 1.3f);

        // Calculate horizontal position
        float xOffset = communityCardStartX + (cardIndex * cardSpacing);
        rectTransform.anchoredPosition = new Vector2(xOffset, 0);
    }
    /// <summary>
    /// Runs at the start of each hand. Players who folded last hand return because ActivePlayers is
    /// rebuilt from AllPlayers.
    /// </summary>
    protected void ResetPlayerLists()
    {
        ActivePlayers = new List<PlayerCore>(AllPlayers); // All players still in the game
        FoldedPlayers = new List<PlayerCore>(); // Players who folded
        PlayedPlayers = new List<PlayerCore>(); // Players who already performed an action
    }
    /// <summary>
    /// Null is ignored. Adding the same player twice leaves two entries, and the RemoveAll calls in
    /// PromoteWinners remove both.
    /// </summary>
    public void MadeBroke(PlayerCore player)
    {
        if(player != null)
        {
            BrokePlayers.Add(player);
        }
    }
    /// <summary>
    /// Resets the hand's betting state, rotates the dealer, assigns roles, clears every active
    /// seat's bet and starts the first betting round.
    /// </summary>
    public void SetupPreFlop()
    {
        // Reset action queue for each new betting round
        currentPhase = GamePhase.PreFlop;

        // Reset player lists for a new round
        ResetPlayerLists();

        currentHighestBet = 0;
        PlayerActions.Instance.ResetActions();

        // Assign small blind, big blind, and action PlayerCore
        dealerIndex = WrapPositionAmongAllPlayers(dealerIndex - 1);
        AssignRoles();

        // Action starts at the small blind. PokerRound also restarts from there when it moves to
        // the next street.
        currentPlayerIndex = smallBlindIndex;
        GameManager.Instance.currentPlayer = ActivePlayers[currentPlayerIndex];



        for (int i = 0; i < ActivePlayers.Count; i++)
        {
            ActivePlayers[i].SetCurrentBet(0);
            // Blinds may be posted automatically, but no active betting should happen
            ActivePlayers[i].normalPlayer.PostBlind(bigBlind);
        }

        // PreFlop only wraps PokerRound, so the first betting round runs the same loop as the
        // later streets.
        StartCoroutine(PreFlop());
    }
    /// <summary>
    /// Falls back to AllPlayers when ActivePlayers has not been built. All indices wrap by
    /// ActivePlayers.Count, so at least one active seat is needed.
    /// </summary>
    protected void AssignRoles()
    {
        if (ActivePlayers == null && AllPlayers != null)
        {
            ActivePlayers = AllPlayers;
        }

        // Clear all roles
        foreach (PlayerCore player in ActivePlayers)
        {
            player.isDealer = player.isSmallBlind = player.isBigBlind = false;
        }

        // Reassign Dealer, Small Blind, and Big Blind
        ActivePlayers[dealerIndex].isDealer = true;

        // Blinds are placed behind the dealer in list order, so with 3 players and dealer 0 the
        // small blind is (0-1+3)%3 = 2 and the big blind (0-2+3)%3 = 1.
        smallBlindIndex = WrapPositionAmongAllPlayers(dealerIndex - 1);
        ActivePlayers[smallBlindIndex].isSmallBlind = true;

        // With 2 players the big blind lands on the dealer: dealer 1 gives small blind 0 and big
        // blind (-1+2)%2 = 1.
        bigBlindIndex = WrapPositionAmongAllPlayers(dealerIndex - 2);
        ActivePlayers[bigBlindIndex].isBigBlind = true;

        currentPlayerIndex = smallBlindIndex;
        GameManager.Instance.currentPlayer = ActivePlayers[currentPlayerIndex];

        MoveDealerButton();
    } 
    /// <summary>
    /// Runs after a removal. It reapplies the role flags from the indices already shifted by
    /// ReEvaluatePlayerPositions without recomputing them, then moves the button.
    /// </summary>
    protected void ReAssignRoles()
    {
        if (ActivePlayers == null) return;

        // Clear all roles
        foreach (PlayerCore player in ActivePlayers)
        {
            player.isDealer = player.isSmallBlind = player.isBigBlind = false;
        }

        // Reassign Dealer, Small Blind, and Big Blind
        ActivePlayers[dealerIndex].isDealer = true;
        ActivePlayers[smallBlindIndex].isSmallBlind = true;
        ActivePlayers[bigBlindIndex].isBigBlind = true;

        // The current index was already moved past the removed seat, so the turn goes on from it.
        GameManager.Instance.currentPlayer = ActivePlayers[currentPlayerIndex];

        MoveDealerButton();
    }

    // Function to rotate indices in a circular manner
    public int WrapPositionAmongAllPlayers(int index)
    {
        // With index - 1 this moves one seat back: with 4 players, index 0 gives (0-1+4)%4 = 3.
        // Negative results are avoided only while index >= -Count.
        return (index + ActivePlayers.Count) % ActivePlayers.Count;
    }

    /// <summary>
    /// Reparents the dealer button under the dealer seat's anchor and centres it there.
    /// </summary>
    protected void MoveDealerButton()
    {
        // Get the current dealer player
        Transform dealerPosition = ActivePlayers[dealerIndex].FindButtonPosition();
        dealerButton.transform.SetParent(dealerPosition);
        dealerButton.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }
    /// <summary>
    /// Runs one betting round. While two or more seats remain, not everyone has acted and no
    /// showdown is forced, it runs PlayerAction for the current seat and advances after each
    /// finished action.
    /// </summary>
    IEnumerator PokerRound()
    {
        while (ActivePlayers.Count > 1 && PlayedPlayers.Count < ActivePlayers.Count && !ShowDownActive)
        {
            yield return StartCoroutine(PlayerAction(GameManager.Instance.currentPlayer));

            // ProcessPlayerAction and FinishPlayerAction clear waitingForPlayerAction. A seat with
            // no chips never sets it and asks for a showdown instead.
            if (!waitingForPlayerAction)
            {
                MoveToNextPlayer();
                GameManager.Instance.currentPlayer.UpdateMoneyUI();
            }
        }

        // When the round is complete and the hand goes on, actions are reset and play restarts
        // from the small blind before the next street is dealt; StartNextPhase itself starts the
        // following round.
        if (PlayedPlayers.Count == ActivePlayers.Count || ShowDownActive)
        {
            if (ActivePlayers.Count > 1 && currentPhase != GamePhase.River)
            {
                PlayerActions.Instance.ResetActions();
                PlayedPlayers.Clear();
                currentPlayerIndex = smallBlindIndex;
                GameManager.Instance.currentPlayer = ActivePlayers[currentPlayerIndex];
                yield return StartCoroutine(StartNextPhase());
                yield return new WaitForSeconds(1);
            }
            else
            {
                // With one seat left or on the river, the remaining streets are dealt until five
                // cards are out, and then a winner is chosen.
                if(communityCards.Count < 5)
                {
                    yield return StartCoroutine(StartNextPhase());
                    yield return new WaitForSeconds(1);
                }
                else
                    DetermineWinner();
            }
        }
        else
        {
            // Reached when the loop stopped because only one seat remained before everyone had
            // acted. That seat gets one more action, followed by a showdown check.
            yield return StartCoroutine(PlayerAction(GameManager.Instance.currentPlayer));
            if (!waitingForPlayerAction)
            {
                PlayerActions.Instance.CheckForShowdown();
                MoveToNextPlayer();
                GameManager.Instance.currentPlayer.UpdateMoneyUI();
            }
        }
    }
    protected IEnumerator PreFlop()
    {
        yield return StartCoroutine(PokerRound());
    }
    /// <summary>
    /// True only when every active seat holds less than one big blind, so with bigBlind 20 a seat
    /// with 19 chips counts. It is also true for an empty list.
    /// </summary>
    public bool AreAllPlayersBroke()
    {
        return ActivePlayers.All(player => player.normalPlayer.playerMoney < bigBlind);
    }
    private void SetNextAvailablePlayer()
    {
        if (currentPlayerIndex < 0 || currentPlayerIndex >= ActivePlayers.Count)
        {
            currentPlayerIndex = (currentPlayerIndex + 1) % ActivePlayers.Count;
        }

        GameManager.Instance.currentPlayer = ActivePlayers[currentPlayerIndex];
    }
    /// <summary>
    /// Gives a seat up to 8 seconds to act. AI seats wait a random time and then decide; humans get
    /// the action screen and are folded if time runs out.
    /// </summary>
    protected IEnumerator PlayerAction(PlayerCore player)
    {
        if(player.GetPlayerMoney() > 0)
        {
            float decisionTime = 8f; // Max time allowed for action
            player.progressBarImage.fillAmount = 1f;
            waitingForPlayerAction = true;

            yield return new WaitForSeconds(0.5f);
            Coroutine progressBarCoroutine = StartCoroutine(player.AnimateProgressBar(decisionTime));

            if (player.isAI)
            {
                // The float overload includes both ends, so the AI waits between 0.2 and 6
                // seconds.
                float aiDecisionTime = UnityEngine.Random.Range(0.2f, decisionTime - 2);
                yield return new WaitForSeconds(aiDecisionTime);

                player.StartAIDecision();

                ProcessPlayerAction(player);
            }
            else
            {
                SinglePlayer_UIManager.Instance.ToggleActionScreen(true);
                SinglePlayer_UIManager.Instance.BaseLogic.UpdateUI();

                // Wait while the player is still supposed to act and the progress bar time hasn't run out
                float elapsedTime = 0;
                // Polls once per frame. The PlayerAction_* handlers end the wait by clearing
                // waitingForPlayerAction.
                while (waitingForPlayerAction && elapsedTime < decisionTime)
                {
                    elapsedTime += Time.deltaTime;
                    yield return null;
                }

                // On timeout the human is folded so the round can continue.
                if (waitingForPlayerAction)
                {
                    PlayerActions.Instance.Fold(player);
                    ProcessPlayerAction(player);
                }

                SinglePlayer_UIManager.Instance.ToggleActionScreen(false);
            }

            if (progressBarCoroutine != null)
                StopCoroutine(progressBarCoroutine);

            player.progressBarImage.fillAmount = 0;
        }
        else
        {
            // A seat with no chips cannot act, so the manager is asked to force a showdown.
            GameManager.Instance.ForceShowDown();
            yield return null;
        }
    }
    /// <summary>
    /// Sorts a finished action. A player who folded leaves ActivePlayers at once and is recorded;
    /// anyone else counts toward PlayedPlayers. Either way the wait ends.
    /// </summary>
    public void ProcessPlayerAction(PlayerCore player)
    {
        if (player.normalPlayer.hasFolded)
        {
            EliminatePlayer(player);
            FoldedPlayers.Add(player);
        }
        else
        {
            PlayedPlayers.Add(player);
        }
        waitingForPlayerAction = false;
        player.ResetProgressBar();
    }
    /// <summary>
    /// Removing a seat shifts the later seats down by one, so the stored indices are corrected from
    /// the removed position.
    /// </summary>
    public void EliminatePlayer(PlayerCore player)
    {
        int foldedPlayerIndex = ActivePlayers.IndexOf(player);
        ActivePlayers.Remove(player);

        // Recalculate player indexes after removal
        ReEvaluatePlayerPositions(foldedPlayerIndex);
    }

    /// <summary>
    /// Steps one seat forward with wrap-around, so with 4 seats index 3 goes to (4+4)%4 = 0.
    /// </summary>
    protected void MoveToNextPlayer()
    {
        // Move to next player
        do
        {
            currentPlayerIndex = WrapPositionAmongAllPlayers(currentPlayerIndex + 1);
            GameManager.Instance.currentPlayer = ActivePlayers[currentPlayerIndex]; // Synchronize with GameManager
        } while (!ActivePlayers.Contains(GameManager.Instance.currentPlayer));
    }
    /// <summary>
    /// Opens a betting round on the new street: it runs a showdown check, clears the bets, then
    /// starts PokerRound.
    /// </summary>
    protected void StartRound()
    {
        PlayerActions.Instance.CheckForShowdown();

        ResetRound();

        StartCoroutine(PlayRound());
    }
    /// <summary>
    /// Zeroes both table bet values and lets each active seat clear its own per-round state.
    /// </summary>
    protected void ResetRound()
    {
        currentHighestBet = 0;
        tableBet = 0;
        foreach (var player in ActivePlayers)
        {
            player.ResetForNewRound();
        }
    }
    protected IEnumerator PlayRound()
    {
        yield return StartCoroutine(PokerRound());
    }
    /// <summary>
    /// The table bet is the larger of the player's current bet, read before PlayerActions.Bet runs,
    /// and the big blind. With bigBlind 20, a current bet of 15 records 20 and a bet of 50 records
    /// 50.
    /// </summary>
    public void PlayerAction_Bet()
    {
        int playerBet = GameManager.Instance.currentPlayer.GetCurrentBet();

        int bet;
        if (playerBet > bigBlind)
        {
            bet = playerBet;
        }
        else
        {
            bet = bigBlind;
        }

        // Each action handler does nothing unless PlayerAction is waiting on a seat, so presses
        // outside a turn are ignored.
        if (waitingForPlayerAction)
        {
            PlayerActions.Instance.Bet(GameManager.Instance.currentPlayer);

            if (bet > currentHighestBet)
            {
                currentHighestBet = bet;
                tableBet = bet;
            }

            ProcessPlayerAction(GameManager.Instance.currentPlayer);
            FinishPlayerAction();
        }
    }
    public void PlayerAction_Fold()
    {
        if (waitingForPlayerAction)
        {
            PlayerActions.Instance.Fold(GameManager.Instance.currentPlayer);
            ProcessPlayerAction(GameManager.Instance.currentPlayer);
            FinishPlayerAction();
        }
    }
    public void PlayerAction_Double()
    {
        if (waitingForPlayerAction)
        {
            PlayerActions.Instance.Double(GameManager.Instance.currentPlayer);
            ProcessPlayerAction(GameManager.Instance.currentPlayer);
            FinishPlayerAction();
        }
    }
    public void PlayerAction_BetMin()
    {
        if (waitingForPlayerAction)
        {
            PlayerActions.Instance.BetMinimum(GameManager.Instance.currentPlayer);
            ProcessPlayerAction(GameManager.Instance.currentPlayer);
            FinishPlayerAction();
        }
    }
    public void PlayerAction_BetHalfPot()
    {
        if (waitingForPlayerAction)
        {
            PlayerActions.Instance.BetHalfPot(GameManager.Instance.currentPlayer);
            ProcessPlayerAction(GameManager.Instance.currentPlayer);
            FinishPlayerAction();
        }
    }
    public void PlayerAction_BetPot()
    {
        if (waitingForPlayerAction)
        {
            PlayerActions.Instance.BetPot(GameManager.Instance.currentPlayer);
            ProcessPlayerAction(GameManager.Instance.currentPlayer);
            FinishPlayerAction();
        }
    }
    public void PlayerAction_All_In()
    {
        if (waitingForPlayerAction)
        {
            PlayerActions.Instance.All_In(GameManager.Instance.currentPlayer);
            ProcessPlayerAction(GameManager.Instance.currentPlayer);
            FinishPlayerAction();
        }
    }
    public void PlayerAction_Call()
    {
        if (waitingForPlayerAction)
        {
            PlayerActions.Instance.Call(GameManager.Instance.currentPlayer);
            ProcessPlayerAction(GameManager.Instance.currentPlayer);
            FinishPlayerAction();
        }
    }
    public void PlayerAction_Check()
    {
        if (waitingForPlayerAction)
        {
            PlayerActions.Instance.Check(GameManager.Instance.currentPlayer);
            ProcessPlayerAction(GameManager.Instance.currentPlayer);
            FinishPlayerAction();
        }
    }
    /// <summary>
    /// Closes the action screen. PlayerAction also stops the timer once its wait loop sees the flag
    /// cleared.
    /// </summary>
    protected void FinishPlayerAction()
    {
        waitingForPlayerAction = false;

        SinglePlayer_UIManager.Instance.ToggleActionScreen(false);
    }
    /// <summary>
    /// Reveals each seat's hand by copying the card sprites onto its card images, up to the number
    /// of images the seat has.
    /// </summary>
    protected void ShowCards()
    {
        foreach (var player in AllPlayers)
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
    /// <summary>
    /// Reveals all hands, stops further betting and deals the remaining streets.
    /// </summary>
    public void ForceShowdown()
    {
        ShowCards();
        ShowDownActive = true;

        StartCoroutine(ForceShowdownCoroutine());

    }

    private IEnumerator ForceShowdownCoroutine()
    {
        // Deals streets until River is reached, then waits a second and resolves the hand.
        while (currentPhase != GamePhase.River)
        {
            yield return StartCoroutine(StartNextPhase());
        }

        yield return new WaitForSeconds(1);
        DetermineWinner();
    }
    
    /// <summary>
    /// Resolves the hand only when five community cards are out, and only once per hand.
    /// </summary>
    public void DetermineWinner()
    {
        if (communityCards.Count == 5)
        {
            if (isWinnerDetermined) return;

            isWinnerDetermined = true;

            int potAmount = GetPotAmount();

            // The whole pot goes to ActivePlayers, from which ProcessPlayerAction has already
            // removed the folded seats.
            DetermineWinnerForMainPot(potAmount, ActivePlayers);
        }
    }
    protected void DetermineWinnerForMainPot(int potAmount, List<PlayerCore> eligiblePlayers)
    {
        // Folded seats are filtered out again. With no contenders left, the pot stays unpaid.
        var activePlayers = eligiblePlayers.Where(p => !p.normalPlayer.hasFolded).ToList();
        if (activePlayers.Count == 0) return;

        // Tracks the top score. A later equal score joins the winners instead of replacing them.
        float highestScore = 0;
        var winners = new List<PlayerCore>();
        var playerScores = new Dictionary<PlayerCore, float>();
        // STEP 1: Determine the highest scoring hand from the active players only
        foreach (var player in activePlayers)
        {
            List<Card> playerHand = new List<Card>(player.hand);
            playerHand.AddRange(communityCards);
            // The evaluator's score already ranks the best five cards; adding the card total of all
            // seven would let unused cards decide, so equal hands split and the better hand wins.
            var (bestHand, playerScore) = PokerHandEvaluator.GetHandStrength(playerHand);

            playerScores[player] = playerScore;

            if (playerScore > highestScore)
            {
                highestScore = playerScore;
                winners.Clear();
                winners.Add(player);
            }
            else if (playerScore == highestScore)
            {
                winners.Add(player);
            }

            // Every contender's billboard is shown and its hand description and score are stored,
            // whether it won or not.
            player.winningBillboard.SetActive(true);
            player.normalPlayer.playerHandDescription = bestHand;
            player.normalPlayer.playerHandStrength = playerScore;
        }

        // STEP 2: Split the pot among the winners
        int splitAmount = potAmount / winners.Count;
        foreach (var winner in winners)
        {
            winner.normalPlayer.playerMoney += splitAmount;
            winner.UpdateMoneyUI();
            winner.winningUI.text = $"+{splitAmount}";
        }

        // STEP 3: Reset the pot after distributing winnings
        PotAmount = 0;
        UpdatePot();

        // STEP 4: Display winner(s) and promote them
        ShowWinners(winners, playerScores);

        // These end checks run before PromoteWinners, so when either one fires, no next hand is
        // scheduled. A human at 0 chips is checked before a sole survivor.
        if (WasHumanKnockedOut(AllPlayers))
        {
            SpinAndGo.Instance.AnnounceSpinAndGoResults("You Lost!");
            return;
        }
        
        if (IsUltimateWinner(AllPlayers))
        {
            // With a split pot, the winner awarded here is the first one in ActivePlayers order.
            SpinAndGo.Instance.AwardSpinAndGoWinner(winners[0]);
            return;
        }

        PromoteWinners(winners);   
    }
    /// <summary>
    /// Only exactly zero counts as knocked out; a human with 5 chips left is still in.
    /// </summary>
    private bool WasHumanKnockedOut(List<PlayerCore> allPlayers)
    {
        // Check if any human player has 0 money
        return allPlayers.Any(player => !player.isAI && player.GetPlayerMoney() == 0);
    }
    private bool IsUltimateWinner(List<PlayerCore> players)
    {
        // Count active players with positive money using LINQ
        int activePlayersWithMoney = players.Count(player => player.GetPlayerMoney() > 0);

        // Return true if only one player has positive money
        return activePlayersWithMoney == 1;
    }
    /// <summary>
    /// Scores and splits the same way as the main-pot version, but it does not zero the pot, store
    /// hand descriptions or run the end-of-game checks, and it shows billboards only for winners.
    /// </summary>
    protected void DetermineWinnerForPot(int potAmount, List<PlayerCore> eligiblePlayers)
    {
        var activePlayers = eligiblePlayers.Where(p => !p.normalPlayer.hasFolded).ToList();
        if (activePlayers.Count == 0) return;

        float highestScore = 0;
        var winners = new List<PlayerCore>();
        var playerScores = new Dictionary<PlayerCore, float>();

        foreach (var player in activePlayers)
        {
            List<Card> playerHand = new List<Card>(player.hand);
            playerHand.AddRange(communityCards);
            float playerScore = PokerHandEvaluator.GetHandStrength(playerHand).score;

            playerScores[player] = playerScore;

            if (playerScore > highestScore)
            {
                highestScore = playerScore;
                winners.Clear();
                winners.Add(player);
            }
            else if (playerScore == highestScore)
            {
                winners.Add(player);
            }
        }

        int splitAmount = potAmount / winners.Count;
        foreach (var winner in winners)
        {
            winner.normalPlayer.playerMoney += splitAmount;
            winner.UpdateMoneyUI();
            winner.winningBillboard.SetActive(true);
            winner.winningUI.text = $"+{splitAmount}";
        }
        ShowWinners(winners, playerScores);
        PromoteWinners(winners);
    }
    /// <summary>
    /// Reveals the hands, writes each active seat's share of the summed scores as a percentage, and
    /// names the single winner or lists the tied ones.
    /// </summary>
    protected void ShowWinners(List<PlayerCore> winners, Dictionary<PlayerCore, float> playerScores)
    {
        ShowCards();

        float totalPoints = playerScores.Where(kvp => !FoldedPlayers.Contains(kvp.Key)).Sum(kvp => kvp.Value);

        foreach (var player in ActivePlayers)
        {
            // Example: scores of 300, 200 and 100 sum to 600, so after truncation the seats show
            // 50%, 33% and 16%.
            int percentage = (int)((playerScores[player] / totalPoints) * 100);
            player.winningUI.text = $"{percentage}%";

            if (winners.Contains(player) && winners.Count <= 1)
            {
                var playerName = player.normalPlayer.playerName;

                // A lone winner overwrites the label, while the tie branch below appends to
                // whatever the label holds; WaitAndStartNextHand empties it between hands.
                WinnerCardUI.text = $"{playerName} is the winner!\n";
            }
        }

        if (winners.Count > 1)
        {
            string tieMessage = "It's a tie between: ";
            foreach (var winner in winners)
            {
                var winnerName = winner.normalPlayer.playerName;

                tieMessage += $"{winnerName}, ";
            }
            // Strips the trailing ", " so two winners read "It's a tie between: A, B!".
            tieMessage = tieMessage.TrimEnd(',', ' ');
            WinnerCardUI.text += tieMessage + "!";
        }
    }
    /// <summary>
    /// Winners come off the broke list first. Every remaining broke player is then removed from the
    /// table before the next hand is scheduled.
    /// </summary>
    protected void PromoteWinners(List<PlayerCore> winners)
    {
        // Remove winners from the BrokePlayers list
        BrokePlayers.RemoveAll(player => winners.Contains(player));

        // Identify players who belong to BrokePlayers but are not winners
        List<PlayerCore> playersToRemove = new List<PlayerCore>();

        // Collected first so that RemovePlayer runs over a fixed set, after which the same players
        // are taken off BrokePlayers.
        foreach (PlayerCore player in BrokePlayers)
        {
            playersToRemove.Add(player); // Collect players for removal
        }

        // Remove each collected player from all lists
        foreach (PlayerCore player in playersToRemove)
        {
            RemovePlayer(player);
        }

        // Clear the BrokePlayers list after removal
        BrokePlayers.RemoveAll(player => playersToRemove.Contains(player));

        StartCoroutine(WaitAndStartNextHand());
    }
    public void GotoLobby()
    {
        SceneManager.LoadScene("Lobby");
    }
    /// <summary>
    /// Takes a seat off AllPlayers, ActivePlayers and PlayedPlayers, corrects the stored indices
    /// from its old ActivePlayers position, then destroys its object.
    /// </summary>
    public void RemovePlayer(PlayerCore player)
    {
        int removedPlayerIndex = ActivePlayers.IndexOf(player);

        // Remove the player from all relevant lists
        AllPlayers.Remove(player);
        ActivePlayers.Remove(player);
        PlayedPlayers.Remove(player);

        // Adjust roles and indices dynamically
        ReEvaluatePlayerPositions(removedPlayerIndex);


        Destroy(player.gameObject);
    }
    /// <summary>
    /// Each index at or after the removed seat steps back one with wrap-around, so the roles stay
    /// with the same players. Example: with 4 seats and dealer 2, removing seat 1 puts the dealer
    /// at 1 in the 3-seat list, and removing seat 2 itself passes the role to seat 1.
    /// </summary>
    private void ReEvaluatePlayerPositions(int removedPlayerIndex)
    {
        // Adjust Dealer Index
        if (removedPlayerIndex <= dealerIndex)
        {
            dealerIndex = WrapPositionAmongAllPlayers(dealerIndex - 1);
        }

        // Adjust Small Blind Index
        if (removedPlayerIndex <= smallBlindIndex)
        {
            smallBlindIndex = WrapPositionAmongAllPlayers(smallBlindIndex - 1);
        }

        // Adjust Big Blind Index
        if (removedPlayerIndex <= bigBlindIndex)
        {
            bigBlindIndex = WrapPositionAmongAllPlayers(bigBlindIndex - 1);
        }

        // Adjust Current Player Index
        if (removedPlayerIndex <= currentPlayerIndex)
        {
            currentPlayerIndex = WrapPositionAmongAllPlayers(currentPlayerIndex - 1);
        }

        // Reassign roles after adjusting indices
        ReAssignRoles();
    }
    /// <summary>
    /// Zeroes the pot, waits 10 seconds so the results can be read, then refreshes broke status,
    /// revives every seat, clears labels, flags and community cards, and deals the next hand.
    /// </summary>
    protected IEnumerator WaitAndStartNextHand()
    {
        PotAmount = 0;
        yield return new WaitForSeconds(10f); // Wait for 10 seconds

        UpdatePot();

        // Check if any players have no money left (broke)
        for (int i = 0; i < AllPlayers.Count; i++)
        {
            AllPlayers[i].CheckIfPlayerIsntBroke(); // Add broke players to the BrokePlayers list
        }

        ProceedToReIncarnet(AllPlayers);

        WinnerCardUI.text = "";
        handDescriptionUI.text = "";

        // Both flags must be cleared before dealing, or the next hand could not be resolved and
        // its betting would be skipped.
        isWinnerDetermined = false;
        ShowDownActive = false;

        DestroyDeckCards();
        ResetRound();

        waitingForPlayerAction = false;
        DealHoleCards();
    }

    /// <summary>
    /// Also hides each seat's billboard from the last showdown.
    /// </summary>
    private void ProceedToReIncarnet(List<PlayerCore> players)
    {
        for (int i = 0; i < players.Count; i++)
        {
            players[i].ReIncarnet();
            players[i].winningBillboard.SetActive(false);
        }
    }
    /// <summary>
    /// Removes the community card images and the card list together, so the next hand's cards start
    /// again at slot 0.
    /// </summary>
    public void DestroyDeckCards()
    {
        // Destroy each community card object
        foreach (var cardObject in CommunityCardObjects)
        {
            Destroy(cardObject);
        }

        // Clear the list of card objects and the community cards list
        CommunityCardObjects.Clear();
        communityCards.Clear();
    }
    public void UpdatePlayerMoneyUI()
    {
        GameManager.Instance.currentPlayer.UpdateMoneyUI();
    }
    /// <summary>
    /// DetermineWinner reads this to size the payout.
    /// </summary>
    public int GetPotAmount()
    {
        return PotAmount;
    }
}
