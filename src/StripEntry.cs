/*
 * Pairs a sprite with its category; serializable, so lists of it show in the inspector.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class StripEntry
{
    public enum EntryCategory { Number, Thousand, Blank }
    public EntryCategory entryCategory;
    public Sprite sprite;
}
