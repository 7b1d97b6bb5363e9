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

    public async void CreateLobby(string lobbyName, int maxPlayers, bool isPrivate)
    {
        try
        {
            // The lobby service needs initialised services and a signed-in player; the host joins
            // anonymously when nobody has signed in yet.
            await UnityServices.InitializeAsync();
            if (!AuthenticationService.Instance.IsSignedIn)
            {
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
            }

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
            Debug.Log($"Created lobby {lobby.Name} ({lobby.LobbyCode}) for {lobby.MaxPlayers} players.");
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to create lobby {lobbyName}: {ex.Message}");
        }
    }
}
