// The online modes (Play with Friends, Tournament): the lobby, the other devices' part (friends join the lobby and
// connect), the game scene built in code as Unity would load it, and the text screen that plays every seat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Netcode;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Sets up an online game end to end. It signs in and creates a lobby through LobbyScreen, starts
/// the host session, then joins and connects each friend seat. It then requests the game scene,
/// which the SceneLoader hook builds in code. Run steps frames and prompts for each turn until a
/// reward is recorded or another scene is requested, and Dispose tears everything down.
/// </summary>
public class OnlineGame : IDisposable
{
    /// <summary>
    /// Names for the seats after the host's; with five names, players can be at most 6, which also
    /// matches the six spawn positions.
    /// </summary>
    public static readonly string[] FriendNames = { "Ann", "Bob", "Cid", "Dee", "Eli" };
    public readonly GameServer Server = new GameServer();
    public GameManager GameManager;
    public NetworkedGameMode Mode;
    public Multiplayer_UIManager ActionUI;
    public Button CloseButton;
    public SyncScale Table;
    /// <summary>
    /// Set by the scene loader when any scene other than the game mode's own is requested; Run
    /// returns it as soon as it is non-null.
    /// </summary>
    public string LoadedScene;

    private readonly GameManager.GameMode gameMode;
    private readonly TextReader input;
    private readonly TextWriter output;

