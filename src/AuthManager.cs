/*
 * Tells, through a scene singleton, whether the Unity Authentication service currently has a
 * signed-in player.
 */
using UnityEngine;
using Unity.Services.Authentication;

public class AuthManager : MonoBehaviour
{
    public static AuthManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public bool PlayerAuthenticated()
    {
        return AuthenticationService.Instance.IsSignedIn;
    }
}
