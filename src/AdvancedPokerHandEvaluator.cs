/*
 * Answers a starting hand's preflop equity from a fixed table, reached through a scene singleton.
 * The table is static and read-only after class load, so every instance shares it, and Awake only
 * publishes the instance. A lookup either returns the table value or logs a warning and returns 0,
 * which no table entry uses, so callers can tell a miss apart.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A MonoBehaviour, so it must sit on a scene object for Instance to be set, though the table
/// itself needs no instance.
/// </summary>
public class AdvancedPokerHandEvaluator : MonoBehaviour
{
    /// <summary>
    /// Null until some instance's Awake runs; with several instances in a scene, the one whose
    /// Awake ran last is kept.
    /// </summary>
    public static AdvancedPokerHandEvaluator Instance { get; private set; }

    // Heads-up all-in equity of each of the 169 starting hands against one random hand (ties count
    // half), worked out by a Monte Carlo run of 20000 deals a hand with PokerHandEvaluator.
    // Keys put the higher rank first, ranks below Ten as digits, then "s" suited or "o" offsuit.
    private static readonly Dictionary<string, float> equityChart = new Dictionary<string, float>
    {
        { "AA", 0.85f }, { "AKs", 0.67f }, { "AKo", 0.65f }, { "AQs", 0.66f }, { "AQo", 0.65f }, { "AJs", 0.65f }, { "AJo", 0.63f }, { "ATs", 0.65f },
        { "ATo", 0.63f }, { "A9s", 0.64f }, { "A9o", 0.60f }, { "A8s", 0.62f }, { "A8o", 0.60f }, { "A7s", 0.61f }, { "A7o", 0.59f }, { "A6s", 0.60f },
        { "A6o", 0.57f }, { "A5s", 0.60f }, { "A5o", 0.58f }, { "A4s", 0.59f }, { "A4o", 0.57f }, { "A3s", 0.58f }, { "A3o", 0.56f }, { "A2s", 0.57f },
        { "A2o", 0.55f },
        { "KK", 0.82f }, { "KQs", 0.63f }, { "KQo", 0.62f }, { "KJs", 0.62f }, { "KJo", 0.60f }, { "KTs", 0.62f }, { "KTo", 0.60f }, { "K9s", 0.60f },
        { "K9o", 0.58f }, { "K8s", 0.59f }, { "K8o", 0.56f }, { "K7s", 0.58f }, { "K7o", 0.55f }, { "K6s", 0.57f }, { "K6o", 0.54f }, { "K5s", 0.56f },
        { "K5o", 0.53f }, { "K4s", 0.55f }, { "K4o", 0.52f }, { "K3s", 0.54f }, { "K3o", 0.52f }, { "K2s", 0.54f }, { "K2o", 0.51f },
        { "QQ", 0.79f }, { "QJs", 0.60f }, { "QJo", 0.58f }, { "QTs", 0.60f }, { "QTo", 0.57f }, { "Q9s", 0.58f }, { "Q9o", 0.56f }, { "Q8s", 0.56f },
        { "Q8o", 0.53f }, { "Q7s", 0.55f }, { "Q7o", 0.52f }, { "Q6s", 0.54f }, { "Q6o", 0.51f }, { "Q5s", 0.53f }, { "Q5o", 0.50f }, { "Q4s", 0.52f },
        { "Q4o", 0.49f }, { "Q3s", 0.51f }, { "Q3o", 0.49f }, { "Q2s", 0.50f }, { "Q2o", 0.47f },
        { "JJ", 0.78f }, { "JTs", 0.58f }, { "JTo", 0.55f }, { "J9s", 0.55f }, { "J9o", 0.53f }, { "J8s", 0.54f }, { "J8o", 0.51f }, { "J7s", 0.52f },
        { "J7o", 0.50f }, { "J6s", 0.50f }, { "J6o", 0.48f }, { "J5s", 0.50f }, { "J5o", 0.47f }, { "J4s", 0.49f }, { "J4o", 0.46f }, { "J3s", 0.49f },
        { "J3o", 0.45f }, { "J2s", 0.47f }, { "J2o", 0.45f },
        { "TT", 0.75f }, { "T9s", 0.54f }, { "T9o", 0.52f }, { "T8s", 0.53f }, { "T8o", 0.50f }, { "T7s", 0.51f }, { "T7o", 0.48f }, { "T6s", 0.49f },
        { "T6o", 0.46f }, { "T5s", 0.47f }, { "T5o", 0.44f }, { "T4s", 0.46f }, { "T4o", 0.44f }, { "T3s", 0.47f }, { "T3o", 0.43f }, { "T2s", 0.45f },
        { "T2o", 0.42f },
        { "99", 0.72f }, { "98s", 0.50f }, { "98o", 0.48f }, { "97s", 0.49f }, { "97o", 0.46f }, { "96s", 0.47f }, { "96o", 0.43f }, { "95s", 0.45f },
        { "95o", 0.43f }, { "94s", 0.44f }, { "94o", 0.41f }, { "93s", 0.43f }, { "93o", 0.40f }, { "92s", 0.43f }, { "92o", 0.39f },
        { "88", 0.70f }, { "87s", 0.48f }, { "87o", 0.45f }, { "86s", 0.46f }, { "86o", 0.43f }, { "85s", 0.45f }, { "85o", 0.41f }, { "84s", 0.43f },
        { "84o", 0.39f }, { "83s", 0.41f }, { "83o", 0.37f }, { "82s", 0.41f }, { "82o", 0.37f },
        { "77", 0.66f }, { "76s", 0.46f }, { "76o", 0.42f }, { "75s", 0.44f }, { "75o", 0.41f }, { "74s", 0.41f }, { "74o", 0.39f }, { "73s", 0.40f },
        { "73o", 0.37f }, { "72s", 0.38f }, { "72o", 0.35f },
        { "66", 0.63f }, { "65s", 0.43f }, { "65o", 0.40f }, { "64s", 0.41f }, { "64o", 0.38f }, { "63s", 0.40f }, { "63o", 0.36f }, { "62s", 0.39f },
        { "62o", 0.34f },
        { "55", 0.61f }, { "54s", 0.42f }, { "54o", 0.38f }, { "53s", 0.40f }, { "53o", 0.36f }, { "52s", 0.38f }, { "52o", 0.35f },
        { "44", 0.57f }, { "43s", 0.38f }, { "43o", 0.35f }, { "42s", 0.37f }, { "42o", 0.34f },
        { "33", 0.53f }, { "32s", 0.36f }, { "32o", 0.33f },
        { "22", 0.50f },
    };

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The key must match exactly, since the dictionary uses the default case-sensitive string
    /// comparer: pairs take no suffix ("QQ"), and other hands need the higher rank first and a
    /// lowercase s or o, so "AKs" finds 0.67 while "KAs", "aks" or "AK" all miss.
    /// </summary>
    public float GetDetailedEquityFromChart(string handNotation)
    {
        // TryGetValue keeps a missing key from throwing, but a null handNotation still throws
        // ArgumentNullException here.
        if (equityChart.TryGetValue(handNotation, out float equity))
        {
            return equity;
        }

        Debug.LogWarning($"No equity in the chart for hand '{handNotation}'");
        // Returning 0 ranks an unknown key below every listed hand, whose lowest value is 0.33
        // ("32o").
        return 0f;
    }
}
