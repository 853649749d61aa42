using UnityEngine;
using UnityEngine.UI;

// The player's profile and settings (the pages' settings button): name, level, and the sound effects switch.
public class ProfilePage : MenuPage
{
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text levelText;
    [SerializeField]
    private GameObject soundEffectsOn;
    [SerializeField]
    private GameObject soundEffectsOff;

    private User user;

    public void Open(User _user)
    {
        user = _user;
        nameText.text = user.DisplayName;
        levelText.text = user.PlayerLevel.CurrentLevel.ToString();
        UpdateSoundEffects();
    }

    public void OnSoundEffectsToggled()
    {
        user.Preferences.soundPrefEffects = !user.Preferences.soundPrefEffects;
        SoundManager.Instance.UpdateSoundSettings();
        GameManager.Instance.saveStateManager.UpdateUser(user, () => { });
        UpdateSoundEffects();
    }

    private void UpdateSoundEffects()
    {
        soundEffectsOn.SetActive(user.Preferences.soundPrefEffects);
        soundEffectsOff.SetActive(!user.Preferences.soundPrefEffects);
    }

    public void Close()
    {
        UIManager.Instance.ShowPage(MenuPages.MainPage, false);
    }
}
