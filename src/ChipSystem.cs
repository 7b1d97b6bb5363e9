/*
 * Writes the pot as plain digits, e.g. 1500 as "1500", into one TextMeshPro label.
 */
using TMPro;
using UnityEngine;

// Shows the pot amount.
public class ChipSystem : MonoBehaviour
{
    public TextMeshProUGUI amountText;

    public void UpdateMoney(int amount, bool networked)
    {
        amountText.text = amount.ToString();
    }
}
