/*
 * Runs the lobby screen: Start hides the template entry and the buy-in panel, then fills the
 * public list by cloning the template once per lobby that the Lobby service query returns. The
 * buy-in panel shows DataManager's lobby name and stake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;

public class Multiplayer_UI : MonoBehaviour
{
    public static Multiplayer_UI Instance { get; private set; }

    [Header("Buy In")]
    public GameObject buyInPanel;
    public TextMeshProUGUI buyInLobbyNameUI;
    public TextMeshProUGUI buyInStakeUI;

    [Header("Public Lobbies")]
    public Transform publicLobbyTemplate;
    public Transform publicLobbyContainer;

    /// <summary>
    /// Only clones are tracked, so clearing never destroys the template.
    /// </summary>
    private List<GameObject> publicLobbyEntries = new List<GameObject>();

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        publicLobbyTemplate.gameObject.SetActive(false);
        buyInPanel.SetActive(false);
        RefreshPublicLobbies();
    }

    public void ShowMultiplayerBuyIn()
    {
        buyInLobbyNameUI.text = DataManager.Instance.LobbyName;
        // A BuyInPrice of 5000 reads "Stake-in: UGX 5000".
        buyInStakeUI.text = "Stake-in: UGX " + DataManager.Instance.BuyInPrice;
        buyInPanel.SetActive(true);
    }

    // One PublicLobby entry per public lobby in the lobby service; earlier entries are replaced.
    public async void RefreshPublicLobbies()
    {
        try
        {
            QueryResponse response = await LobbyService.Instance.QueryLobbiesAsync();

            // Old entries are removed only after the query has succeeded, so a failed query leaves
            // the previous list shown.
            foreach (GameObject entry in publicLobbyEntries)
            {
                Destroy(entry);
            }
            publicLobbyEntries.Clear();

            foreach (Lobby lobby in response.Results)
            {
                GameObject entry = Instantiate(publicLobbyTemplate.gameObject, publicLobbyContainer);
                entry.SetActive(true);
                // A lobby lacking a Stake entry throws KeyNotFoundException here; the catch logs
                // it, and the entries made so far stay.
                entry.GetComponent<PublicLobby>().UpdatePublicLobbyUI(lobby.Name, lobby.Players.Count, lobby.MaxPlayers, lobby.Data["Stake"].Value, lobby.Id);
                publicLobbyEntries.Add(entry);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to list public lobbies: {ex.Message}");
        }
    }
}
