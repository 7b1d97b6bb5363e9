/// <summary>
/// Which kind of table this scene plays: Normal is solo (Spin & Go), the others are online.
/// </summary>
public enum MultiplayerGameMode
{
    Normal,
    PlayWithFriends,
    Tournament
}
