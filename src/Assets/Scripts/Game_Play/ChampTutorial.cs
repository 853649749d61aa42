/*
 * Holds a scripted champion tutorial as a MonoBehaviour configured in the Unity inspector. Each
 * TurnScript gives the board, both racks and per-move help, hints, step ids and allowed actions
 * for one turn. Callers ask for data by 1-based turn and move numbers; turns past the script give
 * null, while hint text and step ids fall back to an empty string or a generated name. Init must
 * be called with the player's champion before the champ and opponentChamp values are set.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChampTutorial : MonoBehaviour
{
    [System.Serializable]
    public struct HelpTextList
    {
        public List<string> text;
    }

    /// <summary>
    /// The per-move lists are parallel: entry n of each describes move n+1 of this turn.
    /// </summary>
    [System.Serializable]
    public struct TurnScript
    {
        public List<string> stepIdsByMove;
        public List<WordOnBoard> boardState;
        public List<HelpTextList> helpTextByMove;
        public List<Action> validActionByMove;
        public List<string> hintTextByMove;
        public string playerRack;
        public string aiRack;
    }

    [System.Serializable]
    public struct BoardCoord
    {
        public int row;
        public int col;
    }

    [System.Serializable]
    public struct WordList
    {
        public List<WordOnBoard> words;
    }

    [System.Serializable]
    public struct ActionList
    {
        public List<Action> actions;
    }

    [System.Serializable]
    public struct WordOnBoard
    {
        public string word;
        public BoardCoord startingCoord;
        public bool isHorizontal;
        public bool localPlayer;
    }

    public enum Action {
        Anything,                   // No restrictions on where the player can move
        PlayWord,                   // The player must move a letter from the rack to the board
        UsePower1,                  // The player must use power 1
        UsePower2,                  // The player must use power 2
    }

    [SerializeField] private string opponentId;
    [SerializeField]
    private List<TurnScript> turnScripts;
    [HideInInspector]
    public Champ champ { get; private set; }
    [HideInInspector]
    public Champ opponentChamp { get; private set; }
    [SerializeField]
    private int cutoffTurnNumber;
    [SerializeField]
    private int secondPlayTurnStart;

    /// <summary>
    /// Turns are numbered from 1. With three scripts, turn 3 reads index 2 and turn 4 returns null.
    /// </summary>
    public string PlayerRackForTurn( int turn )
    {
        if( turn > turnScripts.Count )
            return null;

        return turnScripts[ turn - 1 ].playerRack;
    }

    public List<WordOnBoard> BoardForTurn( int turn )
    {
        if( turn > turnScripts.Count )
            return null;

        return turnScripts[ turn - 1 ].boardState;
    }

    public List<HelpTextList> HelpTextsForTurn( int turn )
    {
        if( turn > turnScripts.Count )
            return null;

        return turnScripts[ turn - 1 ].helpTextByMove;
    }

    public List<Action> ActionsForTurn( int turn )
    {
        if( turn > turnScripts.Count )
            return null;

        return turnScripts[ turn - 1 ].validActionByMove;
    }

    public string AIRackForTurn( int turn )
    {
        if( turn > turnScripts.Count )
            return null;

        return turnScripts[ turn - 1 ].aiRack;
    }

	/// <summary>
	/// Both turn and move are 1-based. A move beyond the hint list gives an empty string rather
	/// than an error.
	/// </summary>
	public string GetTutorialTextForTurnAndMove(int turn, int move)
	{
        if( turn > turnScripts.Count )
            return string.Empty;
        if ( move > turnScripts[ turn - 1 ].hintTextByMove.Count )
            return string.Empty;

		return turnScripts[ turn - 1 ].hintTextByMove[ move - 1 ];
	}

    /// <summary>
    /// Missing steps get a generated id, for example turn 2 move 5 gives "UnnamedStep2.5".
    /// </summary>
    public string GetStepIdForTurnAndMove(int turn, int move)
    {
        if( turn > turnScripts.Count )
            return "UnnamedStep" + turn + "." + move;
        if ( move > turnScripts[ turn - 1 ].stepIdsByMove.Count )
            return "UnnamedStep" + turn + "." + move;

		return turnScripts[ turn - 1 ].stepIdsByMove[ move - 1 ];
	}

	public int CutoffTurnNumber
	{
		get { return cutoffTurnNumber;}
	}

	public int SecondPlayTurnStart
	{
		get { return secondPlayTurnStart; }
	}

    /// <summary>
    /// The opponent champion is looked up from ChampManager using the inspector's opponentId.
    /// </summary>
    public void Init( Champ c )
    {
        champ = c;
        opponentChamp = ChampManager.Instance.ChampForId( opponentId );
    }
}
