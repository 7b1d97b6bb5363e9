// The Lobby scene built in code as Unity would load it, and the text screen that turns typed words into its clicks.
// Usage: dotnet run --project host -- lobby, then: name TEXT | create | list | buyin N | signin
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the Lobby scene's objects in code and drives them from typed commands. Each accepted
/// command is followed by one Engine.Frame and a Print of the new console lines, the visible panels
/// and the public lobby entries.
/// </summary>
public class LobbyScreen
{
    private readonly TextWriter output;
    private readonly TMP_InputField nameField;
    private readonly Button createButton;
    private readonly Multiplayer_UI multiplayerUI;
    private readonly GameObject loginTab;
    /// <summary>
    /// Labelled panels in the order Print lists them; only those active in the hierarchy are
    /// printed.
    /// </summary>
    private readonly List<(string label, GameObject panel)> panels = new List<(string, GameObject)>();
    /// <summary>
    /// How many Debug.Lines entries have already been echoed. Each Print shows only the lines added
    /// since the previous one: with 5 lines and 3 shown, it prints the last 2 and stores 5.
    /// </summary>
    private int logLinesShown;

    public LobbyScreen(TextWriter output)
    {
        this.output = output;
        // Engine.Reset and BeginScene come before any object is made. EndScene and the first Frame
        // come only after every object and both extra lobbies are in place.
        Engine.Reset();
        Engine.BeginScene();
        var canvas = SceneKit.Node("Canvas").transform;

        var ui = SceneKit.Add<LobbyUIManager>("LobbyUIManager", canvas);
        var createPanel = SceneKit.Node("CreateLobbyPanel", ui.transform);
        nameField = SceneKit.Add<TMP_InputField>("Lobby name", createPanel.transform);
        createButton = SceneKit.Add<Button>("Create", createPanel.transform);
        var lobbyPanel = SceneKit.Node("LobbyPanel", ui.transform);
        var players = SceneKit.Node("Players", lobbyPanel.transform).transform;
        // These field names are strings handed to SceneKit.Set, so they must match
        // LobbyUIManager's field names exactly as spelled, createLobbyPannel included. The
        // compiler does not check them.
        SceneKit.Set(ui, "lobbyNameInputField", nameField);
        SceneKit.Set(ui, "createLobbyButton", createButton);
        SceneKit.Set(ui, "lobbyNameView", SceneKit.Text("LobbyName", lobbyPanel.transform));
        SceneKit.Set(ui, "playerCountText", SceneKit.Text("PlayerCount", lobbyPanel.transform));
        SceneKit.Set(ui, "lobbyJoinCodeText", SceneKit.Text("JoinCode", lobbyPanel.transform));
        SceneKit.Set(ui, "createLobbyPannel", createPanel);
        SceneKit.Set(ui, "lobbyPanel", lobbyPanel);
        SceneKit.Set(ui, "lobbySingleTemplate", SceneKit.Text("PlayerTemplate", players).transform);
        SceneKit.Set(ui, "container", players);

        multiplayerUI = SceneKit.Add<Multiplayer_UI>("Multiplayer_UI", canvas);
        // The container holds one PublicLobby entry with four texts and a Buy In button, and that
        // entry becomes publicLobbyTemplate. Entries counts it whenever it is active itself.
        multiplayerUI.publicLobbyContainer = SceneKit.Node("PublicLobbies", multiplayerUI.transform).transform;
        var entry = SceneKit.Add<PublicLobby>("PublicLobby", multiplayerUI.publicLobbyContainer);
        SceneKit.Set(entry, "lobbyNameUI", SceneKit.Text("Name", entry.transform));
        SceneKit.Set(entry, "lobbyPlayerCountUI", SceneKit.Text("Players", entry.transform));
        SceneKit.Set(entry, "stakeAmountUI", SceneKit.Text("Stake", entry.transform));
        SceneKit.Set(entry, "rewardAmountUI", SceneKit.Text("Reward", entry.transform));
        SceneKit.Add<Button>("Buy In", entry.transform);
        multiplayerUI.publicLobbyTemplate = entry.transform;
        multiplayerUI.buyInPanel = SceneKit.Node("BuyInPanel", multiplayerUI.transform);
        multiplayerUI.buyInLobbyNameUI = SceneKit.Text("LobbyName", multiplayerUI.buyInPanel.transform);
        multiplayerUI.buyInStakeUI = SceneKit.Text("Stake", multiplayerUI.buyInPanel.transform);

        var uiHandler = SceneKit.Add<UIHandler>("UIHandler", canvas);
        uiHandler.loginTab = SceneKit.Node("LoginTab", uiHandler.transform);
        SceneKit.Text("Title", uiHandler.loginTab.transform).text = "Log in to play online";
        // The login tab starts hidden; the signin command hides it again after signing in.
        uiHandler.loginTab.SetActive(false);
        loginTab = uiHandler.loginTab;

        SceneKit.Add<AuthManager>("AuthManager");
        // The scene's buy-in price is fixed at 500, and MultiplayerManager starts in the Normal
        // mode.
        SceneKit.Add<DataManager>("DataManager").BuyInPrice = 500;
        SceneKit.Add<MultiplayerManager>("MultiplayerManager").activeGameMode = MultiplayerGameMode.Normal;
        SceneKit.Add<LobbyManager>("LobbyManager");

        panels.Add(("Create lobby panel", createPanel));
        panels.Add(("Lobby panel", lobbyPanel));
        panels.Add(("Buy-in panel", multiplayerUI.buyInPanel));
        panels.Add(("Login tab", uiHandler.loginTab));

        // Other devices' public lobbies, already in the lobby service.
        AddOtherLobby("Kampala Nights", 6, 5000, "Amara", "Brian");
        AddOtherLobby("High Rollers", 8, 20000, "Chen", "Dora", "Eli");
        // The frame after EndScene runs before the first Print, so the first printout already
        // reflects one frame.
        Engine.EndScene();
        Engine.Frame();
        output.WriteLine("Lobby scene. Type: name TEXT, create, list, buyin N, signin");
        Print();
    }

