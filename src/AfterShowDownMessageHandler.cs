// Only named by a using static in NetworkedGameMode.
public static class AfterShowDownMessageHandler
{
}
