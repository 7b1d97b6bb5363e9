/*
 * Returns a saved PlayerPrefs string, or the default for an unsaved key.
 */
using UnityEngine;

public static class PrefsHelper
{
    public static string GetString(string key, string defaultValue)
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }
}
