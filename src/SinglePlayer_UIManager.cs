using UnityEngine;

/// <summary>
/// The solo action screen; its buttons call BaseGameMode.PlayerAction_*.
/// </summary>
public class SinglePlayer_UIManager : MonoBehaviour
{
    public static SinglePlayer_UIManager Instance { get; private set; }

    public GameObject actionScreen;
    public BaseLogic BaseLogic;

    private void Awake()
    {
        Instance = this;
    }

    public void ToggleActionScreen(bool status)
    {
        actionScreen.SetActive(status);
    }
}
