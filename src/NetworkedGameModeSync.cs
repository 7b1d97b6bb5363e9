using Unity.Netcode;

public partial class NetworkedGameMode
{
    [ClientRpc]
    public void SyncCommunityCardClientRpc(CardData cardData)
    {
        // The server has already added the card to communityCards before calling this, and host and
        // clients share one list here, so the card is only shown, not added again.
        Card card = CardDatabase.GetCard(cardData);
        UpdateCommunityCardUI(card, communityCards.Count - 1);
    }
}
