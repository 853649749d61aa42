using System.Collections;
using System.Collections.Generic;

/* TutorialPage : InGamePage
 * The game page of a champ's tutorial (UIManager's tutorialPage): the tutorial game played as its ChampTutorial
 * scripts it. Each move of the player's turn opens with its help texts, and only the move's action goes through (else
 * its hint shows); after the tutorial bot's turn the next turn starts from the script's board and racks, and past the
 * cutoff turn the tutorial ends and the player goes back to the menu.
 */

public class TutorialPage : InGamePage
{
	private int helpTurn;
	private int helpMove;

	private ChampTutorial Tutorial
	{
		get { return lastRefreshedGame.GetTutorialSettings; }
	}

	public override void Show()
	{
		base.Show();
		GameManager.Instance.userData.User.Stats.RegisterTutorialGameStarted();
	}

	public override void RefreshUI()
	{
		base.RefreshUI();

		// Only the powers the move allows are offered (the third one when any action is)
		mySideSelectedpower1.gameObject.SetActive(mySideSelectedpower1.gameObject.activeSelf && Allows(ChampTutorial.Action.UsePower1));
		mySideSelectedpower2.gameObject.SetActive(mySideSelectedpower2.gameObject.activeSelf && Allows(ChampTutorial.Action.UsePower2));
		mySideSelectedpower3.gameObject.SetActive(mySideSelectedpower3.gameObject.activeSelf && Allows(ChampTutorial.Action.Anything));

		// A move of the player's starts: its step is tracked and its help texts show
		Game game = lastRefreshedGame;
		if (currentAnimationState != AnimationState.NoAnimation || !game.CurrentPlayer.IsLocalPlayer
			|| (helpTurn == game.LocalPlayerTurnNumber && helpMove == game.MoveNumberThisTurn))
			return;

		helpTurn = game.LocalPlayerTurnNumber;
		helpMove = game.MoveNumberThisTurn;
		AnalyticsManager.Instance.TrackEnterTutorialStep(GameManager.Instance.userData.User, Tutorial.champ, Tutorial.GetStepIdForTurnAndMove(helpTurn, helpMove));

		List<ChampTutorial.HelpTextList> help = Tutorial.HelpTextsForTurn(helpTurn);
		if (help != null && helpMove <= help.Count)
			ShowHelp(help[helpMove - 1].text);
	}

	public override void OnEndTurn()
	{
		if (Allows(ChampTutorial.Action.PlayWord))
		{
			base.OnEndTurn();
			return;
		}

		// Not the move's action: refused, with the move's hint
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.SubmitInvalidWord);
		ShowHelp(new List<string> { Tutorial.GetTutorialTextForTurnAndMove(lastRefreshedGame.LocalPlayerTurnNumber, lastRefreshedGame.MoveNumberThisTurn) });
	}

	protected override IEnumerator NextTurn(Game game)
	{
		if (game.CurrentPlayer.IsLocalPlayer)
		{
			yield return StartCoroutine(base.NextTurn(game));
			yield break;
		}

		// The player's turn has ended (a tutorial's move is not saved, so no save ends it); the tutorial bot's turn (a
		// null move), then the player's next turn or, past the cutoff turn, the end
		GameManager.Instance.eventManager.OnTurnEnded.Invoke();
		BoardMechanic.Instance.OnTurnPlayed();
		yield return StartCoroutine(game.TryStartTurn((bool result) => { }));
		if (game.LocalPlayerTurnNumber > Tutorial.CutoffTurnNumber)
		{
			GameManager.Instance.saveStateManager.UpdateUser(GameManager.Instance.userData.User, () => { });
			GoToMenuState(null);
			yield break;
		}

		game.InitStateForTutorial();
		RefreshUI();
	}

	// Whether the script lets the player's current move be this action (any action past the script)
	private bool Allows(ChampTutorial.Action action)
	{
		List<ChampTutorial.Action> actions = Tutorial.ActionsForTurn(lastRefreshedGame.LocalPlayerTurnNumber);
		int move = lastRefreshedGame.MoveNumberThisTurn;
		if (actions == null || move > actions.Count)
			return true;

		return actions[move - 1] == ChampTutorial.Action.Anything || actions[move - 1] == action;
	}

	private void ShowHelp(List<string> texts)
	{
		TutorialHelpPopup popup = UIManager.Instance.ShowPopup(MenuPopups.TutorialHelpPopup).GetComponent<TutorialHelpPopup>();
		popup.InitSingleButton(texts, () => UIManager.Instance.CloseIfOpenPopup(MenuPopups.TutorialHelpPopup));
	}
}
