// The Spin & Go scene built in code as Unity would load it, and the text screen that plays it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the Spin &amp; Go scene in code and plays it from a text reader and writer. Run steps
/// frames, prints prize, winner and result changes, and prompts whenever the action screen opens.
/// </summary>
public class SpinGame
{
    public GameManager GameManager;
    public SpinAndGo Mode;
    public SinglePlayer_UIManager ActionUI;
    public Button LeaveButton;
    public SlotMachine Slots;
    public string LoadedScene;

    // The game's server stand-in, one per process; the MoneyTransactionsManager reads the house balance from it.
    private static GameServer server;
    /// <summary>
    /// Kept so PrintTable can read the round label's text.
    /// </summary>
    private readonly TMPro.TextMeshProUGUI roundText;
    private readonly TextReader input;
    private readonly TextWriter output;

    public SpinGame(TextReader input, TextWriter output, int buyIn = 500)
    {
        this.input = input;
        this.output = output;
        Engine.Reset();
        // Any scene request only records the name, which Run then returns.
        Engine.SceneLoader = scene => LoadedScene = scene;
        // The static field is filled by ??= only when null, so the first SpinGame creates the
        // server and later ones in the same process reuse it.
        PlayerPrefs.SetString("ApiBaseUrl", (server ??= new GameServer()).Url);
        Engine.BeginScene();

        var canvas = SceneKit.Node("Canvas").transform;
        GameManager = SceneKit.GameManager(GameManager.GameMode.SpinAndGo, canvas);

        Mode = SceneKit.Add<SpinAndGo>("SpinAndGo");
        SceneKit.Set(Mode, "playerPrefab", SceneKit.Seat(false));
        Mode.dealerButton = SceneKit.Node("DealerButton", canvas);
        Mode.availableNames = new List<string> { "Ava", "Ben", "Cleo", "Dan", "Eve" };
        Mode.WinnerCardUI = SceneKit.Text("WinnerText", canvas);
        Mode.communityDeck = SceneKit.Node("Community_Cards", canvas).transform;
        Mode.handDescriptionUI = SceneKit.Text("HandDescription", canvas);
        Mode.PotUI = SceneKit.Text("Pot", canvas);
        var chips = SceneKit.Add<ChipSystem>("PotChips", canvas);
        chips.amountText = SceneKit.Text("PotChipsAmount", chips.transform);
        SceneKit.Set(Mode, "chipSystem", chips);
        roundText = SceneKit.Text("Round", canvas);
        SceneKit.Set(Mode, "roundNumberUI", roundText);
        // The result panel starts hidden; Run ends as soon as it becomes active.
        Mode.resultPanel = SceneKit.Node("ResultPanel", canvas);
        Mode.resultText = SceneKit.Text("ResultText", Mode.resultPanel.transform);
        Mode.resultPanel.SetActive(false);
        SceneKit.Set(GameManager, "spinAndGoMode", Mode);

        SceneKit.Add<PlayerActions>("PlayerActions");
        ActionUI = SceneKit.Add<SinglePlayer_UIManager>("SinglePlayer_UIManager", canvas);
        ActionUI.BaseLogic = SceneKit.ActionScreen(ActionUI.transform, new Dictionary<string, Action>
        {
            ["check"] = Mode.PlayerAction_Check, ["call"] = Mode.PlayerAction_Call, ["bet"] = Mode.PlayerAction_Bet,
            ["double"] = Mode.PlayerAction_Double, ["min"] = Mode.PlayerAction_BetMin, ["half"] = Mode.PlayerAction_BetHalfPot,
            ["pot"] = Mode.PlayerAction_BetPot, ["allin"] = Mode.PlayerAction_All_In, ["fold"] = Mode.PlayerAction_Fold,
        });
        ActionUI.actionScreen = ActionUI.BaseLogic.gameObject;
        // The leave word in SceneKit.Prompt clicks this button, which calls Mode.GotoLobby.
        LeaveButton = SceneKit.Button("Leave", canvas, Mode.GotoLobby);

        SceneKit.Add<MultiplayerManager>("MultiplayerManager").activeGameMode = MultiplayerGameMode.Normal;
        SceneKit.Add<DataManager>("DataManager").BuyInPrice = buyIn;
        SceneKit.Add<MoneyTransactionsManager>("MoneyTransactionsManager");
        SceneKit.Add<AdvancedPokerHandEvaluator>("AdvancedPokerHandEvaluator");
        Slots = SceneKit.SlotMachine(4);

        Engine.EndScene();
    }

