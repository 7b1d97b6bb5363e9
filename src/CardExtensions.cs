/*
 * Builds text notation for two-card hands. SerializeHands takes the list two cards at a time and
 * passes each pair to GetHandNotation. GetHandNotation joins the two cards' full notations and
 * adds a suited or off-suit flag. The resulting strings are concatenated. A null list logs a
 * message and returns an empty string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class CardExtensions
{
    public static string SerializeHands(List<Card> cards)
    {
        string notation = "";
        if(cards != null)
        {
            for (int i = 0; i < cards.Count; i += 2) // Step by 2 for pairs
            {
                // With five cards, indices 0 and 2 start pairs, and the fifth card has no partner,
                // so it is skipped.
                if (i + 1 < cards.Count)
                {
                    Card[] hand = { cards[i], cards[i + 1] };
                    notation += hand.GetHandNotation();
                }
            }

            return notation;
        }

        Debug.Log("There are no cards detected");
        return "";
    }
    public static string GetHandNotation(this Card[] cards)
    {
        if (cards.Length == 2)
        {
            // Get the notation for each card
            string card1Notation = cards[0].GetFullPokerNotation();
            string card2Notation = cards[1].GetFullPokerNotation();

            // Combine ranks and suits to create the starting hand notation
            string[] ranks = { card1Notation, card2Notation };
            // The flag is "s" when IsSuited reports a match, and "o" otherwise.
            string suited = cards[0].IsSuited(cards[1]) ? "s" : "o";

            // Return the starting hand notation followed by the suited/off-suit flag
            return ranks[0] + ranks[1] + suited;
        }
        else
        {
            throw new ArgumentException("Hand must be exactly 2 cards");
        }
    }
    /// <summary>
    /// Letters map to 14 down to 10. Any other text goes to int.Parse, so "7" becomes 7, and
    /// non-numeric text throws.
    /// </summary>
    private static int GetRankValue(string rank)
    {
        return rank switch
        {
            "A" => 14,
            "K" => 13,
            "Q" => 12,
            "J" => 11,
            "T" => 10,
            _ => int.Parse(rank),
        };
    }
    private static string GetRankFromNotation(string fullNotation)
    {
        // An empty string throws here, because it has no first character.
        return fullNotation.Substring(0, 1);
    }
}