    /// <summary>
    /// Creates a public lobby through LobbyService and blocks on .Result. The stake is stored as
    /// public data under Stake as a string, so 5000 becomes "5000". Each name then becomes a Player
    /// appended to the returned lobby's Players list, with id device-NAME and a member-visible
    /// PlayerName.
    /// </summary>
    private static void AddOtherLobby(string name, int maxPlayers, int stake, params string[] playerNames)
    {
        var stakeData = new Dictionary<string, DataObject> { ["Stake"] = new DataObject(DataObject.VisibilityOptions.Public, stake.ToString()) };
        Lobby lobby = LobbyService.Instance.CreateLobbyAsync(name, maxPlayers, new CreateLobbyOptions { IsPrivate = false, Data = stakeData }).Result;
        foreach (string playerName in playerNames)
        {
            lobby.Players.Add(new Unity.Services.Lobbies.Models.Player("device-" + playerName, new Dictionary<string, PlayerDataObject>
            {
                ["PlayerName"] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, playerName),
            }));
        }
    }

    /// <summary>
    /// Feeds every input line to Command until ReadLine returns null at the end of input.
    /// </summary>
    public void Run(TextReader input)
    {
        string line;
        while ((line = input.ReadLine()) != null) Command(line);
    }

    public void Command(string line)
    {
        line = line.Trim();
        output.WriteLine("> " + line);
        // The first space-separated word, lower-cased, picks the case, and the rest of the line,
        // trimmed, is its argument. "NAME  Friday table" sets the name to "Friday table", while an
        // empty line gives the empty word and falls to the usage message.
        string word = line.Split(' ')[0].ToLowerInvariant();
        string rest = line.Substring(word.Length).Trim();
        switch (word)
        {
            case "name":
                // Typing is refused while the field or any of its parents is inactive.
                if (!nameField.gameObject.activeInHierarchy) { output.WriteLine("The lobby name field is not shown."); return; }
                nameField.text = rest;
                break;
            case "create":
                // A refused click has already printed its reason, and returning skips the frame
                // and the Print.
                if (!Click(createButton)) return;
                break;
            case "list":
                multiplayerUI.RefreshPublicLobbies();
                break;
            case "buyin":
                List<Transform> entries = Entries();
                // n counts from 1 over the active entries. With two entries, "buyin 2" clicks
                // entries[1], while "buyin 0", "buyin 3" or "buyin x" print the allowed range and
                // return.
                if (!int.TryParse(rest, out int n) || n < 1 || n > entries.Count) { output.WriteLine($"No public lobby {rest}: type buyin 1..{entries.Count}."); return; }
                // The scene file's persistent onClick of the entry's Buy In button (listeners are not cloned by the stand-in).
                if (!Click(entries[n - 1].Find("Buy In").GetComponent<Button>(), entries[n - 1].GetComponent<PublicLobby>().EnableBuyInLobby)) return;
                break;
            case "signin":
                // The host's part, as the login form would: the account signs in on this device and the tab closes.
                AuthenticationService.Instance.SignInAnonymouslyAsync().Wait();
                loginTab.SetActive(false);
                output.WriteLine($"Signed in as player {AuthenticationService.Instance.PlayerId}.");
                break;
            default:
                output.WriteLine("Type one of: name TEXT, create, list, buyin N, signin");
                return;
        }
        // Reached only by accepted commands; every early return above skips this frame and the
        // Print.
        Engine.Frame();
        Print();
    }

    /// <summary>
    /// Refuses a button that is inactive in the hierarchy or not interactable, printing a message
    /// and returning false. Otherwise it runs the onClick listeners first, then persistentCall if
    /// one is given, and returns true.
    /// </summary>
    private bool Click(Button button, System.Action persistentCall = null)
    {
        if (!button.gameObject.activeInHierarchy || !button.interactable)
        {
            output.WriteLine($"{button.name} is not shown.");
            return false;
        }
        button.onClick.Invoke();
        persistentCall?.Invoke();
        return true;
    }

    /// <summary>
    /// The container's direct children whose own active flag is set, in child order. Because Print
    /// numbers exactly these, the buyin number matches the number shown.
    /// </summary>
    private List<Transform> Entries() =>
        multiplayerUI.publicLobbyContainer.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();

    private void Print()
    {
        // Debug.Lines stays locked while it is read and counted, so the skip and the new count
        // refer to the same contents.
        lock (Debug.Lines)
        {
            foreach (string line in Debug.Lines.Skip(logLinesShown)) output.WriteLine("  console: " + line);
            logLinesShown = Debug.Lines.Count;
        }
        foreach ((string label, GameObject panel) in panels)
        {
            if (panel.activeInHierarchy) output.WriteLine($"  {label}: {Texts(panel.transform)}");
        }
        output.WriteLine("  Public lobbies:");
        List<Transform> entries = Entries();
        for (int i = 0; i < entries.Count; i++) output.WriteLine($"    {i + 1}. {Texts(entries[i])}");
    }

    // What the player sees under a node: texts, input fields "as typed" and [buttons], active ones only.
    private static string Texts(Transform node)
    {
        var parts = new List<string>();
        foreach (Transform child in node)
        {
            if (!child.gameObject.activeSelf) continue;
            // The input field is checked before plain text. The extra != null after each
            // is-pattern applies UnityEngine.Object's equality operator, which the pattern itself
            // does not call. An empty text shows as "" so that it still takes a place.
            if (child.GetComponent<TMP_InputField>() is TMP_InputField field && field != null) parts.Add($"{child.name} \"{field.text}\"");
            else if (child.GetComponent<TMP_Text>() is TMP_Text text && text != null) parts.Add(string.IsNullOrEmpty(text.text) ? "\"\"" : text.text);
            else if (child.GetComponent<Button>() != null) parts.Add($"[{child.name}]");
            else if (child.childCount > 0) parts.Add(Texts(child));
        }
        // Empty strings come only from nested nodes that showed nothing; dropping them keeps empty
        // " | " gaps out of the line.
        return string.Join(" | ", parts.Where(p => p != ""));
    }
}
