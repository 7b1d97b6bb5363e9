/*
 * Builds a vertical column of sprite images from the entries in SlotMachine.Instance.slotStripData
 * and scrolls it by animating the layout group's top padding. Start builds one plain pass;
 * InitializeEndlessSpin instead lays out repeatCount copies, one object per frame, reusing pooled
 * objects. SetNumber and SetBlank turn an index into a padding value and restart the single shared
 * animation coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class SlotStrip : MonoBehaviour
{
    public GameObject stripEntryPrefab;
    public VerticalLayoutGroup stripWheel;
    /// <summary>
    /// Pixel gap applied to the layout group, and also one of the two per-index terms in the
    /// padding offset.
    /// </summary>
    public int stripEntrySpacing;
    public int skippingFactor;
    public float paddingLerpSpeed = 5f;
    public int repeatCount = 10;

    /// <summary>
    /// Kept so a new SetNumber or SetBlank call stops the running animation first; otherwise two
    /// coroutines would both write padding.top each frame.
    /// </summary>
    private Coroutine paddingCoroutine;
    /// <summary>
    /// Filled by SpawnEntries and reused by index across spins.
    /// </summary>
    private List<GameObject> entryPool = new List<GameObject>();


    public void Start()
    {
        InitializeSlotStrip();
    }

    public void InitializeSlotStrip()
    {
        // Clear existing entries in the wheel
        foreach (Transform child in stripWheel.transform)
        {
            // Destroy takes effect at the end of the frame, so the old children still exist while
            // the new ones are instantiated below.
            Destroy(child.gameObject);
        }

        // Get the entries
        List<StripEntry> entries = SlotMachine.Instance.slotStripData.entries;
        if (entries == null || entries.Count == 0)
        {
            Debug.LogWarning("No slot strip data entries found!");
            return;
        }

        // Set the spacing dynamically
        stripWheel.spacing = stripEntrySpacing;

        foreach (StripEntry entry in entries)
        {
            GameObject newEntry = Instantiate(stripEntryPrefab, stripWheel.transform);

            Image imageComponent = newEntry.GetComponent<Image>();
            if (imageComponent != null)
            {
                imageComponent.sprite = entry.sprite;
            }
            else
            {
                Debug.LogWarning($"No Image component found on {newEntry.name}.");
            }
        }
    }

    public void InitializeEndlessSpin()
    {
        foreach (GameObject obj in entryPool)
        {
            obj.SetActive(false);
        }

        List<StripEntry> entries = SlotMachine.Instance.slotStripData.entries;
        if (entries == null || entries.Count == 0)
        {
            Debug.LogWarning("No slot strip data entries found!");
            return;
        }

        var stripGroup = stripWheel.GetComponent<VerticalLayoutGroup>();
        if (stripGroup != null)
        {
            stripGroup.spacing = stripEntrySpacing;
        }

        StartCoroutine(SpawnEntries(entries));
    }

    private IEnumerator SpawnEntries(List<StripEntry> entries)
    {
        // Example: 5 entries with repeatCount 10 give 50 objects, one spawned per frame by the
        // yield below, with sprites cycling 0 to 4 through i % entries.Count.
        int totalEntriesNeeded = entries.Count * repeatCount;

        for (int i = 0; i < totalEntriesNeeded; i++)
        {
            GameObject newEntry;

            if (i < entryPool.Count)
            {
                newEntry = entryPool[i];
                newEntry.SetActive(true);
            }
            else
            {
                newEntry = Instantiate(stripEntryPrefab, stripWheel.transform);
                entryPool.Add(newEntry);
            }

            Image imageComponent = newEntry.GetComponent<Image>();
            if (imageComponent != null)
            {
                imageComponent.sprite = entries[i % entries.Count].sprite;
            }

            yield return null;
        }

        // Hide any extra pooled objects
        for (int i = totalEntriesNeeded; i < entryPool.Count; i++)
        {
            entryPool[i].SetActive(false);
        }
    }

    public void SetNumber(int target)
    {
        // Example: target 3, skippingFactor 100 and stripEntrySpacing 20 give -300 + 60 = -240.
        int targetPadding = -(target * skippingFactor) + (target * stripEntrySpacing);

        if (paddingCoroutine != null)
        {
            StopCoroutine(paddingCoroutine);
        }

        paddingCoroutine = StartCoroutine(AnimatePadding(targetPadding));
    }

    private IEnumerator AnimatePadding(int targetPadding)
    {
        int initialPadding = stripWheel.padding.top;

        // Calculate distance to determine animation duration
        int distance = Mathf.Abs(targetPadding - initialPadding);
        // Duration scales at 600 pixels per second but stays between 1 and 4 seconds: 240 pixels
        // takes 1 s, while 3000 pixels takes 4 s.
        float duration = Mathf.Clamp(distance / 600f, 1f, 4f);
        float elapsedTime = 0f;
        float inverseDuration = 1f / duration;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime * inverseDuration;
            t = t * t * (3f - 2f * t); // SmoothStep formula

            int currentPadding = Mathf.FloorToInt(Mathf.Lerp(initialPadding, targetPadding, t));
            stripWheel.padding.top = currentPadding;

            // Reduce layout updates
            if (elapsedTime % 0.02f < Time.deltaTime) // ~50 FPS
            {
                stripWheel.SetLayoutVertical();
            }

            yield return null;
        }

        // The loop's last value is floored and interpolated, so the exact target is set here, and
        // the rebuild positions the children this frame.
        stripWheel.padding.top = targetPadding;
        stripWheel.SetLayoutVertical();
        LayoutRebuilder.ForceRebuildLayoutImmediate(stripWheel.GetComponent<RectTransform>());
    }

    public void SetBlank()
    {
        // Same padding formula as SetNumber, with the fixed index 11.
        int target = 11;
        int targetPadding = -(target * skippingFactor) + (target * stripEntrySpacing);

        if (paddingCoroutine != null)
        {
            StopCoroutine(paddingCoroutine);
        }

        paddingCoroutine = StartCoroutine(AnimatePadding(targetPadding));
    }
}
