// The host: does Unity's part for the game's scripts. Usage: dotnet run --project host -- spin
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        // With no argument the spin scene runs. For friends and tournament, the second argument is
        // the player count, parsed with int.Parse and defaulting to 2, and the using block
        // disposes the game after Run returns. Any other name prints the usage and returns 2.
        string scene = args.Length > 0 ? args[0] : "spin";
        switch (scene)
        {
            case "spin":
                new SpinGame(Console.In, Console.Out).Run();
                return 0;
            case "friends":
            case "tournament":
                using (var game = new OnlineGame(Console.In, Console.Out, scene == "friends" ? GameManager.GameMode.PlayWithFriends : GameManager.GameMode.Tournament, args.Length > 1 ? int.Parse(args[1]) : 2))
                    game.Run();
                return 0;
            case "lobby":
                new LobbyScreen(Console.Out).Run(Console.In);
                return 0;
            default:
                Console.Error.WriteLine("usage: dotnet run --project host -- spin");
                return 2;
        }
    }
}
