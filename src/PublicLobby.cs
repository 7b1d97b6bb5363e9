/*
 * Fills one lobby row's labels and, when the row is chosen, stores its name, stake and ID in
 * DataManager and opens the buy-in view, or sends the player to login.
 */
using UnityEngine;
using TMPro;

public class PublicLobby : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI lobbyNameUI;
    [SerializeField] private TextMeshProUGUI lobbyPlayerCountUI;
    [SerializeField] private TextMeshProUGUI stakeAmountUI;
    [SerializeField] private TextMeshProUGUI rewardAmountUI;

    private string lobbyStakeAmount;
    public string lobbyID;
    public void UpdatePublicLobbyUI(string lobbyName, int players, int maxPlayers, string stakeAmount, string joinLobbyID){

        // Reward is players times stake: 3 players at stake "500" give 1500. A non-numeric stake
        // makes int.Parse throw before any label changes.
        int rewardAmount = players * int.Parse(stakeAmount);
        lobbyID = joinLobbyID;
        lobbyNameUI.text = lobbyName;
        lobbyStakeAmount = stakeAmount;
        lobbyPlayerCountUI.text = $"Players: {players}/{maxPlayers}";
        stakeAmountUI.text = "Stake-in: UGX "+stakeAmount;
        rewardAmountUI.text = $"Reward: UGX {rewardAmount}";
    }


    public void EnableBuyInLobby(){
        if(AuthManager.Instance.PlayerAuthenticated() && MultiplayerManager.Instance.IsInternetAvailable()){
            string lobbyName = lobbyNameUI.text;
            // The stake is parsed again from the string saved in UpdatePublicLobbyUI, so that call
            // must come first.
            int stakeAmount = int.Parse(lobbyStakeAmount);
            // Update game data
            DataManager.Instance.SetGameData(lobbyName, stakeAmount, lobbyID);
            Multiplayer_UI.Instance.ShowMultiplayerBuyIn();
        }else{
            // Reached when the player is not authenticated or when no internet is available.
            UIHandler.Instance.EnableLoginTab();        
        }
    }
}
