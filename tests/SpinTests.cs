/*
 * Plays the host's Spin & Go game against AI seats, with a reader whose ReadLine calls back into
 * the test so each prompt of the human seat is answered from live game state. A null answer gives
 * no input and a button name clicks that button. Run returns a final status or the loaded scene,
 * and setting LoadedScene to "stop" ends it early. Every game reseeds the random generator with 7,
 * so the first prompt comes at the same table state each time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Plays the host's Spin & Go scene; the reader answers each prompt of the human seat.
public class SpinTests
{
    /// <summary>
    /// Only ReadLine is overridden, so each answer is computed when the game asks for it rather
    /// than read from a script.
    /// </summary>
    class Answers : TextReader
    {
        private readonly Func<string> next;
        public Answers(Func<string> next) { this.next = next; }
        public override string ReadLine() => next();
    }

    static SpinGame Game(Func<SpinGame, string> answer, int buyIn = 500)
    {
        UnityEngine.Random.InitState(7);
        // Declared first so the closure can capture it; it is assigned before any ReadLine runs,
        // so answer always sees the finished game.
        SpinGame game = null;
        game = new SpinGame(new Answers(() => answer(game)), TextWriter.Null, buyIn);
        return game;
    }

    static PlayerCore Human(SpinGame game) => game.Mode.AllPlayers.First(p => !p.isAI);

    // Checks or calls, and folds a bet that would take all the human's chips.
    static string Stay(SpinGame game) => game.Mode.currentHighestBet == 0 ? "check" : Human(game).CallButton_Eligible() ? "call" : "fold";

    [Fact]
    public void NoInputEndsInYouLostWithChipsKept()
    {
        var game = Game(_ => null);
        // At every callback all stacks plus the pot stay at 900, so chips are only moved, never
        // created or lost.
        Assert.Equal("You Lost!", game.Run(5000, () => Assert.Equal(900, game.Mode.AllPlayers.Sum(p => p.GetPlayerMoney()) + game.Mode.GetPotAmount())));
        // Each seat shows the avatar its image index names.
        Assert.All(game.Mode.AllPlayers, p => Assert.Equal($"Avatar_{p.normalPlayer.playerImageIndex}", p.playerImageUI.sprite.name));
    }

    [Theory]
    [InlineData("check", 0, 0)]
    [InlineData("call", 50, 50)]
    [InlineData("bet", 0, 20)]
    [InlineData("double", 50, 100)]
    [InlineData("min", 0, 20)]
    [InlineData("half", 0, 30)]
    [InlineData("pot", 0, 60)]
    [InlineData("allin", 0, 280)]
    [InlineData("fold", 50, 0)]
    public void EachButtonMovesItsChipsIntoThePot(string button, int highestBet, int paid)
    {
        bool clicked = false;
        var game = Game(g =>
        {
            // The first prompt is preflop with 60 in the pot; a highest bet stands for an earlier raise.
            g.Mode.currentHighestBet = highestBet;
            // Refreshes the buttons after forcing the highest bet, so eligibility and amounts
            // reflect it before the answer is clicked.
            g.ActionUI.BaseLogic.UpdateUI();
            clicked = true;
            return button;
        });
        // Stops right after the one click, so the asserts see only that action's effect.
        game.Run(60, () => { if (clicked) game.LoadedScene = "stop"; });
        // The human starts the prompt with 280 and the pot with 60; for example "double" against
        // 50 pays 100, leaving 180 and a pot of 160, while "half" pays 30 and "pot" pays 60 of the
        // 60 pot.
        Assert.Equal(280 - paid, Human(game).GetPlayerMoney());
        Assert.Equal(60 + paid, game.Mode.GetPotAmount());
        // The highest bet becomes the larger of the forced bet and the human's payment, so a fold
        // leaves it at 50.
        Assert.Equal(Math.Max(highestBet, paid), game.Mode.currentHighestBet);
        Assert.Equal(button == "fold", Human(game).GetFoldStatus());
    }

    [Fact]
    public void RaiseSendsSeatsThatActedBackToAct()
    {
        PlayerCore[] acted = null;
        var game = Game(g =>
        {
            // Stays in until some seat has acted and a raise is allowed, then min-raises once,
            // remembering who had acted.
            if (g.Mode.PlayedPlayers.Count == 0 || !Human(g).RaiseButton_Eligible()) return Stay(g);
            acted = g.Mode.PlayedPlayers.ToArray();
            return "min";
        });
        game.Run(600, () => { if (acted != null) game.LoadedScene = "stop"; });
        // After the raise only the human counts as played, and every earlier seat is flagged as
        // not having acted, so each must act again.
        Assert.Equal(new[] { Human(game) }, game.Mode.PlayedPlayers);
        Assert.All(acted, p => Assert.False(p.normalPlayer.HasPerformedAction));
    }

    [Fact]
    public void AiSeatsDecideAndTheHumanSeesItsHand()
    {
        string description = null, expected = null;
        bool aiRaised = false;
        var game = Game(g =>
        {
            aiRaised |= g.Mode.currentHighestBet > 0; // the human only checks or calls here
            // Once the flop is out, the description label must name the evaluator's category for
            // hand plus board; "leave" then ends the run.
            if (g.Mode.communityCards.Count == 0) return Stay(g);
            description = g.Mode.handDescriptionUI.text;
            expected = PokerHandEvaluator.GetHandStrength(Human(g).hand.Concat(g.Mode.communityCards).ToList()).handType;
            return "leave";
        });
        game.Run(600);
        Assert.Equal(expected, description);
        Assert.True(aiRaised);
        Assert.DoesNotContain(Debug.Lines, l => l.StartsWith("[warning]"));
        // The chart must rate a pair of aces above seven-deuce offsuit.
        Assert.True(AdvancedPokerHandEvaluator.Instance.GetDetailedEquityFromChart("AA") > AdvancedPokerHandEvaluator.Instance.GetDetailedEquityFromChart("72o"));
    }

    [Fact]
    public void ShowdownPaysTheBetterHandNotTheHigherCardTotal()
    {
        var game = Game(_ => null);
        game.Run(3, () => { });
        // Looks cards up without passing a database.
        Card card(Rank rank, Suit suit) => CardDatabase.GetCard(new CardData(suit, rank));
        // Board K Q 9 7 2: 9s 3c makes nines, 7h Ah makes sevens with the higher card total (21
        // against 12), and 4c 5h has no pair, so the nines must take the pot.
        game.Mode.communityCards = new() { card(Rank.King, Suit.Diamonds), card(Rank.Queen, Suit.Clubs), card(Rank.Nine, Suit.Diamonds), card(Rank.Seven, Suit.Clubs), card(Rank.Two, Suit.Spades) };
        PlayerCore nines = game.Mode.ActivePlayers[0], sevens = game.Mode.ActivePlayers[1];
        nines.hand = new() { card(Rank.Nine, Suit.Spades), card(Rank.Three, Suit.Clubs) };
        sevens.hand = new() { card(Rank.Seven, Suit.Hearts), card(Rank.Ace, Suit.Hearts) };
        game.Mode.ActivePlayers[2].hand = new() { card(Rank.Four, Suit.Clubs), card(Rank.Five, Suit.Hearts) };
        int pot = game.Mode.GetPotAmount(), ninesMoney = nines.GetPlayerMoney(), sevensMoney = sevens.GetPlayerMoney();
        game.Mode.DetermineWinner();
        Assert.Equal(ninesMoney + pot, nines.GetPlayerMoney());
        Assert.Equal(sevensMoney, sevens.GetPlayerMoney());
    }

    [Fact]
    public void EveryoneFoldingToOneSeatPaysItThePot()
    {
        PlayerCore last = null;
        int lastMoney = 0, lastPot = 0, paid = 0;
        // Bets the pot whenever allowed, otherwise goes all-in.
        var game = Game(g => Human(g).PotButton_Eligible() ? "pot" : "allin");
        game.Run(3000, () =>
        {
            var inHand = game.Mode.ActivePlayers.Where(p => !p.GetFoldStatus()).ToList();
            // Once the pot first drops to zero after a lone seat remained, that seat's gain must
            // equal the pot seen, and the winner label must start with its name.
            if (last != null && game.Mode.GetPotAmount() == 0 && paid == 0)
            {
                paid = last.GetPlayerMoney() - lastMoney;
                Assert.Equal(lastPot, paid);
                Assert.StartsWith(last.GetPlayerName(), game.Mode.WinnerCardUI.text);
                game.LoadedScene = "stop";
            }
            // Refreshed while exactly one seat is left and the pot holds chips, so it keeps the
            // values from just before the payout.
            if (inHand.Count == 1 && game.Mode.GetPotAmount() > 0)
                (last, lastMoney, lastPot) = (inHand[0], inHand[0].GetPlayerMoney(), game.Mode.GetPotAmount());
        });
        Assert.True(paid > 0);
    }

    [Fact]
    public void LeaveLoadsTheLobby()
    {
        // Typing leave ends the run with the Lobby scene loaded.
        Assert.Equal("Lobby", Game(_ => "leave").Run(60));
    }

    [Theory]
    [InlineData(500)]
    [InlineData(5000)]
    public void StripsStopOnThePrize(int buyIn)
    {
        var game = Game(_ => null, buyIn);
        game.Run(10, () => { });
        int prize = game.Mode.RewardAmount;
        // Below 10000 the prize shows as digits, otherwise as thousands with K; for example 25000
        // gives "25K", padded with underscores to four strips as "25K_".
        string digits = prize < 10000 ? prize.ToString() : prize / 1000 + "K";
        Assert.Equal(digits.PadRight(4, '_'), string.Concat(game.Slots.strips.Select(SceneKit.StripSymbol)));
    }
}
