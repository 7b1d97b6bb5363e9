/*
 * Holds the ordered strip entries that SlotStrip reads, and looks up sprites by category.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class SlotStripData : MonoBehaviour
{
    public List<StripEntry> entries = new List<StripEntry>();

    /// <summary>
    /// Returns the first Blank entry's sprite in list order, or null if none exists or the list is
    /// empty; GetThousandSprite does the same for Thousand.
    /// </summary>
    public Sprite GetBlankSprite()
    {
        Sprite blankSprite = null;

        foreach (StripEntry entry in entries)
        {
            if (entry.entryCategory == StripEntry.EntryCategory.Blank)
            {
                blankSprite = entry.sprite;
                break; // Exit loop once we find the first "Blank" entry
            }
        }

        return blankSprite;
    }

    public Sprite GetThousandSprite()
    {
        Sprite thousandSprite = null;

        foreach (StripEntry entry in entries)
        {
            if (entry.entryCategory == StripEntry.EntryCategory.Thousand)
            {
                thousandSprite = entry.sprite;
                break; // Exit loop once we find the first "Thousand" entry
            }
        }

        return thousandSprite;
    }
}
