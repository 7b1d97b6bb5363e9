using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Spin &amp; Go prize display: spins its strips, then stops each on a digit, the Thousand
/// symbol or the blank.
/// </summary>
public class SlotMachine : MonoBehaviour
{
    public static SlotMachine Instance { get; private set; }

    // Strip entry indices of the special symbols (0 to 9 are the digits).
    private const int ThousandIndex = 10;
    private const int BlankIndex = 11;

    public SlotStripData slotStripData;
    public List<SlotStrip> strips;
    public float spinTime = 2f;

    /// <summary>
    /// The amount the stopped strips show, e.g. "1500" or "15K"; empty while they spin.
    /// </summary>
    public string ShownText { get; private set; } = "";

    private void Awake()
    {
        Instance = this;
    }

    public void SpinAndShow(int amount)
    {
        ShownText = "";

        foreach (SlotStrip strip in strips)
        {
            strip.InitializeEndlessSpin();
        }

        StartCoroutine(StopStrips(amount));
    }

    private IEnumerator StopStrips(int amount)
    {
        yield return new WaitForSeconds(spinTime);

        List<int> symbols = new List<int>();
        string digits = amount.ToString();
        string shownText;

        if (digits.Length <= strips.Count)
        {
            // Right-aligned: unused strips on the left stay blank, e.g. 600 on four strips is blank, 6, 0, 0.
            for (int i = digits.Length; i < strips.Count; i++)
            {
                symbols.Add(BlankIndex);
            }
            foreach (char digit in digits)
            {
                symbols.Add(digit - '0');
            }
            shownText = digits;
        }
        else
        {
            // Too long: shown in thousands, e.g. 15000 on four strips is 1, 5, Thousand, blank.
            string thousands = (amount / 1000).ToString();
            foreach (char digit in thousands)
            {
                symbols.Add(digit - '0');
            }
            symbols.Add(ThousandIndex);
            while (symbols.Count < strips.Count)
            {
                symbols.Add(BlankIndex);
            }
            shownText = thousands + "K";
        }

        for (int i = 0; i < strips.Count; i++)
        {
            if (symbols[i] == BlankIndex)
            {
                strips[i].SetBlank();
            }
            else
            {
                strips[i].SetNumber(symbols[i]);
            }
        }

        ShownText = shownText;
    }
}
