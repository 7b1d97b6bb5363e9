using Unity.Netcode;
using UnityEngine;

/// <summary>
/// The online action screen; its buttons call NetworkedGameMode.PlayerAction_*_ServerRpc.
/// </summary>
public class Multiplayer_UIManager : NetworkBehaviour
{
    public static Multiplayer_UIManager Instance { get; private set; }

    public GameObject actionScreen;
    public BaseLogic BaseLogic;

    private void Awake()
    {
        Instance = this;
    }

    [ClientRpc]
    public void ToggleActionScreenClientRpc(bool status)
    {
        actionScreen.SetActive(status);
    }
}
