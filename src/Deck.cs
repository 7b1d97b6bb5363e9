using UnityEngine;
using System; // Needed for using Enum
using System.Linq; // Needed for using LINQ
using System.Collections.Generic; // Needed for Lists

public class Deck : MonoBehaviour
{
    public List<Card> cardDeck;
    private List<Card> shuffledDeck;

    public void ShuffleDeck()
    {
        // Each card gets a random sort key, and the whole deck, including cards dealt before, goes
        // back into play.
        shuffledDeck = cardDeck.OrderBy(x => UnityEngine.Random.value).ToList();
    }

    /// <summary>
    /// ShuffleDeck must run first, since it creates shuffledDeck. Cards come off the front; an
    /// empty deck gives null.
    /// </summary>
    public Card DealCard()
    {
        if (shuffledDeck.Count > 0)
        {
            Card card = shuffledDeck[0];
            shuffledDeck.RemoveAt(0);
            return card;
        }
        return null;
    }

    /// <summary>
    /// Expects five characters such as "AhKhs": rank and suit of each card, then 's' or 'o'. The
    /// shuffle has to come first because ParseCardNotation searches shuffledDeck. It also runs
    /// before the length check, so the deck is reset even when null is returned.
    /// </summary>
    public List<Card> DealSpecificCards(string handNotation)
    {
        // Shuffle deck to be ready to accept hands.
        ShuffleDeck();
        
        // Validate input
        if (handNotation.Length != 5)
        {
            return null;
        }

        // Extract card notations and suited/off-suit flag
        string firstCardNotation = handNotation.Substring(0, 2);
        string secondCardNotation = handNotation.Substring(2, 2);
        char suitedFlag = handNotation[4];

        // Parse card notations
        Card card1 = ParseCardNotation(firstCardNotation);
        Card card2 = ParseCardNotation(secondCardNotation);

        // Validate cards exist
        if (card1 == null || card2 == null)
        {
            throw new ArgumentException($"One or more cards in '{handNotation}' could not be found.");
        }

        // Determine if cards are suited
        bool areCardsSuited = card1.IsSuited(card2);

        // Validate suited/off-suit matches
        if ((suitedFlag == 's' && !areCardsSuited) || (suitedFlag == 'o' && areCardsSuited))
        {
            throw new ArgumentException($"The cards {card1} and {card2} do not match the suited/off-suited condition '{suitedFlag}'.");
        }

        // Ensure two different cards are in the deck
        if (!shuffledDeck.Contains(card1) || !shuffledDeck.Contains(card2) || card1 == card2)
        {
            throw new InvalidOperationException("One or both of the specified cards are not in the deck.");
        }

        // Remove the cards from the deck
        shuffledDeck.Remove(card1);
        shuffledDeck.Remove(card2);

        // Create and return the list of dealt cards
        List<Card> dealtCards = new List<Card>();
        dealtCards.Add(card1);
        dealtCards.Add(card2);
        return dealtCards;
    }

    /// <summary>
    /// Ranks are uppercase letters or digits and suits lowercase; anything else throws.
    /// </summary>
    private Card ParseCardNotation(string notation)
    {
        if (notation.Length != 2)
        {
            throw new ArgumentException($"Invalid card notation: {notation}");
        }

        char rankChar = notation[0];
        char suitChar = notation[1];

        Rank rank = ParseRank(rankChar);
        Suit suit = ParseSuit(suitChar);

        return shuffledDeck.FirstOrDefault(card => card.Rank == rank && card.Suit == suit);
    }

    private Rank ParseRank(char rankChar)
    {
        return rankChar switch
        {
            '2' => Rank.Two,
            '3' => Rank.Three,
            '4' => Rank.Four,
            '5' => Rank.Five,
            '6' => Rank.Six,
            '7' => Rank.Seven,
            '8' => Rank.Eight,
            '9' => Rank.Nine,
            'T' => Rank.Ten,
            'J' => Rank.Jack,
            'Q' => Rank.Queen,
            'K' => Rank.King,
            'A' => Rank.Ace,
            _ => throw new ArgumentException($"Invalid rank character: {rankChar}")
        };
    }

