/*
 * Reports UI button taps to analytics. On Start the component hooks the sibling Button's click
 * event, and each click sends the stored button id with the current user and game. The id is kept
 * as a serialized string and turned into the enum on read, falling back to the first member if
 * conversion throws.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public enum TrackedButtonId
{
    InGamePageBackButton,
    HomePageNextButton,
    ChooseOpponentPageChooseOpponentButton,
    TargetedNeededScreenQuitGameButton,
    TargetedNeededScreenContinueButton,
    BuyMoreMovesMyGamesPageOutOfMovesBuyMoreButton,
    BuyMoreMovesMyGamesPageOutOfMovesCloseButton,
    BuyMoreMovesInGamePageBuyMoreButton,
    BuyMoreMovesInGamePageCloseButton,
    BuyMoreMovesChampCell1BuyMoreButton,
    BuyMoreMovesChampCell2BuyMoreButton,
    BuyMoreMovesChampCell3BuyMoreButton,
    LeaderBoardPlayerStatsButton,
    TutorialScreenSkipButton,
    AwardChampScreenSkip,
    SuffixAddedPlayAgainButton,
    RackRefreshButton,
    InGamePageRecallButton,
    InGamePageShuffleButton,
}

public class TrackedButton : MonoBehaviour
{
    [SerializeField, HideInInspector]
    private string _TrackedButtonId;

    public TrackedButtonId TrackedButtonId
    {
        get
        {
            try
            {
                return IxsaFenExtensions.ToEnum<TrackedButtonId>(_TrackedButtonId);
            }
            catch(Exception)
            {
                return global::TrackedButtonId.InGamePageBackButton;
            }
        }
        set
        {
            _TrackedButtonId = value.ToString();
        }
    }

    private void Start()
    {
        var button = gameObject.GetComponent<Button>();
        // If the object has no Button component, nothing is hooked and no taps are reported.
        if(button)
        {
            button.onClick.AddListener(() =>
            {
                OnClick();
            });
        }
    }

    private void OnClick()
    {
        DoOnClick(this.TrackedButtonId);
    }

    /// <summary>
    /// Also callable directly, with an optional champ, for taps that do not go through a component.
    /// It reads the current game and user from GameManager each time it is called.
    /// </summary>
    public static void DoOnClick(TrackedButtonId trackedButtonId, Champ champ = null)
    {
        Game game = GameManager.Instance.userData.currentPlayingGame;
        User user = GameManager.Instance.userData.User;

        AnalyticsManager.Instance.TrackUIButtonTapped(user, game, champ, trackedButtonId);
    }
}
