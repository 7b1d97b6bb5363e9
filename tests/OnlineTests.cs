/*
 * Plays the host's online game from scripted input lines and inspects the game mode, players and
 * server object afterwards. Run takes a frame limit and a callback called as the game runs;
 * setting LoadedScene to "stop" ends it early. The side-pot and card tests run only three frames
 * to seat players, then drive PlayerActions and RPCs directly.
 */
using System.IO;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

// Plays the host's online scene: the lobby created, friends joined and connected, every seat typed for.
public class OnlineTests
{
    static OnlineGame Game(string input, int players, GameManager.GameMode mode = GameManager.GameMode.PlayWithFriends)
    {
        // A fixed seed makes the deal, and so the winner, repeat on every run.
        UnityEngine.Random.InitState(7);
        return new OnlineGame(new StringReader(input), TextWriter.Null, mode, players);
    }

    [Fact]
    public void OnlineHandToShowdownKeepsTheChipsAndPaysTheWinner()
    {
        using var game = Game(string.Join("\n", Enumerable.Repeat("check", 8)), 2);
        string winner = null, pot = null;
        int[] money = null;
        int chips = 0, board = 0;
        game.Run(60, () =>
        {
            // Records only the first time the winner label is non-empty, so later frames don't
            // overwrite the snapshot taken at the payout.
            if (winner != null || game.Mode.WinnerCardUI.text == "") return;
            winner = game.Mode.WinnerCardUI.text.Replace(" is the winner!", "").Trim();
            money = game.Mode.AllPlayers.Select(p => p.GetPlayerMoney()).ToArray();
            // Stacks plus pot must still total 1000 at the showdown.
            chips = money.Sum() + game.Mode.GetPotAmount();
            pot = game.Mode.PotUI.text;
            board = game.Mode.communityCards.Count;
        });
        Assert.Equal(5, board);
        Assert.Equal(1000, chips);
        Assert.Equal("Port: 0", pot);
        // The winner ends on 520 and the other seat on 480, matched by the name read from the
        // label.
        Assert.Equal(game.Mode.AllPlayers.Select(p => p.GetPlayerName() == winner ? 520 : 480), money);
    }

    [Fact]
    public void ThreeSeatsHoldOneRoleEachAndAFoldThatEndsTheStreetLeavesTwoAtTheShowdown()
    {
        // Preflop the last seat to act folds; the other two check the hand down.
        using var game = Game(string.Join("\n", new[] { "bet", "call", "fold" }.Concat(Enumerable.Repeat("check", 6))), 3);
        bool[] oneRoleEach = null;
        int atShowdown = 0;
        game.Run(120, () =>
        {
            // ??= keeps the first snapshot, taken when the action screen first shows; each seat
            // must hold exactly one of dealer, small blind and big blind.
            oneRoleEach ??= game.ActionUI.actionScreen.activeSelf ? game.Mode.AllPlayers.Select(p => new[] { p.isDealer, p.isSmallBlind, p.isBigBlind }.Count(role => role) == 1).ToArray() : null;
            if (game.Mode.WinnerCardUI.text == "") return;
            atShowdown = game.Mode.AllPlayers.Count(p => !p.GetFoldStatus());
            // Stops once a winner is shown, counting the seats that never folded.
            game.LoadedScene = "stop";
        });
        Assert.Equal(new[] { true, true, true }, oneRoleEach);
        Assert.Equal(2, atShowdown);
    }

    [Fact]
    public void UltimateWinnersRewardReachesTheServerAndAnUnknownNameIsOnlyLogged()
    {
        foreach (bool known in new[] { true, false })
        {
            using var game = Game("allin\nallin", 2, GameManager.GameMode.Tournament);
            // With PlayerIds emptied the winner's name can't be resolved, so no reward is sent and
            // a 404 error line is logged instead.
            if (!known) game.Server.PlayerIds.Clear();
            // Run returns the final status line; dropping the prefix leaves the winner's name.
            string name = game.Run(120).Replace("Ultimate winner: ", "");
            Assert.True(game.CloseButton.gameObject.activeSelf);
            // In both cases the bank balance must match the server's house balance.
            Assert.Equal(game.Server.HouseBalance, MoneyTransactionsManager.Instance.GetBankBalance());
            if (known)
            {
                // Exactly one reward, 950, goes to the winner's id.
                Assert.Equal(new[] { (game.Server.PlayerIds[name], 950f) }, game.Server.Rewards);
            }
            else
            {
                Assert.Empty(game.Server.Rewards);
                Assert.Contains($"[error] Failed to retrieve PlayerID for {name}: HTTP/1.1 404 Not Found", Debug.Lines);
            }
        }
    }