    public OnlineGame(TextReader input, TextWriter output, GameManager.GameMode gameMode, int players)
    {
        this.input = input;
        this.output = output;
        this.gameMode = gameMode;

        // The lobby scene: a lobby name typed, Create clicked.
        var lobbyScreen = new LobbyScreen(output);
        PlayerPrefs.SetString("ApiBaseUrl", Server.Url);
        // Sign-in runs before Create, so the lobby is created by a signed-in player. The created
        // lobby is then read back from MultiplayerManager.Instance.joinedLobby.
        lobbyScreen.Command("signin");
        lobbyScreen.Command("name Friday table");
        lobbyScreen.Command("create");
        Lobby lobby = MultiplayerManager.Instance.joinedLobby;
        // The stake comes from the created lobby's Stake data as a string, and each friend joins
        // with that same string as PlayerMoney.
        string stake = lobby.Data["Stake"].Value;
        // Server.PlayerIds maps seat names to ids. The lobby's first player gets 1 and friend i
        // gets i + 1, so with players = 3 Ann is 2 and Bob is 3.
        Server.PlayerIds[lobby.Players[0].Data["PlayerName"].Value] = 1;

        // The host starts the session; the other devices join the lobby and connect.
        SceneKit.Add<NetworkManager>("NetworkManager").StartHost();
        for (int i = 1; i < players; i++)
        {
            string name = FriendNames[i - 1];
            LobbyService.Instance.JoinLobbyByIdAsync(lobby.Id, new JoinLobbyByIdOptions
            {
                Player = new Unity.Services.Lobbies.Models.Player($"friend-{i}", new Dictionary<string, PlayerDataObject>
                {
                    ["PlayerName"] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, name),
                    ["PlayerMoney"] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, stake),
                    ["PlayerAvatar"] = new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, i.ToString()),
                }),
            }).Wait();
            // Each friend connects one client only after its lobby join has finished.
            NetworkManager.Singleton.ConnectClient();
            Server.PlayerIds[name] = i + 1;
        }
        output.WriteLine($"Lobby \"{lobby.Name}\": {string.Join(", ", lobby.Players.Select(p => p.Data["PlayerName"].Value))}; stake {stake}");

        // Routes scene loads: the game mode's own scene name builds the game scene in code, while
        // any other name is only recorded.
        Engine.SceneLoader = scene =>
        {
            if (scene == gameMode.ToString()) BuildGameScene();
            else LoadedScene = scene;
        };
        // The scene is requested as gameMode.ToString(), the same string the loader above
        // compares.
        SceneManager.LoadScene(gameMode.ToString());
    }

    private void BuildGameScene()
    {
        Engine.BeginScene();
        var canvas = SceneKit.Node("Canvas").transform;
        Table = SceneKit.Add<SyncScale>("Table", canvas);
        GameManager = SceneKit.GameManager(gameMode, Table.transform);

        Mode = SceneKit.Add<NetworkedGameMode>(gameMode + "Mode");
        // The seat prefab is the networked one, carrying NetworkObject and NetworkPlayer.
        SceneKit.Set(Mode, "playerPrefab", SceneKit.Seat(true));
        Mode.WinnerCardUI = SceneKit.Text("WinnerText", canvas);
        Mode.communityDeck = SceneKit.Node("Community_Cards", canvas).transform;
        Mode.handDescriptionUI = SceneKit.Text("HandDescription", canvas);
        Mode.PotUI = SceneKit.Text("Pot", canvas);
        Mode.chipSystem = SceneKit.Add<ChipSystem>("PotChips", canvas);
        Mode.chipSystem.amountText = SceneKit.Text("PotChipsAmount", Mode.chipSystem.transform);
        // The close button starts hidden; Run treats its becoming active as the end of the game.
        CloseButton = SceneKit.Button("CloseBtn", canvas, Mode.GoToLobby);
        Mode.CloseBtn = CloseButton.gameObject;
        Mode.CloseBtn.SetActive(false);
        // Tournament puts the mode in GameManager's tournamentMode field; every other mode puts it
        // in playWithFriendsMode.
        SceneKit.Set(GameManager, gameMode == GameManager.GameMode.Tournament ? "tournamentMode" : "playWithFriendsMode", Mode);

        SceneKit.Add<PlayerActions>("PlayerActions");
        ActionUI = SceneKit.Add<Multiplayer_UIManager>("Multiplayer_UIManager", canvas);
        // Each action button calls the mode's matching ServerRpc method directly.
        ActionUI.BaseLogic = SceneKit.ActionScreen(ActionUI.transform, new Dictionary<string, Action>
        {
            ["check"] = Mode.PlayerAction_Check_ServerRpc, ["call"] = Mode.PlayerAction_Call_ServerRpc, ["bet"] = Mode.PlayerAction_Bet_ServerRpc,
            ["double"] = Mode.PlayerAction_Double_ServerRpc, ["min"] = Mode.PlayerAction_BetMin_ServerRpc, ["half"] = Mode.PlayerAction_BetHalfPot_ServerRpc,
            ["pot"] = Mode.PlayerAction_BetPot_ServerRpc, ["allin"] = Mode.PlayerAction_All_In_ServerRpc, ["fold"] = Mode.PlayerAction_Fold_ServerRpc,
        });
        ActionUI.actionScreen = ActionUI.BaseLogic.gameObject;

        var multiplayer = SceneKit.Add<MultiplayerManager>("MultiplayerManager");
        multiplayer.activeGameMode = gameMode == GameManager.GameMode.Tournament ? MultiplayerGameMode.Tournament : MultiplayerGameMode.PlayWithFriends;
        SceneKit.Add<MoneyTransactionsManager>("MoneyTransactionsManager");
        Engine.EndScene();
    }

    /// <summary>Runs frames until the reward is recorded or the scene changes; returns the ultimate winner's line or the scene asked for.</summary>
    public string Run(float maxSeconds = 3600f, Action eachFrame = null)
    {
        // prompted remembers whether the action screen was open on the previous frame, so each
        // opening prompts once. inputOver stops prompting after input ends, while frames keep
        // running.
        bool prompted = false, inputOver = false;
        string winnerText = "", result = null;
        float endAt = -1;
        while (Time.time < maxSeconds)
        {
            Engine.Frame(0.05f);
            eachFrame?.Invoke();
            if (LoadedScene != null)
            {
                output.WriteLine($"Scene loaded: {LoadedScene}");
                return LoadedScene;
            }
            // Each change of the winner text is printed once, with every seat's money and the pot;
            // a change to empty prints nothing.
            if (Mode.WinnerCardUI.text != winnerText)
            {
                winnerText = Mode.WinnerCardUI.text;
                if (winnerText != "") output.WriteLine($"*** {winnerText.Trim()}  ({Chips()})");
            }
            if (result == null && CloseButton.gameObject.activeSelf)
            {
                // The result strips " is the winner!" from the last winner text, so "Ann is the
                // winner!" gives "Ultimate winner: Ann".
                result = $"Ultimate winner: {winnerText.Replace(" is the winner!", "").Trim()}";
                output.WriteLine($"=== {result}");
                // After the close button shows, Run waits for a recorded reward or for Time.time
                // to pass this point, 10 seconds on, and returns the result either way.
                endAt = Time.time + 10f;
            }
            if (result != null && (Server.Rewards.Count > 0 || Time.time > endAt))
            {
                // Rewards are read under a lock on the list, printing one line per reward, or a
                // single line when none was recorded.
                lock (Server.Rewards)
                    output.WriteLine(Server.Rewards.Count == 0 ? "The game's server recorded no reward."
                        : string.Join("\n", Server.Rewards.Select(r => $"The game's server recorded a reward of {r.Amount} to user {r.UserId}.")));
                return result;
            }
            bool screenOpen = ActionUI.actionScreen.activeSelf;
            if (screenOpen && !prompted && !inputOver) inputOver = !Prompt();
            prompted = screenOpen;
        }
        output.WriteLine("(time limit reached)");
        return null;
    }

    /// <summary>
    /// For example "Ann 4500, Bob 5500; pot 0".
    /// </summary>
    private string Chips() => string.Join(", ", Mode.AllPlayers.Select(p => $"{p.GetPlayerName()} {p.GetPlayerMoney()}")) + $"; pot {Mode.GetPotAmount()}";

    private bool Prompt()
    {
        PrintTable();
        // The heading names GameManager.currentPlayer, and the typed word clicks the shared action
        // screen for whoever that is.
        return SceneKit.Prompt(input, output, ActionUI.BaseLogic, CloseButton, $"{GameManager.currentPlayer.GetPlayerName()} to act. ");
    }

    private void PrintTable()
    {
        output.WriteLine();
        // The highest bet is a network value, so it is read through .Value.
        output.WriteLine($"{Mode.PotUI.text} | highest bet {Mode.currentHighestBet.Value} | Board: {SpinGame.Cards(Mode.communityDeck)}");
        foreach (PlayerCore seat in Mode.AllPlayers)
            output.WriteLine(SceneKit.SeatLine(seat, GameManager.currentPlayer, ""));
        if (Mode.handDescriptionUI.text != "") output.WriteLine($"Your hand: {Mode.handDescriptionUI.text}");
    }

    /// <summary>Quits as Unity does: every object is destroyed (OnDestroy unhooks the seats' events), then the server stops.</summary>
    public void Dispose()
    {
        // Destroy takes effect at the end of a frame in Unity, so one frame runs before the server
        // is disposed.
        foreach (GameObject node in GameObject.FindObjectsOfType<GameObject>()) UnityEngine.Object.Destroy(node);
        Engine.Frame();
        Server.Dispose();
    }
}
