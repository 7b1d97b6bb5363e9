using UnityEngine.UI;
using TMPro;
using UnityEngine;
using Unity.Netcode;
using Unity.Collections;

public class Player : MonoBehaviour
{
    public PlayerCore Core { get; private set; }
    public bool HasPerformedAction;
    public string playerName;
    public int playerMoney;
    public int playerImageIndex;
    public bool hasFolded;
    public string playerHandDescription;
    public float playerHandStrength;
    public int currentBet;

    private void Awake()
    {
        Core = gameObject.GetComponent<PlayerCore>();
    }

    public void PostBlind(int blindAmount)
    {
        // Only a stack strictly larger than the blind keeps chips; an exact match also takes the
        // else branch, so a seat with 20 posting a 20 blind goes all-in and plays the hand for the pot.
        if (playerMoney > blindAmount)
        {
            playerMoney -= blindAmount;
            GameManager.Instance.AddToPot(blindAmount);
        }
        else
        {
            // Pot gets the whole remaining stack before it is zeroed; reversing these two lines
            // would add nothing to the pot.
            GameManager.Instance.AddToPot(playerMoney);
            playerMoney = 0;
        }

        Core.UpdateMoneyUI();
    }

}
