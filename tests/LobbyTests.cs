/*
 * Drives the lobby screen with typed commands, captures what it prints, then checks the lobby
 * service and the shared managers. The service starts with two lobbies, listed as entries 1 and 2,
 * so a created lobby becomes the third. Buying in shows the login tab until "signin" has been
 * typed.
 */
using System.Collections.Generic;
using System.IO;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Given to each LobbyScreen as its output; Type clears it before every command, so a result
    /// holds only that command's text.
    /// </summary>
    private readonly StringWriter output = new StringWriter();

    // What the lobby screen prints after the typed command.
    private string Type(LobbyScreen screen, string line)
    {
        output.GetStringBuilder().Clear();
        screen.Command(line);
        return output.ToString();
    }

    /// <summary>
    /// Blocks on the async query through Result.
    /// </summary>
    private static List<Lobby> ServiceLobbies() => LobbyService.Instance.QueryLobbiesAsync().Result.Results;

    [Fact]
    public void CreateWithoutANameOnlyWarnsAndWithANameOpensTheLobbyThisDeviceHolds()
    {
        var screen = new LobbyScreen(output);
        string shown = Type(screen, "create");
        Assert.Contains("[warning] Lobby name cannot be empty.", shown);
        Assert.Contains("Create lobby panel: Lobby name \"\" | [Create]", shown);
        Assert.DoesNotContain("Lobby panel:", shown);
        // A nameless create adds nothing, leaving the two starting lobbies.
        Assert.Equal(2, ServiceLobbies().Count);

        Type(screen, "name Friday game");
        shown = Type(screen, "create");
        Assert.Contains("Lobby panel: Friday game", shown);
        Assert.DoesNotContain("Create lobby panel", shown);
        Lobby lobby = ServiceLobbies()[2];
        // The new lobby is the third entry, and its stake is stored as the string "500" in Data.
        Assert.Equal(("Friday game", "500"), (lobby.Name, lobby.Data["Stake"].Value));
        Assert.Same(lobby, MultiplayerManager.Instance.joinedLobby);
        Assert.Equal("Guest", Assert.Single(lobby.Players).Data["PlayerName"].Value);
    }

    [Fact]
    public void EntriesShowTheLobbyAndBuyInAsksForLoginUntilSignedIn()
    {
        var screen = new LobbyScreen(output);
        string shown = Type(screen, "list");
        Assert.Contains("1. Kampala Nights | Players: 2/6 | Stake-in: UGX 5000 | Reward: UGX 10000 | [Buy In]", shown);
        Assert.Contains("2. High Rollers | Players: 3/8 | Stake-in: UGX 20000 | Reward: UGX 60000 | [Buy In]", shown);

        shown = Type(screen, "buyin 2");
        Assert.Contains("Login tab: Log in to play online", shown);
        Assert.DoesNotContain("Buy-in panel", shown);
        // Before signing in, buying in records no lobby name.
        Assert.Null(DataManager.Instance.LobbyName);

        Type(screen, "signin");
        shown = Type(screen, "buyin 2");
        Assert.Contains("Buy-in panel: High Rollers | Stake-in: UGX 20000", shown);
        Assert.DoesNotContain("Login tab", shown);
        var data = DataManager.Instance;
        // Entry 2 on screen is index 1 in the service list, so its Id is the one stored with the
        // name and price.
        Assert.Equal(("High Rollers", 20000, ServiceLobbies()[1].Id), (data.LobbyName, data.BuyInPrice, data.LobbyId));
    }
}
