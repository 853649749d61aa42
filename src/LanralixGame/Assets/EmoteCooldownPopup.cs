/*
 * Dismisses the emote cooldown popup through the UI manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmoteCooldownPopup : MonoBehaviour
{
	public void Close()
	{
		UIManager.Instance.Close(this);
	}
}
