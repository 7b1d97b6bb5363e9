/*
 * Runs the create-lobby screen: Awake publishes the component as Instance and wires the create
 * button, Start shows the create panel with reset labels, and a click passes the typed name to
 * LobbyManager, then swaps to the lobby panel. OnDestroy unhooks the listener added in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;

public class LobbyUIManager : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField] private TMP_InputField lobbyNameInputField;
    [SerializeField] private Button createLobbyButton;
    [SerializeField] private TMP_Text lobbyNameView;
    [SerializeField] private TMP_Text playerCountText;
    [SerializeField] private TMP_Text lobbyJoinCodeText;

    [Header("Panels")]
    [SerializeField] private GameObject createLobbyPannel;
    [SerializeField] private GameObject lobbyPanel;
    [SerializeField] private Transform lobbySingleTemplate;
    [SerializeField] private Transform container;

    public static LobbyUIManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;

        if (createLobbyButton != null)
        {
            createLobbyButton.onClick.AddListener(OnCreateLobbyButtonClicked);
        }
    }

    private void Start()
    {
        lobbySingleTemplate.gameObject.SetActive(false);
        createLobbyPannel.SetActive(true);
        lobbyPanel.SetActive(false);

        lobbyNameView.text = null;
        playerCountText.text = "0/0";
        lobbyJoinCodeText.text = "";
    }

    private void OnDestroy()
    {
        if (createLobbyButton != null)
        {
            createLobbyButton.onClick.RemoveListener(OnCreateLobbyButtonClicked);
        }
    }

    private void OnCreateLobbyButtonClicked()
    {
        string playerLobbyName = lobbyNameInputField.text;
        // A null or empty name stops here with a warning, and the create panel stays shown.
        if (string.IsNullOrEmpty(playerLobbyName))
        {
            Debug.LogWarning("Lobby name cannot be empty.");
            return;
        }
        // Every lobby made from this button holds 8 players and is public.
        int playerMaxPlayerCount = 8;
        bool isPrivate = false;
        LobbyManager.Instance.CreateLobby(playerLobbyName, playerMaxPlayerCount, isPrivate);
        // The panels switch as soon as CreateLobby returns; its outcome is not checked here.
        lobbyNameView.text = playerLobbyName;
        lobbyPanel.SetActive(true);
        createLobbyPannel.SetActive(false);
    }
}
