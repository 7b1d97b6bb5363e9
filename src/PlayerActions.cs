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

    // Side pot amount -> seats that may win it. Emptied at the start of a hand, kept across its streets.
    public Dictionary<int, List<PlayerCore>> sidePots = new Dictionary<int, List<PlayerCore>>();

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
        if (GameManager.Instance.GetPotAmount() == 0)
        {
            sidePots.Clear();
        }

        foreach (PlayerCore player in GameManager.Instance.GetActivePlayers())
        {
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

    /// <summary>
    /// An all-in below the highest bet: what the others put in above it this street becomes a side
    /// pot that only they may win.
    /// </summary>
    private void CheckForSidePot(PlayerCore player)
    {
        int playerBet = player.GetCurrentBet();
        if (player.GetPlayerMoney() > 0 || playerBet >= GameManager.Instance.GetCurrentHighestBet()) return;

        List<PlayerCore> contributors = GameManager.Instance.GetActivePlayers()
            .Where(p => p != player && !p.GetFoldStatus() && p.GetCurrentBet() > playerBet)
            .ToList();
        int excess = contributors.Sum(p => p.GetCurrentBet() - playerBet);

        if (excess > 0)
        {
            sidePots[excess] = contributors;
        }
    }
}