    /// <summary>Runs frames until the game ends or the scene changes; returns the result or the scene asked for.</summary>
    public string Run(float maxSeconds = 36000f, Action eachFrame = null)
    {
        // prompted and inputOver work as in OnlineGame.Run. prizeShown and prizeShownAt make the
        // prize line print once.
        bool prompted = false, inputOver = false, prizeShown = false;
        string winnerText = "";
        float prizeShownAt = -1;
        while (Time.time < maxSeconds)
        {
            Engine.Frame(0.05f);
            eachFrame?.Invoke();
            if (LoadedScene != null)
            {
                output.WriteLine($"Scene loaded: {LoadedScene}");
                return LoadedScene;
            }
            // The strips stop on the prize within 4 s of the spin's end.
            if (Slots.ShownText != "" && prizeShownAt < 0) prizeShownAt = Time.time + 4.5f;
            // prizeShownAt is set once, 4.5 seconds after the slot text first appears, and the
            // prize line prints on the first frame at or past that time.
            if (prizeShownAt > 0 && Time.time >= prizeShownAt && !prizeShown)
            {
                prizeShown = true;
                output.WriteLine($"Prize on the slot strips: [{string.Join(" ", Slots.strips.Select(SceneKit.StripSymbol))}]  (prize {Mode.RewardAmount})");
            }
            if (Mode.WinnerCardUI.text != winnerText)
            {
                winnerText = Mode.WinnerCardUI.text;
                if (winnerText != "") output.WriteLine($"*** {winnerText.Trim()}");
            }
            if (Mode.resultPanel.activeSelf)
            {
                output.WriteLine($"=== {Mode.resultText.text}");
                return Mode.resultText.text;
            }
            bool screenOpen = ActionUI.actionScreen.activeSelf;
            if (screenOpen && !prompted && !inputOver) inputOver = !Prompt();
            prompted = screenOpen;
        }
        output.WriteLine("(time limit reached)");
        return null;
    }

    private bool Prompt()
    {
        PrintTable();
        return SceneKit.Prompt(input, output, ActionUI.BaseLogic, LeaveButton, "");
    }

    private void PrintTable()
    {
        output.WriteLine();
        output.WriteLine($"{roundText.text} | {Mode.PotUI.text} | highest bet {Mode.currentHighestBet} | Board: {Cards(Mode.communityDeck)}");
        foreach (PlayerCore seat in Mode.AllPlayers)
            output.WriteLine(SceneKit.SeatLine(seat, GameManager.currentPlayer, Mode.dealerButton.transform.parent == seat.FindButtonPosition() ? " (D)" : ""));
        if (Mode.handDescriptionUI.text != "") output.WriteLine($"Your hand: {Mode.handDescriptionUI.text}");
    }

    /// <summary>The cards under a transform as the screen shows them; a card back shows as ??.</summary>
    public static string Cards(Transform parent)
    {
        // Children without an Image or without a sprite are skipped. The sprite named Back shows
        // as ?? and any other sprite shows by its name.
        var names = new List<string>();
        foreach (Transform child in parent)
        {
            var image = child.GetComponent<Image>();
            if (image != null && image.sprite != null) names.Add(image.sprite.name == "Back" ? "??" : image.sprite.name);
        }
        return string.Join(" ", names);
    }
}
