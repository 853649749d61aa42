using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChatInputField : InputField
{
  [SerializeField]
  public Button SubmissionButton;

  private bool shouldSteal = false;

  public override void OnDeselect(BaseEventData eventData)
  {
    // this ip is a bit of a hack - https://forum.unity.com/threads/onendeditvalue-set-to-null-on-click-off.1151956/
    // because the input field doesn't log the enter key correctly, we need to say that we should keep the current field selected
    if (eventData != null && SubmissionButton != null)
    {
      PointerEventData p = eventData as PointerEventData;
      if (p != null)
      {
        GameObject g = p.pointerPressRaycast.gameObject;
        if (g != null && g.transform.IsChildOf(SubmissionButton.gameObject.transform))
        {
          shouldSteal = true;
          return;
        }
      }
    }

    base.OnDeselect(eventData);
  }

  public void Update()
  {
    if (shouldSteal && !EventSystem.current.alreadySelecting)
    {
      shouldSteal = false;

      if (EventSystem.current.currentSelectedGameObject != this.gameObject)
      {
        EventSystem.current.SetSelectedGameObject(this.gameObject);
      }
    }
  }
}
