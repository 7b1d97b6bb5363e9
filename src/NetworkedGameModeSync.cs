using Unity.Netcode;

public partial class NetworkedGameMode
{
    [ClientRpc]
    public void SyncCommunityCardClientRpc(CardData cardData)
    {
        // The server has already added the card to communityCards before calling this; every other
        // client keeps its own list, so it adds the card there before showing it.
        Card card = CardDatabase.GetCard(cardData);
        if (!IsServer) communityCards.Add(card);
        UpdateCommunityCardUI(card, communityCards.Count - 1);
    }
}
