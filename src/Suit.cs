/// <summary>
/// The four card suits, numbered 0 to 3 in declaration order.
/// </summary>
public enum Suit
{
    Hearts,
    Diamonds,
    Clubs,
    Spades
}
