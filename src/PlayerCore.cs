/*
 * Drives one table seat. It fronts either a local Player component or a NetworkPlayer, shows the
 * seat's name, stack, avatar, action text and hole cards, and picks poker actions for computer
 * seats. Fold state, money and bet are read and written on whichever backend is present; network
 * writes go through server RPCs on NetworkPlayer. Some accessors choose the backend by activeMode
 * and others by whether networkPlayer is set. InitializePlayer must run before the UI methods,
 * because it sets activeMode from MultiplayerManager and fetches the matching component. An AI
 * turn runs from StartAIDecision into a pre-flop or post-flop routine, which scores the hand,
 * compares it with the difficulty's thresholds and calls PlayerActions, while the *_Eligible
 * predicates compare stack and bets with GameManager values to gate the action buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Player fetches this component through GetComponent in its own Awake, and game modes and
/// PlayerActions receive this component, not the backend, when they act on the seat.
/// </summary>
public class PlayerCore : MonoBehaviour
{
    /// <summary>
    /// Chooses the backend for the activeMode-based accessors. Awake and OnEnable use its
    /// serialized value, and InitializePlayer later overwrites it from MultiplayerManager.
    /// </summary>
    public PlayingMode activeMode;

    public Player normalPlayer;
    /// <summary>
    /// Methods that test this field for null, rather than activeMode, take the network path
    /// whenever it is set.
    /// </summary>
    public NetworkPlayer networkPlayer;

    public bool isAI;
    public bool isDealer;
    public bool isBigBlind;
    public bool isSmallBlind;

    public Sprite backCardSprite;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI ActionText;
    public TextMeshProUGUI moneyText;
    public Image playerImageUI;
    public GameObject winningBillboard;
    public TextMeshProUGUI winningUI;
    public Image progressBarImage;

    /// <summary>
    /// Every DarkenImageColor call replaces this with the Image found on playerImageUI's
    /// GameObject, so its Inspector value is lost at the first call.
    /// </summary>
    [SerializeField] private Image playerCardImage;

    public List<Sprite> playerSprites;

    /// <summary>
    /// Card data for the hole cards in the order dealt. playerCards holds the matching UI objects
    /// in the same order, and DestroyCards clears both lists together.
    /// </summary>
    public List<Card> hand = new List<Card>();
    public List<GameObject> playerCards = new List<GameObject>();
    public Transform handUI;

    /// <summary>
    /// Selects the entry of difficultyParameters that every AI decision of this seat uses.
    /// </summary>
    [SerializeField]
    private AIDifficulty aiDifficulty = AIDifficulty.Pro;

    /// <summary>
    /// Normal reads and writes the local Player backend, and Multiplayer reads and writes the
    /// NetworkPlayer backend.
    /// </summary>
    public enum PlayingMode
    {
        Normal,
        Multiplayer
    }
    public enum AIDifficulty
    {
        Easy,
        Medium,
        Hard,
        Pro
    }

    /// <summary>
    /// BluffFrequency is the chance, tested against UnityEngine.Random.value, that a decision is
    /// played as a bluff. AggressionFactor is the interpolation weight in CalculateRaiseAmount,
    /// where Mathf.Lerp clamps it to 0..1. After the flop it also scales the pot-odds bar as (1 +
    /// factor).
    /// </summary>
    [System.Serializable]
    public class AIParameters
    {
        public AIRanges PreFlopRanges;
        public AIRanges PostFlopRanges;
        public float BluffFrequency;
        public float AggressionFactor;
    }
    /// <summary>
    /// Thresholds on a 0..1 strength. Pre-flop decisions read RaiseThreshold when checking is
    /// possible, and otherwise ThreeBetThreshold and CallThreshold. FoldThreshold is read only
    /// after the flop.
    /// </summary>
    [System.Serializable]
    public class AIRanges
    {
        public float FoldThreshold;    // Below this, fold unless bluffing
        public float CallThreshold;     // Between Fold and Call, consider calls
        public float RaiseThreshold;    // Above Call, consider raises
        public float ThreeBetThreshold; // Very strong hands
    }
    /// <summary>
    /// Has an entry for each of the four difficulties, so the lookup in DelayedAIDecision always
    /// finds one. Post-flop thresholds are tested fold first. With the Pro entry, a strength of 0.7
    /// is below the 0.85 fold line and folds unless bluffing. A strength of 0.9 clears that line,
    /// stays under 0.95 and reaches the call branch because it exceeds 0.65.
    /// </summary>
    private Dictionary<AIDifficulty, AIParameters> difficultyParameters = new Dictionary<AIDifficulty, AIParameters>
{
    {
        AIDifficulty.Easy,  // Most tolerant to mistakes
        new AIParameters
        {
            PreFlopRanges = new AIRanges
            {
                FoldThreshold = 0.45f,     // Folds less often
                CallThreshold = 0.55f,     // Calls more liberally
                RaiseThreshold = 0.65f,    // Raises only with decent hands
                ThreeBetThreshold = 0.75f  // Maintains high threshold for 3-bets
            },
            PostFlopRanges = new AIRanges
            {
                FoldThreshold = 0.2f,      // Very unlikely to fold post-flop
                CallThreshold = 0.4f,      // Calls frequently to stay in hands
                RaiseThreshold = 0.6f,     // Raises for medium-strength hands
                ThreeBetThreshold = 0.8f   // Conservative in applying big raises
            },
            BluffFrequency = 0.1f,         // Minimal bluffing
            AggressionFactor = 0.5f        // Lower aggression resulting in more passive gameplay
        }
    },
    {
        AIDifficulty.Medium, // Adjusts slightly for growing decision-making skill
        new AIParameters
        {
            PreFlopRanges = new AIRanges
            {
                FoldThreshold = 0.52f,     // More selective folding
                CallThreshold = 0.62f,     // Medium risk tolerance
                RaiseThreshold = 0.72f,    // Balanced raising criteria
                ThreeBetThreshold = 0.82f  // Selective in big raises preflop
            },
            PostFlopRanges = new AIRanges
            {
                FoldThreshold = 0.3f,      // May fold if hand is weak with more info
                CallThreshold = 0.5f,      // Performs balanced calls
                RaiseThreshold = 0.7f,     // More aggressive with stronger hands
                ThreeBetThreshold = 0.85f  // Careful about raising big
            },
            BluffFrequency = 0.2f,         // Starts to introduce bluffs
            AggressionFactor = 1.0f        // Standard gameplay aggression setting
        }
    },
    {
        AIDifficulty.Hard,   // More precision in decisions
        new AIParameters
        {
            PreFlopRanges = new AIRanges
            {
                FoldThreshold = 0.58f,     // Folds when mathematically unfavorable
                CallThreshold = 0.68f,     // Calculated calls integrate odds/price
                RaiseThreshold = 0.78f,    // Advanced discernment for raises
                ThreeBetThreshold = 0.88f  // Strictly raises with clearly superior hands
            },
            PostFlopRanges = new AIRanges
            {
                FoldThreshold = 0.4f,      // More selective in continuing with less equity
                CallThreshold = 0.6f,      // Uses math to efficiently call
                RaiseThreshold = 0.75f,    // Raises with strong equity
                ThreeBetThreshold = 0.9f   // Carefully apply high pressure
            },
            BluffFrequency = 0.3f,         // Regular, strategic bluffs
            AggressionFactor = 1.5f        // More dynamic and responsive to opponent actions
        }
    },
    {
        AIDifficulty.Pro,    // Highest propriety and skill
        new AIParameters
        {
            PreFlopRanges = new AIRanges
            {
                FoldThreshold = 1f,     // Optimally selective about continuing
                CallThreshold = 0.72f,     // Uses EV calculations almost exclusively
                RaiseThreshold = 0.82f,    // Strictly strategic raises
                ThreeBetThreshold = 0.92f  // Only re-raises with very strong material
            },
            PostFlopRanges = new AIRanges
            {
                FoldThreshold = 0.85f,      // Expertly calculates when folding is optimal
                CallThreshold = 0.65f,     // Sophisticatedly adjusts calling range
                RaiseThreshold = 0.8f,     // Highly strategic use of raises to apply pressure
                ThreeBetThreshold = 0.95f  // Reserved yet effective valuation raises
            },
            BluffFrequency = 0.4f,         // Highly intelligent use of bluffing
            AggressionFactor = 2.0f        // Extreme dynamics within high-level play-style
        }
    }
};

    /// <summary>
    /// Fetches the backend by the serialized activeMode before InitializePlayer has set it.
    /// InitializePlayer fetches again once the real mode is known.
    /// </summary>
    private void Awake()
    {
        if (activeMode == PlayingMode.Normal)
        {
            normalPlayer = gameObject.GetComponent<Player>();
        }
        else if (activeMode == PlayingMode.Multiplayer)
        {
            networkPlayer = gameObject.GetComponent<NetworkPlayer>();
        }
    }
    public bool GetFoldStatus()
    {
        // In multiplayer the fold flag lives in a NetworkVariable, so this reads its replicated
        // Value.
        return activeMode == PlayingMode.Normal ? normalPlayer.hasFolded : networkPlayer.hasFolded.Value;
    }
    public void SetFoldStatus(bool status)
    {
        if (activeMode == PlayingMode.Normal)
        {
            normalPlayer.hasFolded = status;
        }
        else
        {
            // Network seats change the flag through a server RPC instead of writing the
            // NetworkVariable here.
            networkPlayer.SetFoldStatusServerRpc(status);
        }
    }

    /// <summary>
    /// Subscription depends on activeMode at enable time; OnDisable must unsubscribe from the same
    /// event, so changing activeMode in between leaves a handler attached to the other event.
    /// </summary>
    private void OnEnable()
    {
        if (activeMode == PlayingMode.Normal)
        {
            BaseGameMode.OnCommunityCardDealt += AcknowledgeCommunityCard;
        }
        else
        {
            NetworkedGameMode.OnNetworkCommunityCardDealt += AcknowledgeCommunityCard;
        }
    }
    private void OnDisable()
    {
        if (activeMode == PlayingMode.Normal)
        {
            BaseGameMode.OnCommunityCardDealt -= AcknowledgeCommunityCard;
        }
        else
        {
            NetworkedGameMode.OnNetworkCommunityCardDealt -= AcknowledgeCommunityCard;
        }
    }
    /// <summary>
    /// Needs MultiplayerManager.Instance and every UI reference assigned. It fixes activeMode and
    /// the backend component that the later accessors read.
    /// </summary>
    public void InitializePlayer()
    {
        if (MultiplayerManager.Instance.activeGameMode == MultiplayerGameMode.Normal)
        {
            activeMode = PlayingMode.Normal;
            normalPlayer = GetComponent<Player>();
        }
        else
        {
            activeMode = PlayingMode.Multiplayer;
            networkPlayer = GetComponent<NetworkPlayer>();
        }

        nameText.text = (activeMode == PlayingMode.Normal) ? normalPlayer.playerName : networkPlayer.playerName.Value.Value;

        ActionText.text = "";

        moneyText.text = GetPlayerMoney().ToString();

        AssignPlayerSprite(activeMode, playerSprites, playerImageUI);
        
        winningBillboard.SetActive(false);
        winningUI.text = "";

        FindButtonPosition();
    }
    /// <summary>
    /// Reads the stored avatar index. When it falls outside the sprite list, a random index is
    /// drawn from a copy of the list and written back to the backend, so later reads see the same
    /// avatar. The list must hold at least one sprite: with an empty list no index is in range and
    /// the loop below never ends.
    /// </summary>
    private void AssignPlayerSprite(PlayingMode activeMode, List<Sprite> playerSprites, Image playerImageUI)
    {
        int index = (activeMode == PlayingMode.Normal) ? normalPlayer.playerImageIndex : networkPlayer.playerImageIndex.Value;

        if (index < 0 || index >= playerSprites.Count)
        {
            index = BaseGameMode.AssignRandomSpriteIndex(new List<Sprite>(playerSprites));
            if (activeMode == PlayingMode.Normal)
            {
                normalPlayer.playerImageIndex = index;
            }
            else
            {
                networkPlayer.playerImageIndex.Value = index;
            }
        }

        // Repeats the draw until the index falls inside the list, which covers a draw that itself
        // returns an out-of-range value.
        do
        {
            if (index < 0 || index >= playerSprites.Count)
            {
                index = BaseGameMode.AssignRandomSpriteIndex(new List<Sprite>(playerSprites));
            }
        } while (index < 0 || index >= playerSprites.Count);

        playerImageUI.sprite = playerSprites[index];
    }

    /// <summary>
    /// Chooses the backend by whether networkPlayer is set, not by activeMode. The three bet
    /// setters below do the same.
    /// </summary>
    public int GetCurrentBet()
    {
        if (networkPlayer != null)
        {
            return networkPlayer.currentBet.Value;
        }
        else
        {
            return normalPlayer.currentBet;
        }
    }

    public void SetCurrentBet(int newValue)
    {
        if (networkPlayer != null)
        {
            // The server changes the bet through an RPC, and this side reads the result back from
            // the currentBet NetworkVariable.
            networkPlayer.SetPlayerBetServerRpc(newValue);
        }
        else
        {
            normalPlayer.currentBet = newValue;
        }
    }

    public void IncreaseCurrentBet(int value)
    {
        if (networkPlayer != null)
        {
            networkPlayer.IncreasePlayerBetServerRpc(value);
        }
        else
        {
            normalPlayer.currentBet += value;
        }
    }

    public void DecreaseCurrentBet(int value)
    {
        if (networkPlayer != null)
        {
            networkPlayer.DecreasePlayerBetServerRpc(value);
        }
        else
        {
            normalPlayer.currentBet -= value;
        }
    }

    /// <summary>
    /// Acts only for network seats. The avatar index is used as given, so an index outside
    /// playerSprites throws ArgumentOutOfRangeException, whereas AssignPlayerSprite redraws. The
    /// action text is left unchanged.
    /// </summary>
    public void SetNetworkPlayerUI(string updatedPlayerName, int updatedPlayerMoney, int playerAvatarIndex)
    {
        if (networkPlayer != null)
        {
            nameText.text = updatedPlayerName;

            moneyText.text = updatedPlayerMoney.ToString();

            playerImageUI.sprite = playerSprites[playerAvatarIndex];

            winningBillboard.SetActive(false);
        }
    }
    /// <summary>
    /// The network name is turned into a string with ToString here, while InitializePlayer reads it
    /// through a second Value.
    /// </summary>
    public string GetPlayerName()
    {
        return activeMode == PlayingMode.Normal ? normalPlayer.playerName : networkPlayer.playerName.Value.ToString();
    }
    public int GetPlayerMoney()
    {
        return activeMode == PlayingMode.Normal ? normalPlayer.playerMoney : networkPlayer.playerMoney.Value;
    }

    /// <summary>
    /// Same routing as the fold setter: a direct field write locally, a server RPC in multiplayer.
    /// </summary>
    public void SetPlayerMoney(int newValue)
    {
        if (activeMode == PlayingMode.Normal)
        {
            normalPlayer.playerMoney = newValue;
        }
        else
        {
            networkPlayer.SetPlayerMoneyServerRpc(newValue);
        }
    }

    public void IncreasePlayerMoney(int value)
    {
        if (activeMode == PlayingMode.Normal)
        {
            normalPlayer.playerMoney += value;
        }
        else
        {
            networkPlayer.IncreasePlayerMoneyServerRpc(value);
        }
    }

    /// <summary>
    /// No lower bound is applied here, so a local stack goes negative if the value exceeds it.
    /// </summary>
    public void DecreasePlayerMoney(int value)
    {
        if (activeMode == PlayingMode.Normal)
        {
            normalPlayer.playerMoney -= value;
        }
        else
        {
            networkPlayer.DecreasePlayerMoneyServerRpc(value);
        }
    }
    /// <summary>
    /// With showCardBack the UI shows the back sprite, but the real card still goes into hand, so
    /// hand notation and evaluation use it.
    /// </summary>
    public void ReceiveCard(Card card, bool showCardBack = false)
    {
        hand.Add(card);
        UpdateHandUI(card, showCardBack);
    }

    /// <summary>
    /// Destroy removes the objects at the end of the frame, while both lists are emptied at once,
    /// so neither list keeps references to them.
    /// </summary>
    public void DestroyCards()
    {
        foreach (GameObject playerCard in playerCards)
        {

            Destroy(playerCard);
        }

        hand.Clear();
        playerCards.Clear();
    }
    /// <summary>
    /// Returns the seat to a clean state for a new hand: not folded, normal colour, no cards, zero
    /// hand strength and an empty description. The bet is reset separately by ResetForNewRound.
    /// </summary>
    public void ReIncarnet()
    {
        SetFoldStatus(false);
        DarkenImageColor(false);
        DestroyCards();
        if (networkPlayer != null) 
        { 
            networkPlayer.playerHandStrength = 0;
            networkPlayer.playerHandDescription = "";
            // Network seats clear the fields and then call UpdateHandStrengthClientRpc. Local
            // seats call UpdateHandStrength, which rescores only the first seat in AllPlayers.
            networkPlayer.UpdateHandStrengthClientRpc();
        }
        else
        {
            normalPlayer.playerHandStrength = 0;
            normalPlayer.playerHandDescription = "";
            UpdateHandStrength();
        }    
        
        playerCards.Clear();
    }

    /// <summary>
    /// Only the bet is cleared. Fold state, cards and hand strength stay until ReIncarnet.
    /// </summary>
    public void ResetForNewRound()
    {
        SetCurrentBet(0);
    }

    /// <summary>
    /// Builds a bare UI Image at runtime for each dealt card, parents it to handUI and records it
    /// in playerCards so that PositionCards and DestroyCards can reach it.
    /// </summary>
    private void UpdateHandUI(Card card, bool showCardBack)
    {
        GameObject cardObject = new GameObject("Card");
        Image cardImage = cardObject.AddComponent<Image>(); 
        cardImage.sprite = showCardBack ? backCardSprite : card.CardSprite;

        cardObject.transform.SetParent(handUI);
        playerCards.Add(cardObject);

        PositionCards();
    }
    /// <summary>
    /// In multiplayer only the server instance changes the text: it updates its own UI and sends
    /// the same string out with a ClientRpc. On a client that is not the server the call does
    /// nothing. Local seats update directly.
    /// </summary>
    public void ToggleActionText(string action)
    {
        if(networkPlayer != null)
        { 
            if(networkPlayer.IsServer)
            {
                UpdateActionText(action);
                networkPlayer.UpdateActionTextClientRpc(action);
            }
        }
        else
        {
            UpdateActionText(action);
        }
    }
    /// <summary>
    /// The backend's HasPerformedAction flag decides whether the action text or the name label is
    /// visible. Each call starts its own one-second revert, so when two calls come within a second,
    /// the first timer clears the second text early.
    /// </summary>
    public void UpdateActionText(string action)
    {
        ActionText.text = action;
        ActionText.gameObject.SetActive(HasPlayerPerformedAction());
        nameText.gameObject.SetActive(!HasPlayerPerformedAction());
        StartCoroutine(RevertUIAfterDelay(1f));
    }
    /// <summary>
    /// Card positions are fixed offsets inside handUI. The first card is placed when it is the only
    /// one, and the second when the count reaches two; a third card gets no position here. Every
    /// card is scaled to 0.9 width.
    /// </summary>
    private void PositionCards()
    {
        if (playerCards.Count == 1)
        {
            playerCards[0].GetComponent<RectTransform>().anchoredPosition = new Vector2(-45.8f, 35f);
        }
        else if (playerCards.Count == 2)
        {
            playerCards[1].GetComponent<RectTransform>().anchoredPosition = new Vector2(52.6f, 35f);
        }

        foreach (GameObject playerCard in playerCards)
        {
            playerCard.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 1f, 1f);
        }
    }
    public void CheckIfPlayerIsntBroke()
    {

        // A stack equal to the big blind also counts as broke, e.g. 20 chips with a 20 big blind
        // marks the seat broke; it is removed at the next PromoteWinners unless it wins that hand.
        if (GetPlayerMoney() <= GameManager.Instance.GetBigBlind())
        {
            // Local play reports the seat to activeGameMode, and multiplayer reports it to
            // networkedGameMode.
            if (activeMode == PlayingMode.Normal)
            {
                GameManager.Instance.activeGameMode.MadeBroke(this);
            }
            else
            {
                GameManager.Instance.networkedGameMode.MadeBroke(this);
            }
        }
    }

    /// <summary>
    /// Greys the avatar when the argument is true and restores white when it is false. The hex
    /// colour is parsed on every call, and only a malformed string fails the parse, which is then
    /// logged.
    /// </summary>
    public void DarkenImageColor(bool status)
    {
        // playerImageUI is itself an Image, so this lookup on its GameObject always finds one. The
        // unchecked write in the false branch therefore cannot hit null while playerImageUI is
        // set.
        playerCardImage = playerImageUI.GetComponent<Image>();
        if (status)
        {
            if (ColorUtility.TryParseHtmlString("#5E5E5E", out Color newColor))
            {
                playerImageUI.color = newColor;

                if (playerCardImage != null)
                {
                    playerCardImage.color = newColor;
                }
            }
            else
            {
                Debug.LogError("Invalid color string");
            }
        }
        else
        {
            playerImageUI.color = Color.white;
            playerCardImage.color = Color.white;
        }
    }
    /// <summary>
    /// Refreshes the stack label from the active backend. Player.PostBlind calls it after moving
    /// chips to the pot.
    /// </summary>
    public void UpdateMoneyUI()
    {
        moneyText.text = GetPlayerMoney().ToString();
    }
    /// <summary>
    /// After the delay, clears the text and reverses the visibility that UpdateActionText set: the
    /// label shown there is hidden here, and the other label is shown.
    /// </summary>
    IEnumerator RevertUIAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        ActionText.text = "";

        ActionText.gameObject.SetActive(!HasPlayerPerformedAction());
        nameText.gameObject.SetActive(HasPlayerPerformedAction());
    }
    private bool HasPlayerPerformedAction()
    {
        return activeMode == PlayingMode.Normal ? normalPlayer.HasPerformedAction : networkPlayer.HasPerformedAction.Value;
    }
    /// <summary>
    /// Looks for a sibling named Button_Position under the same parent and returns null when there
    /// is none. A seat without a parent throws NullReferenceException at the lookup.
    /// </summary>
    public Transform FindButtonPosition()
    {
        Transform buttonPosition = transform.parent.Find("Button_Position");

        if (buttonPosition != null)
        {
            return buttonPosition;
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Pre-flop strength comes only from the two-card notation looked up in
    /// AdvancedPokerHandEvaluator's chart, never from the board.
    /// </summary>
    private float GetPreFlopEquity()
    {
        string handNotation = GetHandNotation();
        return AdvancedPokerHandEvaluator.Instance.GetDetailedEquityFromChart(handNotation);
    }

    /// <summary>
    /// Needs at least two cards in hand, or the indexing below throws. With more cards, only the
    /// two highest ranks are used. The ordering and the digit strings follow the Rank enum's
    /// underlying values, so an Ace and a King of the same suit give "AKs".
    /// </summary>
    private string GetHandNotation()
    {
        // Sort hand by rank in descending order
        var sortedHand = hand.OrderByDescending(card => card.Rank).ToList();

        // Convert cards to notation (A, K, Q, J, T, or number)
        string highCard = GetCardNotation(sortedHand[0]);
        string lowCard = GetCardNotation(sortedHand[1]);

        // Check if pair
        if (sortedHand[0].Rank == sortedHand[1].Rank)
        {
            return highCard + lowCard; // e.g., "AA"
        }

        // Determine if suited
        string suited = sortedHand[0].Suit == sortedHand[1].Suit ? "s" : "o";

        return highCard + lowCard + suited; // e.g., "AKs" or "AKo"
    }

    /// <summary>
    /// Ace down to Ten map to single letters, and every other rank prints its enum's integer value.
    /// </summary>
    private string GetCardNotation(Card card)
    {
        switch (card.Rank)
        {
            case Rank.Ace: return "A";
            case Rank.King: return "K";
            case Rank.Queen: return "Q";
            case Rank.Jack: return "J";
            case Rank.Ten: return "T";
            default: return ((int)card.Rank).ToString();
        }
    }
    /// <summary>
    /// DelayedAIDecision yields nothing before it decides, so the chosen action is taken
    /// synchronously inside this StartCoroutine call.
    /// </summary>
    public void StartAIDecision()
    {
        StartCoroutine(DelayedAIDecision());
    }
    private IEnumerator DelayedAIDecision()
    {
        // A folded seat takes no action.
        if (activeMode == PlayingMode.Normal ? normalPlayer.hasFolded : networkPlayer.hasFolded.Value)
        {
            yield break;
        }
        var currentParameters = difficultyParameters[aiDifficulty];

        // The phase is read from activeGameMode in either playing mode.
        if (GameManager.Instance.activeGameMode.currentPhase == BaseGameMode.GamePhase.PreFlop)
        {
            MakePreFlopDecision(currentParameters);
        }
        else
        {
            MakePostFlopDecision(currentParameters);
        }
        yield break;
    }
    /// <summary>
    /// Folds at once when the highest bet exceeds the whole stack, so the equity path below runs
    /// only with a stack at least as large as the highest bet. Example for Medium with checking
    /// allowed: equity 0.8 is above the 0.72 raise line and raises, while 0.6 without a bluff
    /// checks.
    /// </summary>
    private void MakePreFlopDecision(AIParameters parameters)
    {
        // Handle bets exceeding player's money
        if(GameManager.Instance.GetCurrentHighestBet() > GetPlayerMoney())
        {
            PlayerActions.Instance.Fold(this);
            return;
        }

        // Get hand strength (0-1 scale)
        float handStrength = GetPreFlopEquity();
        var ranges = parameters.PreFlopRanges;

        // Decide if should bluff
        bool shouldBluff = UnityEngine.Random.value < parameters.BluffFrequency;
        
        if (CheckButton_Eligible())
        {
            if (handStrength > ranges.RaiseThreshold || shouldBluff)
            {
                int raiseAmount = CalculateRaiseAmount(parameters.AggressionFactor);

                // If the raise amount does not exceed the current bet, call instead
                if (raiseAmount <= GameManager.Instance.GetCurrentHighestBet())
                {
                    PlayerActions.Instance.Call(this);
                }
                else
                {
                    PlayerActions.Instance.Raise(this, raiseAmount);
                }
            }
            else
            {
                PlayerActions.Instance.Check(this);
            }
            return;
        }

        // Then handle regular betting options
        MakeDecisionBasedOnEquity(handStrength, ranges, parameters, shouldBluff);        
    }
    /// <summary>
    /// Post-flop strength is the value stored on the backend by the hand-strength updates; it is
    /// not recomputed here. ReIncarnet resets it to 0.
    /// </summary>
    private float GetPlayerStrength()
    {
        if(networkPlayer != null)
        {
            return networkPlayer.playerHandStrength;
        }
        else
        {
            return normalPlayer.playerHandStrength;
        }
    }
    private string GetPlayerDescription()
    { 
        if (networkPlayer != null)
        {
            return networkPlayer.playerHandDescription;
        }
        else
        {
            return normalPlayer.playerHandDescription;
        }
    }

    /// <summary>
    /// Unlike the pre-flop path, there is no early fold when the highest bet exceeds the stack; the
    /// equity path deals with that case.
    /// </summary>
    private void MakePostFlopDecision(AIParameters parameters)
    {
        var ranges = parameters.PostFlopRanges;
        bool shouldBluff = UnityEngine.Random.value < parameters.BluffFrequency;

        if(CheckButton_Eligible())
        {
            if (GetPlayerStrength() > ranges.RaiseThreshold || shouldBluff)
            {
                int raiseAmount = CalculateRaiseAmount(parameters.AggressionFactor);
                if (raiseAmount <= GameManager.Instance.GetCurrentHighestBet())
                {
                    PlayerActions.Instance.Call(this);
                }
                else
                {
                    PlayerActions.Instance.Raise(this, raiseAmount);
                }
            }
            else
            {
                PlayerActions.Instance.Check(this);
            }
            return;
        }
        MakeDecisionBasedOnEquity(GetPlayerStrength(), ranges, parameters, shouldBluff);
    }
    /// <summary>
    /// Pre-flop, a strength above ThreeBetThreshold or a bluff raises, a strength above
    /// CallThreshold calls, and anything weaker checks or calls, so this branch never folds.
    /// </summary>
    private void MakeDecisionBasedOnEquity(float equity, AIRanges ranges, AIParameters parameters, bool shouldBluff)
    {
        // Preflop needs different decision making than postflop
        if (GameManager.Instance.activeGameMode.currentPhase == BaseGameMode.GamePhase.PreFlop)
        {
            if (equity > ranges.ThreeBetThreshold || shouldBluff)
            {
                int raiseAmount = CalculateRaiseAmount(parameters.AggressionFactor);
                if (raiseAmount <= GameManager.Instance.GetCurrentHighestBet())
                {
                    PlayerActions.Instance.Call(this);
                }
                else
                {
                    PlayerActions.Instance.Raise(this, raiseAmount);
                }
            }
            else if (equity > ranges.CallThreshold)
            {
                if(GetPlayerMoney() > GameManager.Instance.GetCurrentHighestBet())
                {
                    PlayerActions.Instance.Call(this);
                }
                else
                {
                    // Reached pre-flop only when the stack equals the highest bet, because
                    // MakePreFlopDecision folds any smaller stack. The raise is then for that same
                    // amount, which is the whole stack.
                    PlayerActions.Instance.Raise(this, GameManager.Instance.GetCurrentHighestBet());
                }
            }
            else
            {
                // Check if this is possible i.e. when its a big blind option preflop
                if (CheckButton_Eligible())
                {
                    PlayerActions.Instance.Check(this);
                }
                else
                {
                    PlayerActions.Instance.Call(this);
                }
            }
        }
        else
        {
            // Aggression raises the pot-odds bar. Example: a highest bet of 40, an own bet of 0
            // and a pot of 60 give 40/100 = 0.4. With Medium's factor 1.0 the bar is 0.8, so a
            // 0.55 strength fails this test and continues only through Medium's 0.5 CallThreshold,
            // which it clears.
            float potOdds = CalculatePotOdds() * (1 + parameters.AggressionFactor);

            // The tests run in the order fold, raise, call, so a bluff skips the fold and always
            // takes the raise branch.
            if (equity < ranges.FoldThreshold && !shouldBluff)
            {
                PlayerActions.Instance.Fold(this);
            }
            else if (equity > ranges.ThreeBetThreshold || shouldBluff)
            {
                int raiseAmount = CalculateRaiseAmount(parameters.AggressionFactor);
                if (raiseAmount <= GameManager.Instance.GetCurrentHighestBet())
                {
                    PlayerActions.Instance.Call(this);
                }
                else
                {
                    PlayerActions.Instance.Raise(this, raiseAmount);
                }
            }
            else if (equity > ranges.CallThreshold || equity > potOdds)
            {
                // A stack that is not above the highest bet folds instead of calling all-in.
                if(GetPlayerMoney() > GameManager.Instance.GetCurrentHighestBet())
                {
                    PlayerActions.Instance.Call(this);
                }
                else
                {
                    PlayerActions.Instance.Fold(this);
                }
            }
            else
            {
                PlayerActions.Instance.Fold(this);
            }
        }
    }

    /// <summary>
    /// Returns the share of the post-call pot that the call costs. When nothing is owed, the big
    /// blind is used as the price. An empty pot with a zero price returns 0 instead of dividing by
    /// zero.
    /// </summary>
    private float CalculatePotOdds()
    {
        float currentBet = GameManager.Instance.GetCurrentHighestBet() - GetCurrentBet();
        
        if(currentBet <= 0)
        {
            currentBet = GameManager.Instance.GetBigBlind();
        }

        float totalPot = GameManager.Instance.activeGameMode.GetPotAmount() + currentBet;
        if (totalPot == 0) return 0;

        return currentBet / totalPot;        
    }

    /// <summary>
    /// Interpolates from a floor of max(1.5 × highest bet, 2 × big blind) to a ceiling of
    /// min(stack, 4 × highest bet) by the aggression factor, then scales by a random 0.8–1.2.
    /// Example with a highest bet of 40, a big blind of 20 and a stack of 1000: the floor is 60 and
    /// the ceiling 160. Easy's 0.5 gives 110, so the result is 88 to 132. Medium, Hard and Pro
    /// clamp to 160, so the result is 128 to 192.
    /// </summary>
    private int CalculateRaiseAmount(float aggressionFactor)
    {
        float potSize = GameManager.Instance.activeGameMode.GetPotAmount();
        float currentBet = GameManager.Instance.GetCurrentHighestBet();

        // If there's no current bet, use big blind as base
        if (currentBet <= 0)
        {
            currentBet = GameManager.Instance.GetBigBlind();
        }

        // Minimum raise should be at least 1.5x the current bet
        float minRaise = currentBet * 1.5f;

        // Maximum raise should not exceed some reasonable multiple of the current bet
        // or the player's total money
        float maxRaise = Mathf.Min(
            GetPlayerMoney(),
            currentBet * 4f  // 4x the current bet as a reasonable maximum
        );

        // Calculate raise amount based on aggression factor
        float baseRaise = Mathf.Lerp(
            Mathf.Max(minRaise, GameManager.Instance.GetBigBlind() * 2),
            maxRaise,
            aggressionFactor
        );

        // Add some randomization to prevent predictable patterns
        float randomFactor = UnityEngine.Random.Range(0.8f, 1.2f);

        // Rounding comes after the random factor, and the 4× ceiling applies before it. With a
        // stack of 50 against a 40 bet, the ceiling of 50 sits below the floor of 60, so the lerp
        // runs downward and the return is capped at 50.
        int finalRaise = Mathf.RoundToInt(baseRaise * randomFactor);

        // Ensure we never exceed player's money
        return Mathf.Min(finalRaise, GetPlayerMoney());
    }

    /// <summary>
    /// Tiered choice by stored strength. Below 0.2 the seat folds when the highest bet tops a third
    /// of the stack, and below 0.5 when it tops half; otherwise it plays through BeHumble. From 0.5
    /// to 0.8 it bets double the highest bet when the stack covers it. From 0.8 up it bets a random
    /// amount only on the river. The stack fractions use integer division.
    /// </summary>
    private void MakeAIDecisionBasedOnCommunityCards()
    {
        if (GetPlayerStrength() < 0.2f)
        {
            // Very weak hand - consider folding
            if (GameManager.Instance.GetCurrentHighestBet() > GetPlayerMoney()/3)
            {
                PlayerActions.Instance.Fold(this);
            }
            else
            {
                BeHumble();
            }
        }
        else if (GetPlayerStrength() < 0.5f)
        {
            // Medium-weak hand - cautious play
            if (GameManager.Instance.GetCurrentHighestBet() > GetPlayerMoney() / 2)
            {
                PlayerActions.Instance.Fold(this);
            }
            else
            {
                BeHumble();
            }
        }
        else if (GetPlayerStrength() < 0.8f)
        {
            // Decent hand - more willing to continue
            if (GetPlayerMoney() > GameManager.Instance.GetCurrentHighestBet())
            {
                // The doubled amount is stored as this seat's current bet before Bet is called.
                SetCurrentBet(GameManager.Instance.GetCurrentHighestBet()*2);
                PlayerActions.Instance.Bet(this);
            }
            else
            {
                PlayerActions.Instance.Fold(this);
            }
        }
        else
        {
            // Strong hand - willing to bet more
            if (GameManager.Instance.activeGameMode.currentPhase == BaseGameMode.GamePhase.River)
            {
                if (GetPlayerMoney() > GameManager.Instance.GetCurrentHighestBet())
                {
                    // On the river, values should be larger
                    int betAmount = UnityEngine.Random.Range(GameManager.Instance.GetCurrentHighestBet() / 2, GetPlayerMoney() / 3);
                    if (GameManager.Instance.GetCurrentHighestBet() >= betAmount)
                    {
                        PlayerActions.Instance.Call(this);
                    }
                    else
                    {
                        PlayerActions.Instance.Raise(this, betAmount);
                    }
                }
                else
                {
                    PlayerActions.Instance.Fold(this);
                }
            }
            else
            {
                BeHumble();
            }
        }
    }
    /// <summary>
    /// Takes the cheapest way to continue: check when nothing is owed, call when the stack is above
    /// the highest bet, and fold otherwise.
    /// </summary>
    private void BeHumble()
    {
        if (CheckButton_Eligible())
        {
            PlayerActions.Instance.Check(this);
        }
        else if (GetPlayerMoney() > GameManager.Instance.GetCurrentHighestBet())
        {
            PlayerActions.Instance.Call(this);
        }
        else
        {
            PlayerActions.Instance.Fold(this);
        }
    }
    /// <summary>
    /// Handles the community-card events subscribed in OnEnable by refreshing the seat's hand
    /// strength on each dealt card.
    /// </summary>
    public void AcknowledgeCommunityCard(Card communityCard)
    {
        if (networkPlayer != null)
        {
            networkPlayer.UpdateHandStrengthClientRpc();
        }
        else
        {
            UpdateHandStrength();
        }
        
    }
    /// <summary>
    /// Rescores only the seat at index 0 of AllPlayers and writes its description to the shared
    /// label; for every other seat this does nothing. EvaluateHand receives the hole-card list and
    /// returns the description and strength as a tuple.
    /// </summary>
    private void UpdateHandStrength()
    {
        var allPlayers = GameManager.Instance.activeGameMode.AllPlayers;

        if (allPlayers[0] == this)
        {
            (normalPlayer.playerHandDescription, normalPlayer.playerHandStrength) = GameManager.Instance.EvaluateHand(hand);
            GameManager.Instance.activeGameMode.handDescriptionUI.text = GetPlayerDescription();
        }

    }

    /// <summary>
    /// Drains the bar from full to empty over duration seconds, one step per frame. With a duration
    /// of 10, the fill is 0.75 after 2.5 s. A duration of 0 skips the loop and sets the fill to 0
    /// at once. Without a bar image the coroutine ends immediately.
    /// </summary>
    public IEnumerator AnimateProgressBar(float duration)
    {
        if (progressBarImage != null)
        {
            float elapsedTime = 0f;
            while (elapsedTime < duration)
            {
                progressBarImage.fillAmount = Mathf.Clamp01(1 - (elapsedTime / duration));
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            progressBarImage.fillAmount = 0;
        }
    }
    /// <summary>
    /// Empties the bar at once; progressBarImage must be assigned.
    /// </summary>
    public void ResetProgressBar()
    {
        progressBarImage.fillAmount = 0;
    }
    /// <summary>
    /// Checking is allowed when the seat owes nothing: no one has bet, or its own bet already
    /// matches the highest bet (the big blind's option).
    /// </summary>
    public bool CheckButton_Eligible()
    {
        if (GameManager.Instance.GetCurrentHighestBet() == GetCurrentBet())
        { 
            return true;
        }
        else
        { 
            return false;
        }
    }
    /// <summary>
    /// Folding is offered only once someone has bet; with a highest bet of 0 the seat can check
    /// instead.
    /// </summary>
    public bool FoldButton_Eligible()
    {
        if (GameManager.Instance.GetCurrentHighestBet() > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Needs a stack strictly above the highest bet, so a stack of 100 facing a bet of 100 returns
    /// false.
    /// </summary>
    public bool RaiseButton_Eligible()
    {
        if (GetPlayerMoney() > GameManager.Instance.GetCurrentHighestBet())
        { 
            return true;
        }
        else
        { 
            return false;
        }
    }
    /// <summary>
    /// Compares the whole stack, not the amount still owed, with the highest bet, and also needs a
    /// bet to exist.
    /// </summary>
    public bool CallButton_Eligible()
    {
        if (GetPlayerMoney() > GameManager.Instance.GetCurrentHighestBet() && GameManager.Instance.GetCurrentHighestBet()>0)
        { 
            return true;
        }
        else
        { 
            return false;
        }
    }
    /// <summary>
    /// An opening bet needs no existing bet and a stack above the big blind, so a stack of exactly
    /// one big blind cannot open.
    /// </summary>
    public bool BetButton_Eligible()
    {
        if(GetPlayerMoney() > GameManager.Instance.GetBigBlind() && GameManager.Instance.GetCurrentHighestBet() == 0 && GetPlayerMoney() > GameManager.Instance.GetCurrentHighestBet())
        { 
            return true;
        }
        else
        { 
            return false;
        }
        
    }
    /// <summary>
    /// Any positive stack can go all-in.
    /// </summary>
    public bool AllInButton_Eligible()
    {
        if(GetPlayerMoney() > 0)
        { 
            return true;
        }
        else
        { 
            return false;
        }
        
    }
    /// <summary>
    /// Needs a stack strictly above half the pot as GameManager reports it.
    /// </summary>
    public bool HalfPotButton_Eligible()
    {
        if(GetPlayerMoney() > GameManager.Instance.GetPotAmount()/2)
        { 
            return true;
        }
        else
        { 
            return false;
        }
        
    }
    /// <summary>
    /// Needs a stack strictly above one big blind.
    /// </summary>
    public bool MinButton_Eligible()
    {
        if(GetPlayerMoney() > GameManager.Instance.GetBigBlind())
        { 
            return true;
        }
        else
        { 
            return false;
        }
        
    }
    /// <summary>
    /// Needs a stack strictly above the whole pot.
    /// </summary>
    public bool PotButton_Eligible()
    {
        if(GetPlayerMoney() > GameManager.Instance.GetPotAmount())
        { 
            return true;
        }
        else
        { 
            return false;
        }
        
    }

    /// <summary>
    /// Returns a new list with the hole cards first and the community cards after them, so changing
    /// it leaves hand untouched.
    /// </summary>
    public List<Card> GetCurrentHand()
    {
        List<Card> allCards = new List<Card>(hand);
        allCards.AddRange(GameManager.Instance.activeGameMode.communityCards);
        return allCards;
    }
    /// <summary>
    /// Scores every five-card subset and returns the highest, so seven cards give 21 subsets. Below
    /// five cards a message is logged and the code carries on, but no subset is produced and First
    /// throws InvalidOperationException.
    /// </summary>
    private List<Card> FindBestHand(List<Card> allCards)
    {
        if (allCards.Count < 5)
        {
            Debug.Log("Not Final Card to determine Hand yet.");
        }

        return GetAllFiveCardCombinations(allCards)
            .OrderByDescending(hand => EvaluateHandStrength(hand))
            .First();

    }
    /// <summary>
    /// The score from PokerHandEvaluator.GetHandStrength is the sort key, and higher scores sort
    /// first.
    /// </summary>
    private float EvaluateHandStrength(List<Card> hand)
    {
        return PokerHandEvaluator.GetHandStrength(hand).score; // Higher score = better hand
    }

    /// <summary>
    /// Turns each lazy combination into its own list.
    /// </summary>
    private List<List<Card>> GetAllFiveCardCombinations(List<Card> allCards)
    {
        List<List<Card>> combinations = new List<List<Card>>();
        foreach (var combo in GetCombinations(allCards, 5))
        {
            combinations.Add(combo.ToList());
        }
        return combinations;
    }

    /// <summary>
    /// Builds subsets recursively in index order: it takes item i, then every (count−1)-subset of
    /// the items after it, so no subset repeats. Four items choose 2 yield (0,1), (0,2), (0,3),
    /// (1,2), (1,3), (2,3). A count of 0 yields one empty list, which ends each recursion, and
    /// asking for more items than are available yields nothing.
    /// </summary>
    private static IEnumerable<IEnumerable<T>> GetCombinations<T>(List<T> items, int count)
    {
        if (count == 0)
        {
            yield return new List<T>();
        }
        else
        {
            for (int i = 0; i < items.Count; i++)
            {
                // Skip(i + 1) builds a new list of the later items at each level, which keeps
                // earlier picks out of the rest of the subset.
                foreach (var next in GetCombinations(items.Skip(i + 1).ToList(), count - 1))
                {
                    yield return new List<T> { items[i] }.Concat(next);
                }
            }
        }
    }
}
