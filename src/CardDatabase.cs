/*
 * Carries cards over the network as suit and rank pairs, and turns those pairs back into Card
 * assets. The static lookup is shared by every database instance and is built lazily on the first
 * GetCard call.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

[System.Serializable]
public struct CardData : INetworkSerializable
{
    public Suit Suit;
    public Rank Rank;

    public CardData(Suit suit, Rank rank)
    {
        Suit = suit;
        Rank = rank;
    }

    /// <summary>
    /// Suit is written before Rank, and reading must use the same order.
    /// </summary>
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref Suit);
        serializer.SerializeValue(ref Rank);
    }
}

[CreateAssetMenu(fileName = "CardDatabase", menuName = "Create Card/Card Database", order = 2)]
public class CardDatabase : ScriptableObject
{
    public List<Card> AllCards;

    private static Dictionary<(Suit, Rank), Card> cardLookup;

    public void Initialize()
    {
        // ToDictionary throws if two cards share a suit and rank.
        cardLookup = AllCards.ToDictionary(card => (card.Suit, card.Rank), card => card);
    }

   public static Card GetCard(CardData cardData, CardDatabase database = null)
    {
        if (database == null) database = GameManager.Instance.cardDatabase;
        // The lookup is built once, from the first database that reaches here.
        if(cardLookup == null) database.Initialize();

        if (!cardLookup.TryGetValue((cardData.Suit, cardData.Rank), out Card card))
        {
            return null;
        }
        return card;
    }
}
