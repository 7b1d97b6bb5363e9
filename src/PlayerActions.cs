using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The betting actions of a seat, shared by solo and online play. Works only through PlayerCore and
/// GameManager, which send each change to the local Player or to the server.
/// </summary>
public class PlayerActions : MonoBehaviour
{
    public static PlayerActions Instance { get; private set; }

    // Side pot amount -> seats that may win it, one entry a pot (two pots may hold the same amount).
    // Emptied at the start of a hand, kept across its streets.
    public List<KeyValuePair<int, List<PlayerCore>>> sidePots = new List<KeyValuePair<int, List<PlayerCore>>>();
    // What each seat put in on the earlier streets of this hand.
    private readonly Dictionary<PlayerCore, int> earlierBets = new Dictionary<PlayerCore, int>();

    private void Awake()
    {
        Instance = this;
    }

    public void Check(PlayerCore player)
    {
        StartAction(player, "Check");
    }

    public void Call(PlayerCore player)
    {
        StartAction(player, "Call");

        int price = GameManager.Instance.GetCurrentHighestBet() - player.GetCurrentBet();
        if (price > 0)
        {
            PayChips(player, price);
        }
        CheckForSidePot(player);
    }

    /// <summary>
    /// The seat's current bet holds the wanted bet (at least the big blind); the whole of it is paid.
    /// </summary>
    public void Bet(PlayerCore player)
    {
        StartAction(player, "Bet");

        int amount = Mathf.Max(player.GetCurrentBet(), GameManager.Instance.GetBigBlind());
        player.SetCurrentBet(0);
        PayChips(player, amount);
        RaiseHighestBet(player);
        CheckForSidePot(player);
    }

    /// <summary>
    /// Raises the highest bet by amount.
    /// </summary>
    public void Raise(PlayerCore player, int amount)
    {
        StartAction(player, "Raise");
        BetUpTo(player, GameManager.Instance.GetCurrentHighestBet() + amount);
    }

    public void Double(PlayerCore player)
    {
        StartAction(player, "Double");
        BetUpTo(player, Mathf.Max(GameManager.Instance.GetCurrentHighestBet() * 2, GameManager.Instance.GetBigBlind()));
    }

    public void BetMinimum(PlayerCore player)
    {
        StartAction(player, "Min");
        BetUpTo(player, GameManager.Instance.GetCurrentHighestBet() + GameManager.Instance.GetBigBlind());
    }

    public void BetHalfPot(PlayerCore player)
    {
        StartAction(player, "Half Pot");
        BetUpTo(player, GameManager.Instance.GetCurrentHighestBet() + GameManager.Instance.GetPotAmount() / 2);
    }

    public void BetPot(PlayerCore player)
    {
        StartAction(player, "Pot");
        BetUpTo(player, GameManager.Instance.GetCurrentHighestBet() + GameManager.Instance.GetPotAmount());
    }

    public void All_In(PlayerCore player)
    {
        StartAction(player, "All In");
        BetUpTo(player, player.GetCurrentBet() + player.GetPlayerMoney());
    }

    public void Fold(PlayerCore player)
    {
        // Online, the fold status change calls Fold again through NetworkPlayer.HandleFoldChanged.
        if (player.GetFoldStatus()) return;

        player.SetFoldStatus(true);
        StartAction(player, "Fold");
    }

    public void ResetActions()
    {
        // An empty pot means a new hand is starting (between streets the pot holds at least the blinds).
        bool newHand = GameManager.Instance.GetPotAmount() == 0;
        if (newHand)
        {
            sidePots.Clear();
            earlierBets.Clear();
        }

        foreach (PlayerCore player in GameManager.Instance.GetActivePlayers())
        {
            if (!newHand) earlierBets[player] = HandBet(player);
            SetPlayerHasPerformedAction(player, false);
        }
    }

    public void CheckForShowdown()
    {
        List<PlayerCore> playersInHand = GameManager.Instance.GetActivePlayers().Where(p => !p.GetFoldStatus()).ToList();

        if (playersInHand.Count(p => p.GetPlayerMoney() > 0) < 2)
        {
            GameManager.Instance.ForceShowDown();
        }
    }

    public void SetPlayerHasPerformedAction(PlayerCore player, bool value)
    {
        if (player.networkPlayer != null)
        {
            player.networkPlayer.SetActionPerformedServerRpc(value);
        }
        else
        {
            player.normalPlayer.HasPerformedAction = value;
        }
    }

    private void StartAction(PlayerCore player, string actionName)
    {
        SetPlayerHasPerformedAction(player, true);
        player.ToggleActionText(actionName);
    }

    /// <summary>
    /// Moves chips from the seat's money into its current bet and the pot; a smaller stack goes all in.
    /// </summary>
    private void PayChips(PlayerCore player, int price)
    {
        price = Mathf.Min(price, player.GetPlayerMoney());
        if (price <= 0) return;

        player.DecreasePlayerMoney(price);
        player.IncreaseCurrentBet(price);
        GameManager.Instance.AddToPot(price);
        player.UpdateMoneyUI();
    }

    private void BetUpTo(PlayerCore player, int targetBet)
    {
        PayChips(player, targetBet - player.GetCurrentBet());
        RaiseHighestBet(player);
        CheckForSidePot(player);
    }

    /// <summary>
    /// A seat whose bet is now the highest becomes the biggest spender, and everyone who already
    /// acted this street must act again.
    /// </summary>
    private void RaiseHighestBet(PlayerCore player)
    {
        int newBet = player.GetCurrentBet();
        if (newBet <= GameManager.Instance.GetCurrentHighestBet()) return;

        GameManager.Instance.SetCurrentHighestBet(newBet);
        GameManager.Instance.SetBigSpender(player);

        foreach (PlayerCore playedPlayer in new List<PlayerCore>(GameManager.Instance.GetPlayedPlayers()))
        {
            if (playedPlayer == player) continue;

            GameManager.Instance.UpdatePlayedPlayers(playedPlayer);
            SetPlayerHasPerformedAction(playedPlayer, false);
        }
    }

    private int HandBet(PlayerCore player)
    {
        return (earlierBets.TryGetValue(player, out int earlier) ? earlier : 0) + player.GetCurrentBet();
    }

    /// <summary>
    /// Each all-in still in the hand caps what it can win: what the others put in above it on every street
    /// of the hand (up to the next all-in) is a side pot that only they may win. Filed again after every payment.
    /// </summary>
    private void CheckForSidePot(PlayerCore player)
    {
        List<PlayerCore> inHand = GameManager.Instance.GetActivePlayers().Where(p => !p.GetFoldStatus()).ToList();
        // Seats that folded after an earlier street still leave what they put in to the pots.
        List<PlayerCore> bettors = inHand.Union(earlierBets.Keys).ToList();
        List<int> caps = inHand.Where(p => p.GetPlayerMoney() == 0).Select(HandBet).Distinct().OrderBy(c => c).ToList();
        sidePots.Clear();

        for (int i = 0; i < caps.Count; i++)
        {
            int top = i + 1 < caps.Count ? caps[i + 1] : int.MaxValue;
            List<PlayerCore> contributors = inHand.Where(p => HandBet(p) > caps[i]).ToList();
            int amount = bettors.Sum(p => Mathf.Clamp(HandBet(p), caps[i], top) - caps[i]);
            if (amount > 0)
            {
                sidePots.Add(new KeyValuePair<int, List<PlayerCore>>(amount, contributors));
            }
        }
    }
}
