/*
 * Creates a Unity Lobby hosted by the signed-in player and hands the result to the rest of the
 * game. The host's name and money come from PrefsHelper and the stake from DataManager. Once the
 * service answers, the lobby goes to MultiplayerManager.joinedLobby, and its returned name and id
 * go back into DataManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;

public class LobbyManager : MonoBehaviour
{
    public static LobbyManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Being async void, it gives control back to the caller at the first await, and the caller
    /// cannot await it or observe a failure; every exception is logged in the catch.
    /// </summary>
    public async void CreateLobby(string lobbyName, int maxPlayers, bool isPrivate)
    {
        try
        {
            // Signing in is the login's part (AuthManager): creating a lobby does not sign anyone in,
            // so Buy In still asks a player who has not logged in to do so.
            await UnityServices.InitializeAsync();

            // One string serves both as the public Stake that the lobby list shows and as the
            // host's money when no PlayerMoney pref is stored.
            string stake = DataManager.Instance.BuyInPrice.ToString();

            Unity.Services.Lobbies.Models.Player hostPlayer = new Unity.Services.Lobbies.Models.Player(
                id: AuthenticationService.Instance.PlayerId,
                data: new Dictionary<string, PlayerDataObject>
                {
                    { "PlayerName", new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, PrefsHelper.GetString("Username", "Guest")) },
                    { "PlayerMoney", new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, PrefsHelper.GetString("PlayerMoney", stake)) },
                    { "PlayerAvatar", new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, "0") }
                });

            CreateLobbyOptions options = new CreateLobbyOptions
            {
                IsPrivate = isPrivate,
                Player = hostPlayer,
                Data = new Dictionary<string, DataObject>
                {
                    { "Stake", new DataObject(DataObject.VisibilityOptions.Public, stake) }
                }
            };

            Lobby lobby = await LobbyService.Instance.CreateLobbyAsync(lobbyName, maxPlayers, options);
            MultiplayerManager.Instance.joinedLobby = lobby;
            // The id stored here is what MultiplayerManager later uses to fetch this lobby in the
            // game scene.
            DataManager.Instance.SetGameData(lobby.Name, DataManager.Instance.BuyInPrice, lobby.Id);
            Debug.Log($"Created lobby {lobby.Name} ({lobby.LobbyCode}) for {lobby.MaxPlayers} players.");
        }
        catch (Exception ex)
        {
            // Any failure before the lobby is created leaves joinedLobby and DataManager
            // untouched.
            Debug.LogError($"Failed to create lobby {lobbyName}: {ex.Message}");
        }
    }
}
