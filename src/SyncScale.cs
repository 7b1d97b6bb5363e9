/*
 * A server-invoked client RPC copies the given local scale onto this object on clients.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class SyncScale : NetworkBehaviour
{
    [ClientRpc]
    public void SyncScaleClientRpc(Vector3 scale)
    {
        transform.localScale = scale;
    }
}
