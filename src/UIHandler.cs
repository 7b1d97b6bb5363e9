/*
 * Stores the last awakened instance in Instance, through which callers can show the login tab.
 */
using UnityEngine;

public class UIHandler : MonoBehaviour
{
    public static UIHandler Instance { get; private set; }

    public GameObject loginTab;

    private void Awake()
    {
        Instance = this;
    }

    public void EnableLoginTab()
    {
        loginTab.SetActive(true);
    }
}
