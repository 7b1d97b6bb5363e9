using UnityEngine;

[CreateAssetMenu(fileName = "Card", menuName = "Create Card/Card", order = 1)]
public class Card : ScriptableObject
{
    public Suit Suit;
    public Rank Rank;
    public Sprite CardSprite;

    // Two counts 2 and Ace counts 14.
    public int Value => (int)Rank;

    /// <summary>
    /// Rank then suit, e.g. "Ah" or "Tc", the form Deck parses.
    /// </summary>
    public string GetFullPokerNotation()
    {
        string rank = Rank switch
        {
            Rank.Ace => "A",
            Rank.King => "K",
            Rank.Queen => "Q",
            Rank.Jack => "J",
            Rank.Ten => "T",
            _ => ((int)Rank).ToString()
        };
        string suit = Suit switch
        {
            Suit.Hearts => "h",
            Suit.Diamonds => "d",
            Suit.Clubs => "c",
            _ => "s"
        };
        return rank + suit;
    }

    public bool IsSuited(Card other)
    {
        return Suit == other.Suit;
    }
}
