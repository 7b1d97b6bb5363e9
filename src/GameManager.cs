/*
 * Routes poker-table reads and writes to the selected game mode. SpinAndGo uses a local
 * BaseGameMode, while PlayWithFriends and Tournament use a NetworkedGameMode. Start picks the mode
 * once from currentGameMode. Afterwards most methods check networkedGameMode first and fall back
 * to activeGameMode. Most networked writes are sent as server RPCs, while local writes change the
 * mode's fields directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Relay;
using Unity.Netcode;
using Unity.Networking.Transport.Relay;
using Unity.Networking.Transport;
using Unity.Services.Lobbies.Models;
using Newtonsoft.Json;


public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set only by the first Awake to run; later instances leave it unchanged and are not
    /// destroyed.
    /// </summary>
    public static GameManager Instance { get; private set; }

    public enum GameMode { SpinAndGo, PlayWithFriends, Tournament }
    public GameMode currentGameMode;

    [SerializeField]
    private BaseGameMode spinAndGoMode;
    [SerializeField]
    private NetworkedGameMode playWithFriendsMode;
    [SerializeField]
    private NetworkedGameMode tournamentMode;

    public BaseGameMode activeGameMode;
    public NetworkedGameMode networkedGameMode;

    public PlayerCore currentPlayer; // Reference to the human player
    public Transform[] spawnPositions;

    public CardDatabase cardDatabase; // Reference to the CardDatabase


    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void Start()
    {
        InitializeGameMode();
    }

    /// <summary>
    /// Only SpinAndGo calls Initialize. The networked cases just store the serialized mode and
    /// leave activeGameMode as it was.
    /// </summary>
    private void InitializeGameMode()
    {
        switch (currentGameMode)
        {
            case GameMode.SpinAndGo:
                activeGameMode = spinAndGoMode;
                activeGameMode.Initialize(this);
                break;
            case GameMode.PlayWithFriends:
                networkedGameMode = playWithFriendsMode;
                break;
            case GameMode.Tournament:
                networkedGameMode = tournamentMode;
                break;
        }
    }

    /// <summary>
    /// Networked values are read through their Value property; the local mode exposes plain fields.
    /// </summary>
    public int GetCurrentHighestBet()
    {
        if (networkedGameMode != null)
            return networkedGameMode.currentHighestBet.Value;

        return activeGameMode.currentHighestBet;
    }


    public int GetBigBlind()
    {
        if (networkedGameMode != null)
            return networkedGameMode.bigBlind.Value;

        return activeGameMode.bigBlind;
    }

    public int GetPotAmount()
    {
        if (networkedGameMode != null)
        {
            return networkedGameMode.GetPotAmount();
        }
        return activeGameMode.GetPotAmount();
    }

    public List<PlayerCore> GetActivePlayers()
    {
        if (networkedGameMode != null)
        {
            return networkedGameMode.GetActivePlayers();
        }
        return activeGameMode.ActivePlayers;
    }

    public List<PlayerCore> GetPlayedPlayers()
    {
        if (networkedGameMode != null)
        {
            return networkedGameMode.PlayedPlayers;
        }
        return activeGameMode.PlayedPlayers;
    }

    /// <summary>
    /// Does nothing for a null player or one not in the played list. The networked path removes the
    /// player through a server RPC, identified by the player's NetworkObject, so the local list is
    /// not edited here.
    /// </summary>
    public void UpdatePlayedPlayers(PlayerCore player)
    {
        if (player != null)
        {
            if (networkedGameMode != null)
            {
                if (networkedGameMode.PlayedPlayers.Contains(player))
                {
                    networkedGameMode.RemoveFromPlayedPlayersServerRpc(player.GetComponent<NetworkObject>());
                }
            }
            else
            {
                if (activeGameMode.PlayedPlayers.Contains(player))
                {
                    activeGameMode.PlayedPlayers.Remove(player);
                }
            }
        }
    }

    /// <summary>
    /// In networked play the new bet goes to the server via RPC, and the method returns before
    /// touching the local field.
    /// </summary>
    public void SetCurrentHighestBet(int newValue)
    {
        if (networkedGameMode != null)
        {
            networkedGameMode.SetCurrentHighestBetServerRpc(newValue);
            return;
        }
        activeGameMode.currentHighestBet = newValue;
    }

    /// <summary>
    /// Unlike the other networked setters, the biggest spender is assigned directly on the
    /// networked mode rather than through an RPC.
    /// </summary>
    public void SetBigSpender(PlayerCore newBigSpender)
    {
        if (networkedGameMode != null)
        {
            networkedGameMode.BiggestSpender = newBigSpender;
            return;
        }
        activeGameMode.BiggestSpender = newBigSpender;
    }

    public PlayerCore GetBigSpender()
    {
        if (networkedGameMode != null) return networkedGameMode.BiggestSpender;
        return activeGameMode.BiggestSpender;
    }

    public void AddToPot(int value)
    {
        if (networkedGameMode != null)
        {
            networkedGameMode.AddToPotServerRpc(value);
            return;
        }
        activeGameMode.AddToPot(value);
    }

    public void ReduceFromPot(int value)
    {
        if (networkedGameMode != null)
        {
            networkedGameMode.ReduceFromPotServerRpc(value);
            return;
        }
        activeGameMode.ReduceFromPot(value);
    }

    public void ForceShowDown()
    {
        if (networkedGameMode != null)
        {
            networkedGameMode.ForceShowdownServerRpc();
            return;
        }
        activeGameMode.ForceShowdown();
    }

    public void PlayerBroke(PlayerCore player)
    {
        if (networkedGameMode != null)
        {
            networkedGameMode.MadeBroke(player);
            return;
        }
        activeGameMode.MadeBroke(player);
    }

    /// <summary>
    /// Scores the hand together with the current mode's community cards. For example, 2 hole cards
    /// plus 5 community cards give the evaluator 7 cards.
    /// </summary>
    public (string handType, float handValue) EvaluateHand(List<Card> playerHand)
    {
        // Copies the hand so that appending community cards leaves the caller's list unchanged.
        List<Card> evaluationCards = new List<Card>(playerHand);

        if (networkedGameMode != null)
        {
            evaluationCards.AddRange(networkedGameMode.communityCards);
        }
        else
        {
            evaluationCards.AddRange(activeGameMode.communityCards);
        }

        return PokerHandEvaluator.GetHandStrength(evaluationCards);
    }

    public float GetRewardMoney()
    {
        // Here activeGameMode takes priority over networkedGameMode, the reverse of the other
        // methods. The local reward is returned without any deduction.
        if(activeGameMode != null)
        {
            return activeGameMode.RewardAmount;
        }

        float rewardMoney = networkedGameMode.rewardMoney.Value;
        // The networked reward keeps 95 percent, so 1000 becomes 1000 - 50 = 950.
        return rewardMoney - (rewardMoney * .05f);
    }
}