    private Suit ParseSuit(char suitChar)
    {
        return suitChar switch
        {
            'h' => Suit.Hearts,
            'd' => Suit.Diamonds,
            'c' => Suit.Clubs,
            's' => Suit.Spades,
            _ => throw new ArgumentException($"Invalid suit character: {suitChar}")
        };
    }

    /// <summary>
    /// Picks from cardDeck, not shuffledDeck, and removes nothing, so RemoveCards is needed to take
    /// the hand out of play. A full 52-card deck gives 4 suited ace-king hands plus 13 pairs, 17
    /// candidates, each equally likely.
    /// </summary>
    public List<Card> GetBestStartingHand()
    {
        List<Card> allCards = cardDeck;
        List<List<Card>> possibleHands = new List<List<Card>>();

        // Add suited and off-suit combinations based on known strong hands
        foreach (Suit suit in Enum.GetValues(typeof(Suit)))
        {
            // Suited Aces and Kings
            List<Card> suitedAcesOrKings = GetCardsFromAssets(allCards, suit, Rank.Ace, Rank.King);
            if (suitedAcesOrKings.Count == 2)
            {
                possibleHands.Add(suitedAcesOrKings);
            }
        }

        // Add pocket pairs (e.g., AA, KK)
        foreach (Rank rank in Enum.GetValues(typeof(Rank)))
        {
            // Takes the first two cards of this rank in cardDeck order, so each rank adds at most
            // one pair.
            List<Card> pocketPair = GetPocketPair(allCards, rank);
            if (pocketPair.Count == 2) // Check if we have exactly 2 cards of this rank
            {
                possibleHands.Add(pocketPair);
            }
        }

        // If there are no valid hands found, log a message and return an empty list
        if (possibleHands.Count == 0)
        {
            Debug.Log("No valid hands found");
            return new List<Card>();
        }

        // Return a random one of the hands found
        return possibleHands[UnityEngine.Random.Range(0,possibleHands.Count)];
    }

    private List<Card> GetCardsFromAssets(List<Card> allCards, Suit suit, Rank rank1, Rank rank2)
    {
        return allCards.Where(card => card.Suit == suit && (card.Rank == rank1 || card.Rank == rank2))      
                       .ToList();
    }

    private List<Card> GetPocketPair(List<Card> allCards, Rank rank)
    {
        return allCards
            .Where(card => card.Rank == rank)
            .Take(2) // Get at most 2 cards of the same rank
            .ToList();
    }

    public void RemoveCards(List<Card> cardsToRemove)
    {
        // Remove specific cards (e.g., starting hands) from the deck
        foreach (var card in cardsToRemove)
        {
            shuffledDeck.Remove(card);
        }
    }

    /// <summary>
    /// A card wins only if its score is strictly higher than the current one. On a tie the earlier
    /// card in shuffledDeck stays.
    /// </summary>
    public Card FindBestCommunityCard(List<Card> aiHand, float currentAIHandScore)
    {
        Card bestCard = null;
        float bestHandScore = currentAIHandScore;
        
        // Evaluate the AI's hand score with each available card in the deck as a potential community card
        foreach (Card card in shuffledDeck)
        {
            // Create a hypothetical hand by adding the current card to the AI's hand
            List<Card> hypotheticalHand = new List<Card>(aiHand);
            hypotheticalHand.Add(card);
            
            // Get the score for this hypothetical hand using PokerHandEvaluator
            var (handType, score) = PokerHandEvaluator.GetHandStrength(hypotheticalHand);
            
            // If this card improves the AI's hand score, it's a better choice
            if (score > bestHandScore)
            {
                bestHandScore = score;
                bestCard = card;
            }
        }

        // If we found a card that improves the AI's hand, remove it from the deck
        if (bestCard != null)
        {
            // Removed only after the loop, because shuffledDeck is enumerated inside it.
            shuffledDeck.Remove(bestCard);
        }

        // Return the best card found, or null if no improvement was found
        return bestCard;
    }
}
