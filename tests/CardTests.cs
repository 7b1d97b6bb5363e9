/*
 * Checks deck dealing, the best-starting-hand and best-community-card searches, and the hand
 * evaluator against hands written in two-character poker notation. Each test builds its deck
 * through NewDeck, which resets the engine first so no earlier test's objects carry over, then
 * shuffles a full card set. Hand strings are resolved against a newly built card set rather than
 * any deck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CardTests
{
    /// <summary>
    /// Crosses every Suit with every Rank, one card each, so the deck has no duplicates;
    /// BestStartingHandLeavesPlay relies on this set having 52 cards.
    /// </summary>
    static List<Card> Cards() =>
        (from Suit s in Enum.GetValues(typeof(Suit)) from Rank r in Enum.GetValues(typeof(Rank))
         select Make(s, r)).ToList();

    static Card Make(Suit s, Rank r)
    {
        var card = ScriptableObject.CreateInstance<Card>();
        card.Suit = s;
        card.Rank = r;
        return card;
    }

    static Deck NewDeck()
    {
        Engine.Reset();
        var deck = new GameObject("Deck").AddComponent<Deck>();
        deck.cardDeck = Cards();
        deck.ShuffleDeck();
        return deck;
    }

    /// <summary>
    /// Each token, such as "Ah", is matched by GetFullPokerNotation, so First throws if a token
    /// names no card.
    /// </summary>
    static List<Card> Hand(string cards) =>
        cards.Split(' ').Select(n => Cards().First(c => c.GetFullPokerNotation() == n)).ToList();

    static float Showdown(string cards) => PokerHandEvaluator.GetHandStrength(Hand(cards)).score;

    [Fact]
    public void SerializedHandIsDealtBack()
    {
        var deck = NewDeck();
        var hand = new List<Card> { deck.DealCard(), deck.DealCard() };
        // A serialized hand must come back as the same card objects in order; the test expects
        // null for "AhKh" and an ArgumentException for the five-character "AhKho".
        Assert.Equal(hand, deck.DealSpecificCards(CardExtensions.SerializeHands(hand)));
        Assert.Null(deck.DealSpecificCards("AhKh"));
        Assert.Throws<ArgumentException>(() => deck.DealSpecificCards("AhKho"));
    }

    [Fact]
    public void BestStartingHandLeavesPlay()
    {
        var deck = NewDeck();
        var best = deck.GetBestStartingHand();
        // && binds tighter than ||, so the Value total of 27 is checked only in the suited case; a
        // pair passes on rank alone.
        Assert.True(best[0].Rank == best[1].Rank || best[0].IsSuited(best[1]) && best.Sum(c => c.Value) == 27);
        deck.RemoveCards(best);
        var rest = new List<Card>();
        // Deals until DealCard returns null; 52 cards minus the two removed leaves 50, none of
        // them from the best hand.
        for (Card c; (c = deck.DealCard()) != null;) rest.Add(c);
        Assert.Equal(50, rest.Count);
        Assert.Empty(rest.Intersect(best));
    }

    [Fact]
    public void BestCommunityCardRaisesScore()
    {
        var deck = NewDeck();
        var hand = new List<Card> { deck.DealCard(), deck.DealCard() };
        float score = PokerHandEvaluator.GetHandStrength(hand).score;
        hand.Add(deck.FindBestCommunityCard(hand, score));
        Assert.True(PokerHandEvaluator.GetHandStrength(hand).score > score);
        var royal = Hand("Ah Kh Qh Jh Th");
        // A royal flush cannot be improved, so the search must return null.
        Assert.Null(deck.FindBestCommunityCard(royal, PokerHandEvaluator.GetHandStrength(royal).score));
    }

    [Fact]
    public void EachCategoryIsNamed()
    {
        var hands = new[]
        {
            ("Ah 9d 2c 5s 4h", "High Card"), ("9h 9d 2c 5s 4h", "One Pair"), ("9h 9d 2c 2s 4h", "Two Pair"),
            ("9h 9d 9c 2s 4h", "Three of a Kind"), ("Ah 2d 3c 4s 5h", "Straight"), ("Ah 9h 7h 4h 2h", "Flush"),
            ("9h 9d 9c 2s 2h", "Full House"), ("9h 9d 9c 9s 2h", "Four of a Kind"),
            ("9h 8h 7h 6h 5h", "Straight Flush"), ("Ah Kh Qh Jh Th 2c 3d", "Royal Flush"),
        };
        foreach (var (cards, name) in hands)
            Assert.Equal(name, PokerHandEvaluator.GetHandStrength(Hand(cards)).handType);
    }

    [Fact]
    public void BetterCategoryBeatsHigherCards()
    {
        // A six-high straight must outrank three aces, and two pair must outrank ace high, so the
        // category decides before card ranks; seven cards are given and the best five count.
        Assert.True(Showdown("2h 3d 4c 5s 6h 2c 3h") > Showdown("Ah Ad Ac Ks Qh Jd 9c"));
        Assert.True(Showdown("2h 2d 3c 3s 4h 5d 7c") > Showdown("Ah Kd Qc Js 9h 8d 7s"));
    }
}
