using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Downloads User's server-saved games. 
/// </summary>
public class GamesDownloadState : GameState {
    public GamesDownloadState() : base() {}

    public override void OnEnter(Dictionary<string, object> _params) {
    
        //Has to open the spinner here because we don't want parented transition has to worry about it. We need to handle it here.
        UIManager.ShowSpinner();

        DownloadUserGames();
    }

    public override void OnExit() {
        UIManager.CloseSpinner();
    }

    public override void OnRefresh() {
    }

    void DownloadUserGames() {
        string userId = GameManager.Instance.userData.serverUser.UserId;
        GameManager.Instance.saveStateManager.DownloadUserGames(userId, OnDownloadGamesSuccess, OnDownloadGamesFailed);
    }

    private void OnDownloadGamesSuccess(JSONObject _userGames) {
        GameManager.Instance.eventManager.OnDownloadUserGames(_userGames);
        GameManager.Instance.stateMachine.ChangeState(GameStates.Menu, null);
    }

    private void OnDownloadGamesFailed(string _response) {
        GameManager.Instance.stateMachine.ChangeState(GameStates.ErrorState, null);
    }

}
