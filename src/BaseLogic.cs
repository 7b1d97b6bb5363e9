using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the action buttons; each one is enabled only when the current player may take that action.
/// The buttons' onClick listeners are set in the scene.
/// </summary>
public class BaseLogic : MonoBehaviour
{
    public Button checkButton;
    public Button callButton;
    public Button betButton;
    public Button doubleButton;
    public Button minButton;
    public Button halfPotButton;
    public Button potButton;
    public Button allInButton;
    public Button foldButton;

    public void UpdateUI()
    {
        PlayerCore player = GameManager.Instance.currentPlayer;

        checkButton.interactable = player.CheckButton_Eligible();
        callButton.interactable = player.CallButton_Eligible();
        betButton.interactable = player.BetButton_Eligible();
        doubleButton.interactable = player.RaiseButton_Eligible();
        minButton.interactable = player.MinButton_Eligible();
        halfPotButton.interactable = player.HalfPotButton_Eligible();
        potButton.interactable = player.PotButton_Eligible();
        allInButton.interactable = player.AllInButton_Eligible();
        foldButton.interactable = player.FoldButton_Eligible();
    }
}
