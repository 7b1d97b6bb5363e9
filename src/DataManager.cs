using UnityEngine;

/// <summary>
/// Keeps the chosen lobby and its stake from the lobby screen into the game scene.
/// </summary>
public class DataManager : MonoBehaviour
{
    public static DataManager Instance { get; private set; }

    public int BuyInPrice;
    public string LobbyName;
    public string LobbyId;

    private void Awake()
    {
        // One DataManager lives across scene loads; a scene's own copy gives way to it.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void SetGameData(string lobbyName, int stake, string lobbyId)
    {
        LobbyName = lobbyName;
        BuyInPrice = stake;
        LobbyId = lobbyId;
    }
}
