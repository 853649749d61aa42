using UnityEngine;
using UnityEngine.UI;

// The top bar's player level: the level number and the XP bar towards the next one.
public class PlayerLevelWidget : MonoBehaviour
{
    [SerializeField]
    private Text levelText;

    [SerializeField]
    private ProgressBarController levelBar;

    public void UpdateUser(User user)
    {
        levelText.text = user.PlayerLevel.CurrentLevel.ToString();
        levelBar.percent = (float)user.PlayerLevel.GetPercentageXpToNextLevel();
    }
}
