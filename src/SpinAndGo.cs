using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Solo Spin &amp; Go: a prize drawn as a multiple of the buy-in, shown on the slot machine, then
/// hands against AI seats until one seat holds all the chips or the human is knocked out.
/// </summary>
public class SpinAndGo : BaseGameMode
{
    public static SpinAndGo Instance { get; private set; }

    public List<int> prizeMultipliers = new List<int> { 2, 3, 5, 10 };

    public GameObject resultPanel;
    public TextMeshProUGUI resultText;

    private void Awake()
    {
        Instance = this;
    }

    public override void Initialize(GameManager gameManager)
    {
        base.Initialize(gameManager);

        int multiplier = prizeMultipliers[UnityEngine.Random.Range(0, prizeMultipliers.Count)];
        RewardAmount = DataManager.Instance.BuyInPrice * multiplier;
        SlotMachine.Instance.SpinAndShow(RewardAmount);

        SpawnPlayers();
        DealHoleCards();
    }

    public void AnnounceSpinAndGoResults(string message)
    {
        resultPanel.SetActive(true);
        resultText.text = message;
    }

    public void AwardSpinAndGoWinner(PlayerCore winner)
    {
        AnnounceSpinAndGoResults($"{winner.GetPlayerName()} won {RewardAmount}!");
    }
}
