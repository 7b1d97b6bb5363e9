// Helpers the host uses to build a scene's objects in code, the way Unity would load them from a scene file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public static class SceneKit
{
    /// <summary>
    /// Makes a named GameObject, parented only when a parent is given; with null it stays a root
    /// object.
    /// </summary>
    public static GameObject Node(string name, Transform parent = null)
    {
        var node = new GameObject(name);
        if (parent != null) node.transform.SetParent(parent);
        return node;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component => Node(name, parent).AddComponent<T>();

    public static TextMeshProUGUI Text(string name, Transform parent) => Add<TextMeshProUGUI>(name, parent);

    public static Button Button(string name, Transform parent, Action onClick)
    {
        var button = Add<Button>(name, parent);
        button.onClick.AddListener(() => onClick());
        return button;
    }

    /// <summary>Sets a serialized field, private ones too, as the scene file would.</summary>
    public static void Set(object target, string field, object value) => Engine.Set(target, field, value);

    /// <summary>A blank placeholder sprite named after what it shows.</summary>
    public static Sprite Blank(string name) => Sprite.Create(name);

    /// <summary>
    /// Cache of the card assets, filled by the first Cards call and kept for the rest of the
    /// process.
    /// </summary>
    private static List<Card> cards;

    /// <summary>The 52 card assets (made once, as assets are), each with a blank placeholder sprite named after the card.</summary>
    public static List<Card> Cards()
    {
        // Every call hands out a new list over the same card objects. Shuffling or removing from
        // one list leaves the cache and other lists unchanged, while changes to a card itself are
        // seen everywhere.
        if (cards != null) return new List<Card>(cards);
        cards = new List<Card>();
        foreach (Suit suit in Enum.GetValues(typeof(Suit)))
        {
            foreach (Rank rank in Enum.GetValues(typeof(Rank)))
            {
                var card = ScriptableObject.CreateInstance<Card>();
                card.Suit = suit;
                card.Rank = rank;
                // The card and its sprite are both named by the card's poker notation, which is
                // what SpinGame.Cards prints for a face-up card.
                card.name = card.GetFullPokerNotation();
                card.CardSprite = Blank(card.name);
                cards.Add(card);
            }
        }
        return new List<Card>(cards);
    }

    /// <summary>GameManager with its Deck, Chips, card database and six spawn positions.</summary>
    public static GameManager GameManager(GameManager.GameMode mode, Transform table)
    {
        var node = Node("GameManager");
        var gameManager = node.AddComponent<GameManager>();
        // The deck gets its own list from Cards, and the card database then shares that same list
        // instance.
        node.AddComponent<Deck>().cardDeck = Cards();
        node.AddComponent<Chips>();
        gameManager.currentGameMode = mode;
        gameManager.cardDatabase = ScriptableObject.CreateInstance<CardDatabase>();
        gameManager.cardDatabase.AllCards = node.GetComponent<Deck>().cardDeck;
        // Six spawn points under the table, each with a Button_Position child. SpinGame compares
        // the dealer button's parent with a seat's button position to mark the dealer.
        gameManager.spawnPositions = new Transform[6];
        for (int i = 0; i < 6; i++)
        {
            gameManager.spawnPositions[i] = Node($"Spawn_{i}", table).transform;
            Node("Button_Position", gameManager.spawnPositions[i]);
        }
        return gameManager;
    }

    /// <summary>The seat prefab: the components and UI parts that PlayerCore names.</summary>
    public static GameObject Seat(bool networked)
    {
        var seat = Node("Player");
        // The networked prefab gets NetworkObject and NetworkPlayer, the offline one gets Player.
        // Both get PlayerCore, and only the networked one is switched to Multiplayer mode.
        if (networked)
        {
            seat.AddComponent<NetworkObject>();
            seat.AddComponent<NetworkPlayer>();
        }
        else
        {
            seat.AddComponent<Player>();
        }
        var core = seat.AddComponent<PlayerCore>();
        if (networked) core.activeMode = PlayerCore.PlayingMode.Multiplayer;
        core.backCardSprite = Blank("Back");
        core.nameText = Text("Name", seat.transform);
        core.ActionText = Text("Action", seat.transform);
        core.moneyText = Text("Money", seat.transform);
        core.playerImageUI = Add<Image>("Avatar", seat.transform);
        core.winningBillboard = Node("WinningBillboard", seat.transform);
        core.winningUI = Text("WinningText", core.winningBillboard.transform);
        core.progressBarImage = Add<Image>("ProgressBar", seat.transform);
        core.handUI = Node("Hand", seat.transform).transform;
        core.playerSprites = new List<Sprite>();
        // Six avatar sprites, Avatar_0 to Avatar_5.
        for (int i = 0; i < 6; i++) core.playerSprites.Add(Blank($"Avatar_{i}"));
        Engine.MarkPrefab(seat);
        return seat;
    }

    /// <summary>The action screen and its buttons; the clicks go to the given actions.</summary>
    public static BaseLogic ActionScreen(Transform parent, Dictionary<string, Action> clicks)
    {
        // clicks must hold all nine keys used below, or the lookup throws KeyNotFoundException.
        var screen = Add<BaseLogic>("ActionScreen", parent);
        screen.checkButton = Button("Check", screen.transform, clicks["check"]);
        screen.callButton = Button("Call", screen.transform, clicks["call"]);
        screen.betButton = Button("Bet", screen.transform, clicks["bet"]);
        screen.doubleButton = Button("Double", screen.transform, clicks["double"]);
        screen.minButton = Button("Min", screen.transform, clicks["min"]);
        screen.halfPotButton = Button("HalfPot", screen.transform, clicks["half"]);
        screen.potButton = Button("Pot", screen.transform, clicks["pot"]);
        screen.allInButton = Button("AllIn", screen.transform, clicks["allin"]);
        screen.foldButton = Button("Fold", screen.transform, clicks["fold"]);
        // The screen starts inactive; the Run loops prompt only when it becomes active.
        screen.gameObject.SetActive(false);
        return screen;
    }

    /// <summary>The Spin &amp; Go slot machine: strips of digits 0-9, Thousand and Blank.</summary>
    public static SlotMachine SlotMachine(int stripCount)
    {
        var machine = Add<SlotMachine>("SlotMachine");
        machine.slotStripData = machine.gameObject.AddComponent<SlotStripData>();
        // The entry order fixes each index: 0 to 9 are the digits, 10 is Thousand and 11 is Blank,
        // which StripSymbol relies on.
        for (int digit = 0; digit <= 9; digit++)
            machine.slotStripData.entries.Add(new StripEntry { entryCategory = StripEntry.EntryCategory.Number, sprite = Blank(digit.ToString()) });
        machine.slotStripData.entries.Add(new StripEntry { entryCategory = StripEntry.EntryCategory.Thousand, sprite = Blank("Thousand") });
        machine.slotStripData.entries.Add(new StripEntry { entryCategory = StripEntry.EntryCategory.Blank, sprite = Blank("Blank") });

        var entryPrefab = Node("StripEntry");
        entryPrefab.AddComponent<Image>();
        Engine.MarkPrefab(entryPrefab);

        machine.strips = new List<SlotStrip>();
        for (int i = 0; i < stripCount; i++)
        {
            var strip = Add<SlotStrip>($"Strip_{i}", machine.transform);
            strip.stripEntryPrefab = entryPrefab;
            strip.stripWheel = Add<VerticalLayoutGroup>("Wheel", strip.transform);
            // With spacing 20 and skipping factor 120, each entry takes a step of 100 in
            // StripSymbol.
            strip.stripEntrySpacing = 20;
            strip.skippingFactor = 120;
            machine.strips.Add(strip);
        }
        return machine;
    }

    /// <summary>What a strip shows: the symbol its padding has scrolled to.</summary>
    public static string StripSymbol(SlotStrip strip)
    {
        // skippingFactor must differ from stripEntrySpacing, or step is zero. With step 100, a
        // padding.top of -300 gives index 3 and "3", -1000 gives "K" and -1100 gives "_". Division
        // truncates, so -350 also gives 3, and a top of 100 or more gives a negative index and
        // "?".
        int step = strip.skippingFactor - strip.stripEntrySpacing;
        int index = -strip.stripWheel.padding.top / step;
        // global:: is needed because this class's SlotMachine method hides the SlotMachine type by
        // name here.
        var entries = global::SlotMachine.Instance.slotStripData.entries;
        if (index < 0 || index >= entries.Count) return "?";
        return entries[index].entryCategory switch
        {
            StripEntry.EntryCategory.Number => index.ToString(),
            StripEntry.EntryCategory.Thousand => "K",
            _ => "_",
        };
    }

    /// <summary>The action screen's buttons by the word that clicks them.</summary>
    public static Dictionary<string, Button> Buttons(BaseLogic ui) => new Dictionary<string, Button>
    {
        ["check"] = ui.checkButton, ["call"] = ui.callButton, ["bet"] = ui.betButton, ["double"] = ui.doubleButton,
        ["min"] = ui.minButton, ["half"] = ui.halfPotButton, ["pot"] = ui.potButton, ["allin"] = ui.allInButton,
        ["fold"] = ui.foldButton,
    };

    /// <summary>Reads typed words until one clicks an enabled button (or leave); false at the end of input.</summary>
    public static bool Prompt(TextReader input, TextWriter output, BaseLogic ui, Button leave, string heading)
    {
        // Only interactable buttons are listed. Every known word is still accepted, and a disabled
        // one is answered with a message and another read.
        var buttons = Buttons(ui);
        output.WriteLine(heading + "Buttons: " + string.Join(" ", buttons.Where(b => b.Value.interactable).Select(b => b.Key)) + " leave");
        while (true)
        {
            output.Write("> ");
            string line = input.ReadLine();
            if (line == null)
            {
                output.WriteLine("(end of input: the clock runs on)");
                return false;
            }
            // Input is trimmed and lower-cased, so " CALL " clicks call; leave is checked first
            // and is offered at every prompt.
            line = line.Trim().ToLowerInvariant();
            if (line == "leave")
            {
                leave.onClick.Invoke();
                return true;
            }
            if (!buttons.TryGetValue(line, out Button button))
            {
                output.WriteLine("Unknown command. Type one of: " + string.Join(" ", buttons.Keys) + " leave");
                continue;
            }
            if (!button.interactable)
            {
                output.WriteLine($"{line} is disabled now.");
                continue;
            }
            button.onClick.Invoke();
            return true;
        }
    }

    /// <summary>One seat as the table shows it: turn arrow, name, money, last action, cards, then the marks given.</summary>
    public static string SeatLine(PlayerCore seat, PlayerCore current, string marks)
    {
        // The name is left-aligned to 8 characters, the money right-aligned to 6 and the action
        // left-aligned to 8, so the seats line up in columns. The marks come before the folded
        // note.
        string turn = seat == current ? "->" : "  ";
        string folded = seat.GetFoldStatus() ? " (folded)" : "";
        return $"{turn} {seat.nameText.text,-8} {seat.moneyText.text,6}  {seat.ActionText.text,-8} {SpinGame.Cards(seat.handUI)}{marks}{folded}";
    }
}
