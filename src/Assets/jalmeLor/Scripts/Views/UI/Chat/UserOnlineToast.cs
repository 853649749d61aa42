/*
 * Shows a short-lived notice that a friend has come online. It is filled either from a friend
 * record or by copying the visible state of another toast. Either way it starts a coroutine that
 * closes the toast after the delay set in designInformation, and the close button closes it early
 * through UIManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UserOnlineToast : MonoBehaviour
{
    [SerializeField]
    private Text userNameLetter;
    [SerializeField]
    private Text userName;
    [SerializeField]
    private Text time;
    [SerializeField]
    private Image profilePic;

    public void Init(UserFriend friend)
    {
        // The friend's display name, in upper case, replaces the "{name}" placeholder in the
        // configured text.
        this.userName.text = GameManager.Instance.designInformation.OnlineNowString.Replace("{name}", friend.displayName.ToUpper());
        this.userNameLetter.text = UIUtils.GetInitialLetter(friend.displayName).ToUpper();
        // The time text is set but hidden. The profile picture starts hidden, and a sprite is
        // requested only when the friend has a profile URL.
        this.time.text = Epoch.CurrentClientTime().ToString();
        this.time.gameObject.SetActive(false);
        this.profilePic.gameObject.SetActive(false);

        if (!string.IsNullOrEmpty(friend.profileURL))
        {
            AssetManager.Instance.GetProfileSprite(friend.profileURL, friend.profileCacheKey, this.profilePic, null);
        }
        
        StartCoroutine(this.UpdateProgress());
    }

    public void Init(UserOnlineToast copy)
    {
        this.userName.text = copy.userName.text;
        this.userNameLetter.text = copy.userNameLetter.text;
        this.time.text = copy.time.text;
        this.time.gameObject.SetActive(false);

        // Copies the picture's current visibility and sprite from the source toast.
        this.profilePic.gameObject.SetActive(copy.profilePic.gameObject.activeSelf);
        this.profilePic.sprite = copy.profilePic.sprite;
       
        StartCoroutine(this.UpdateProgress());
    }

    public IEnumerator UpdateProgress()
    {
        // Waits for the end of the current frame before the delay starts. After the delay it
        // closes the toast through UIManager and deactivates it.
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(GameManager.Instance.designInformation.OnlineNowToastDismissTime);
        UIManager.Instance.DoCloseToast(gameObject);
        gameObject.SetActive(false);
        
    }

    public void OnCloseButton()
    {
        UIManager.Instance.DoCloseToast(gameObject);
    }
}