    [Fact]
    public void SidePotsAboveAnAllInAddUpOverEveryStreet()
    {
        using var game = Game("", 3);
        game.Run(3);
        var actions = PlayerActions.Instance;
        PlayerCore a = game.Mode.AllPlayers[0], b = game.Mode.AllPlayers[1], c = game.Mode.AllPlayers[2];
        // Shrinks a's stack to 100 so its all-in is smaller than what b and c put in on later
        // streets.
        a.SetPlayerMoney(100);
        actions.All_In(a);
        actions.Call(b);
        actions.Call(c);
        for (int street = 0; street < 2; street++)
        {
            // The flop and the turn, started as the game starts a street.
            actions.ResetActions();
            game.Mode.AllPlayers.ForEach(p => p.ResetForNewRound());
            game.GameManager.SetCurrentHighestBet(0);
            // On each of two streets b and c put in 50 each above a's all-in, 2 × 2 × 50 = 200,
            // which must build one pot rather than one per street.
            actions.Raise(b, 50);
            actions.Call(c);
        }
        Assert.Equal(new[] { 200 }, actions.sidePots.Select(pot => pot.Key));
        Assert.Equal(new[] { b, c }, actions.sidePots[0].Value);
    }

    [Fact]
    public void TwoSidePotsOfTheSameSizeAreBothKept()
    {
        using var game = Game("", 4);
        game.Run(3);
        var actions = PlayerActions.Instance;
        PlayerCore a = game.Mode.AllPlayers[0], b = game.Mode.AllPlayers[1], c = game.Mode.AllPlayers[2], d = game.Mode.AllPlayers[3];
        // b's 50 above a's 100, paid by b, c and d, makes 150; c's raise of 75 above b's 150,
        // matched by d, makes another 150.
        a.SetPlayerMoney(100);
        b.SetPlayerMoney(150);
        actions.All_In(a);
        actions.All_In(b);
        actions.Raise(c, 75);
        actions.Call(d);
        // Pots are read by position, so two pots of equal size don't collide.
        Assert.Equal(new[] { 150, 150 }, actions.sidePots.Select(pot => pot.Key));
        Assert.Equal(new[] { b, c, d }, actions.sidePots[0].Value);
        Assert.Equal(new[] { c, d }, actions.sidePots[1].Value);
    }

    [Fact]
    public void PlayerCardsShowFaceUpOnlyOnTheLocalSeat()
    {
        using var game = Game("", 3);
        game.Run(3);
        var cards = new[] { new CardData(Suit.Spades, Rank.Ace), new CardData(Suit.Hearts, Rank.King) };
        foreach (PlayerCore seat in game.Mode.AllPlayers)
            seat.networkPlayer.SetPlayerCardsClientRpc(cards, seat.GetComponent<NetworkObject>().OwnerClientId);
        // One frame is run before the hand UI is read.
        Engine.Frame();
        // Only the first seat shows its cards face up; the others show backs although every seat's
        // hand holds both cards.
        Assert.Equal(new[] { "As Kh", "?? ??", "?? ??" }, game.Mode.AllPlayers.Select(p => SpinGame.Cards(p.handUI)));
        Assert.All(game.Mode.AllPlayers, p => Assert.Equal("As Kh", string.Join(" ", p.hand.Select(c => c.name))));
    }

    [Fact]
    public void SyncScaleSetsTheScale()
    {
        using var game = Game("", 2);
        game.Table.SyncScaleClientRpc(new Vector3(0.8f, 0.8f, 1f));
        Assert.Equal(new Vector3(0.8f, 0.8f, 1f), game.Table.transform.localScale);
    }
}
