/*
 * Drives the popup for one campaign level. Show records the level on the user's campaign progress,
 * sets up a campaign game against the level's AI, assigns skins on the pending game, then fills
 * the UI from the level and campaign. Play is enabled only up to the user's progress node. Play
 * starts the pending game, while the close button clears it. The difficulty bar and one of three
 * labels reflect the AI's difficulty.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignLevelPopup : MonoBehaviour
{
    [SerializeField] private Text campaignName;
    [SerializeField] private Text levelName;
    [SerializeField] private Text levelDescription;
    [SerializeField] private Image playerChamp;
    [SerializeField] private Image opponentChamp;
    [SerializeField] private Text playerName;
    [SerializeField] private Text opponentName;
    [SerializeField] private GameObject easyLabel;
    [SerializeField] private GameObject mediumLabel;
    [SerializeField] private GameObject hardLabel;
    [SerializeField] private GameObject easyBorder;
    [SerializeField] private GameObject mediumBorder;
    [SerializeField] private GameObject hardBorder;
    [SerializeField] private ProgressBarController difficultyBar;
    [SerializeField] private Image progressSprite;
    [SerializeField] private Color easyColor;
    [SerializeField] private Color mediumColor;
    [SerializeField] private Color hardColor;
    [SerializeField] private GameObject playBtn;
    [SerializeField] private GameObject playBtnDisabled;

    private CampaignLevelNode levelConfig;
    private CampaignConfig campaignConfig;
    
    public void Show(CampaignLevelNode level, CampaignConfig campaign) {
        User user = GameManager.Instance.userData.User;
        user.campaignProgress.SetCampaignLevel(level);

        //Set pendingGame
        AIPlayer ai = AIPlayerManager.Instance.GetCampaignAiForId(level.campaignAiId);
        // The AI's user name is passed for both name arguments.
        WordsUser remotePlayer = WordsUser.MakeWordsUser(ai.UserId, ai.UserName, ai.UserName);
        GameManager.Instance.eventManager.OnLobbyPlayerChecked(remotePlayer, GameStartMode.Campaign);
        
        // The most recently used champ wins, and LastBoughtChamp is used only when that list is
        // empty.
        Champ champToUse = user.LastBoughtChamp;
        if (user.recentlyUsedChamps.Count > 0) {
            champToUse = user.recentlyUsedChamps[0];
        }
        GameManager.Instance.userData.pendingGame.LocalPlayer.SetSkin(champToUse.DefaultSkin);
        GameManager.Instance.userData.pendingGame.RemotePlayer.SetSkin(ai.DefaultSkin);
        GameManager.Instance.userData.User.MarkChampRecentlySelected(champToUse);
        
        levelConfig = level;
        campaignConfig = campaign;
        // InitUI reads levelConfig and campaignConfig, so both must be assigned before it runs.
        InitUI();
    }
    
    public void Close() {
        UIManager.Instance.ClosePopup(MenuPopups.CampaignLevelSelectPopup);
    }
    
        public void OnCloseButton() {
        // Closing this way drops the pending game built in Show, whereas a successful Play closes
        // through Close without clearing it.
        GameManager.Instance.userData.SetPendingGameToNull();
        Close();
    }

    public void OnPlayButton() {
        // On success the popup closes. On failure it stays open behind an information popup so the
        // player can retry.
        GameStarter.Instance.StartPendingGame(() => { Close(); }, () => {
            UIManager.Instance.OpenInformationPopup("Couldn't start game",
                "There was an error starting a match. Please try again", false);
        });
    }

    public void OnHeroSelect() {
        GameObject obj = UIManager.Instance.ShowPopup(MenuPopups.CampaignLobbyPopup);
        CampaignLobbyPopup popup = obj.GetComponent<CampaignLobbyPopup>();
        // The lobby popup is given the same pending game whose local player UpdateHeroUI reads.
        popup.Show(GameManager.Instance.userData.pendingGame);
    }
    
    public void UpdateHeroUI() {
        Game game = GameManager.Instance.userData.pendingGame;
        playerName.text = game.LocalPlayer.Champ.shortName;
        playerChamp.sprite = game.LocalPlayer.Skin.SkinProfileIcon;
    }

    private void InitUI() {
        CampaignProgress progress = GameManager.Instance.userData.User.campaignProgress.GetProgressForCampaign(campaignConfig.campaignId);
        // Levels at or below the progress node index are playable, and later ones show the
        // disabled button. For example, with progress index 2, nodes 0–2 can be played and node 3
        // cannot.
        playBtn.SetActive(campaignConfig.GetNodeIndex(levelConfig) <= progress.ProgressNodeIndex);
        playBtnDisabled.SetActive(campaignConfig.GetNodeIndex(levelConfig) > progress.ProgressNodeIndex);
        
        campaignName.text = campaignConfig.campaignName;
        levelName.text = levelConfig.name;
        levelDescription.text = levelConfig.description;
        
        AIPlayer ai = AIPlayerManager.Instance.GetCampaignAiForId(levelConfig.campaignAiId);
        opponentName.text = ai.UserName;
        opponentChamp.sprite = ai.ProfileIconSprite;
        UpdateHeroUI();
        
        AITurnLogic logic = ai.GetLogic();
        // Every label and border is cleared first, so only the one matching the difficulty ends up
        // active.
        easyLabel.SetActive(false);
        mediumLabel.SetActive(false);
        hardLabel.SetActive(false);
        easyBorder.SetActive(false);
        mediumBorder.SetActive(false);
        hardBorder.SetActive(false);
        // The bar fills against a scale of 5, and the 5f divisor keeps the fraction. For example,
        // difficulty 3 gives 0.6.
        var rating = logic.difficulty / 5f;
        difficultyBar.percent = rating;

        // Below 2 is easy, 2 up to below 4 is medium, and 4 or more is hard. For example,
        // difficulty 4 fills the bar to 0.8 and shows the hard label.
        if (logic.difficulty < 2) {
            progressSprite.color = easyColor;
            easyLabel.SetActive(true);
            easyBorder.SetActive(true);
        }
        else if (logic.difficulty < 4) {
            progressSprite.color = mediumColor;
            mediumLabel.SetActive(true);
            mediumBorder.SetActive(true);
        }
        else {
            progressSprite.color = hardColor;
            hardLabel.SetActive(true);
            hardBorder.SetActive(true);
        }
    }
}
