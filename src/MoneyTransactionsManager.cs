/*
 * Calls the game's web API from coroutines. Start reads the house balance once into a cached field
 * that GetBankBalance returns, and RewardCoroutine posts a JSON reward for a user. The caller must
 * run RewardCoroutine with StartCoroutine, and nothing reports its outcome back except the log.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class MoneyTransactionsManager : MonoBehaviour
{
    public static MoneyTransactionsManager Instance { get; private set; }

    // The game's server; one setting, kept in PlayerPrefs under "ApiBaseUrl".
    public static string ApiBaseUrl => PrefsHelper.GetString("ApiBaseUrl", "https://api.cardtable.example");

    private float bankBalance;

    private class BalanceResponse
    {
        /// <summary>
        /// Json.NET matches JSON names to this property case-insensitively, so {"balance": 250}
        /// reads as 250.
        /// </summary>
        public float Balance { get; set; }
    }

    private class RewardRequest
    {
        public int UserId { get; set; }
        public float Amount { get; set; }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // The balance is read only here, so the cached value never refreshes while this component
        // lives.
        StartCoroutine(ReadBankBalance());
    }

    // The house balance as last read from the server; 0 until it has been read or when reading failed.
    public float GetBankBalance()
    {
        return bankBalance;
    }

    private IEnumerator ReadBankBalance()
    {
        using (UnityWebRequest request = UnityWebRequest.Get($"{ApiBaseUrl}/api/House/balance"))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                bankBalance = 0;
                Debug.LogError($"Failed to read the house balance: {request.error}");
                yield break;
            }

            try
            {
                // A body of JSON null deserializes to null, so .Balance throws and the catch sets
                // the balance to 0.
                bankBalance = JsonConvert.DeserializeObject<BalanceResponse>(request.downloadHandler.text).Balance;
            }
            catch (Exception ex)
            {
                bankBalance = 0;
                Debug.LogError($"Error parsing house balance response: {ex.Message}");
            }
        }
    }

    public IEnumerator RewardCoroutine(int userId, float amount)
    {
        // Serialized with the C# property names, giving {"UserId":7,"Amount":12.5} for user 7 and
        // amount 12.5.
        string body = JsonConvert.SerializeObject(new RewardRequest { UserId = userId, Amount = amount });

        using (UnityWebRequest request = UnityWebRequest.Post($"{ApiBaseUrl}/api/Rewards", body, "application/json"))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                // A failed post is only logged, and no retry follows.
                Debug.LogError($"Failed to reward {amount} to user {userId}: {request.error}");
                yield break;
            }

            Debug.Log($"Rewarded {amount} to user {userId}.");
        }
    }
}
