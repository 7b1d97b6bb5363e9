/*
 * Round-trips a CardData through the network buffer writer and reader, then resolves it to a Card
 * with a CardDatabase built from the scene's cards. The bytes hold the suit as a four-byte int
 * followed by the rank; GetCard returns the database's own instance, or null for a suit outside
 * the enum.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void CardDataTravelsSuitThenRankAndReadsBackTheCard()
    {
        var database = ScriptableObject.CreateInstance<CardDatabase>();
        database.AllCards = SceneKit.Cards();
        database.Initialize();
        var writer = new FastBufferWriter(16, Allocator.Temp);
        writer.WriteNetworkSerializable(new CardData(Suit.Clubs, Rank.Queen));
        byte[] bytes = writer.ToArray();
        Assert.Equal((int)Suit.Clubs, BitConverter.ToInt32(bytes, 0));
        Assert.Equal((int)Rank.Queen, BitConverter.ToInt32(bytes, 4));

        new FastBufferReader(bytes, Allocator.Temp).ReadNetworkSerializable(out CardData read);
        Card card = CardDatabase.GetCard(read, database);
        Assert.Equal("Qc", card.GetFullPokerNotation());
        Assert.Same(database.AllCards.Find(c => c.name == "Qc"), card);
        Assert.Null(CardDatabase.GetCard(new CardData((Suit)7, Rank.Ace), database));
    }
}
