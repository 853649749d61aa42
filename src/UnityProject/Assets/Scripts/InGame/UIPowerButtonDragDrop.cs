/*
 * UpdatePowerButton stores the player, power slot and page that the tap listener and drag handlers
 * read later, so it must run before any tap or drag. A drag is allowed only if CanUsePower passes
 * when it begins. The button then follows the pointer and snaps back on release, and the power
 * fires only if the page accepts the drop point. HasPower and PowerChargesLeft read the same
 * stored player and slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// The local player's power button on the game screen: a tap shows the power's dialog (with an arrow to it),
// dragging the button onto the board uses the power
public class UIPowerButtonDragDrop : UIPowerButton, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public GameObject arrow;

    private Player player;
    private int powerNumber;
    private InGamePage page;

    private bool isDragging;
    private Vector3 dragStartPosition;

    public new void UpdatePowerButton(Player _player, int _powerNumber, int globalPowerNumber, InGamePage _page)
    {
        player = _player;
        powerNumber = _powerNumber;
        page = _page;

        base.UpdatePowerButton(_player, _powerNumber, globalPowerNumber, _page);

        // Listeners are cleared first so a tap runs only the handler below, and repeated calls to
        // this method don't stack handlers.
        powerButton.onClick.RemoveAllListeners();
        powerButton.onClick.AddListener(() =>
        {
            // The arrow's state is read before ShowDialog and set after it, so each tap toggles
            // it: hidden, then shown, then hidden again.
            bool showArrow = !arrow.activeSelf;
            page.ShowDialog(player, powerNumber, globalPowerNumber);
            arrow.SetActive(showArrow);
        });
    }

    public void HideArrow()
    {
        arrow.SetActive(false);
    }

    public bool HasPower()
    {
        return player.Champ.GetPower(powerNumber) != null;
    }

    public int PowerChargesLeft()
    {
        return player.GetChargesRemaining(powerNumber);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Decided once per drag; OnDrag and OnEndDrag do nothing unless this passed.
        isDragging = CanUsePower();
        if (isDragging)
        {
            dragStartPosition = transform.position;
            page.CloseDetailDialog();
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (isDragging)
        {
            transform.position = eventData.position;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isDragging)
        {
            return;
        }

        isDragging = false;
        // The button returns to its start before the drop check, so it goes back whether or not
        // the power is used.
        transform.position = dragStartPosition;

        if (page.IsValidPowerDropPosition(eventData.position))
        {
            player.Champ.ActivatePower(powerNumber, player.Game.TurnNumber);
        }
    }

    private bool CanUsePower()
    {
        Game game = player.Game;
        ChampPower power = player.Champ.GetPower(powerNumber);

        // All conditions must hold. Any charge count other than zero passes, negative included. A
        // once-per-turn power last used on turn 5 is blocked until turn 6.
        return power != null
            && !power.IsPassive
            && !game.IsGameOver
            && player.IsLocalPlayer
            && game.CurrentPlayer == player
            && player.GetChargesRemaining(powerNumber) != 0
            && !(power.CanUseOnlyUseOncePerTurn && game.TurnNumber == player.GetLastTurnPlayedOn(powerNumber));
    }
}
