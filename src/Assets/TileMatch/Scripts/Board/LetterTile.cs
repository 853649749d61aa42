using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

// A letter tile on the board: a played tile (Locked), a tile the local player proposes (picked up again by a touch),
// or a hint tile. It shows its letter and value, and on the last letter of a word the word's score. A blank is " "
// until its letter is chosen, then that letter in upper case.
public class LetterTile : MonoBehaviour, IPointerDownHandler
{
    public TextMeshPro letter;
    [SerializeField] private TextMeshPro score;

    [SerializeField] private GameObject scoreContainer;
    [SerializeField] private TextMeshPro wordScore;
    [SerializeField] private Color legalWordColor;
    [SerializeField] private Color illegalWordColor;

    public GameObject tileObject;
    public GameObject tileContainer;
    public Animator animator;

    public int rackIndex;

    public int row { get; private set; }
    public int column { get; private set; }
    public bool Locked { get; set; }
    public string Letter { get; private set; }
    public BoardTile boardTile { get; private set; }

    public bool IsBlank
    {
        get { return Letter.ToUpper() == Letter; }
    }

    public void SetLetter(string _letter)
    {
        Letter = _letter;
        letter.text = _letter.ToUpper();
        int points = GameManager.Instance.designInformation.GetLetterScore(_letter);
        score.text = (points == 0) ? string.Empty : points.ToString();
    }

    // A played tile comes from the board; a proposed blank asks for its letter.
    public void SetLetter(string _letter, int _row, int _column, bool isPlayed)
    {
        SetLetter(_letter);
        row = _row;
        column = _column;
        if (!isPlayed && _letter == " ")
        {
            GameManager.Instance.eventManager.OnBlankLetterDropped.Invoke(this);
        }
    }

    public void SetLetterFromBlank(string upperLetter)
    {
        SetLetter(upperLetter);
    }

    public void SetPlayerNumber(int playerNumber)
    {
        System.Tuple<Color, Color> colors = GameManager.Instance.userData.currentPlayingGame.getPlayerNumber(playerNumber).TileVisuals.TileColors;
        tileObject.GetComponent<MeshRenderer>().materials[0].color = colors.Item1;
        tileObject.GetComponent<MeshRenderer>().materials[0].SetColor("_Color2", colors.Item2);
    }

    public void HideScore()
    {
        score.gameObject.SetActive(false);
    }

    public void HideStatus()
    {
        scoreContainer.SetActive(false);
    }

    public GameObject GetScoreContainer()
    {
        return scoreContainer;
    }

    // The score of the word this tile ends: the proposed move's (coloured by whether it is legal) or the last
    // played word's.
    public void SetWordScore(int points, bool isLegal, bool isLastPlayedWord)
    {
        scoreContainer.SetActive(true);
        wordScore.text = points.ToString();
        if (isLastPlayedWord)
        {
            wordScore.color = GameManager.Instance.designInformation.lastPlayedWordColor;
        }
        else
        {
            wordScore.color = isLegal ? legalWordColor : illegalWordColor;
        }
    }

    public void SetNormalLetterColor()
    {
        letter.color = GameManager.Instance.designInformation.defaultWordColor;
    }

    public void SetLastPlayedLetterColor()
    {
        letter.color = GameManager.Instance.designInformation.lastPlayedWordColor;
    }

    // Only keeps the square: the caller links the square to this tile.
    public void LinkWithBoardTile(BoardTile _boardTile)
    {
        boardTile = _boardTile;
    }

    public void UnlinkWithBoardTile()
    {
        boardTile.UnlinkWithLetterTile();
        boardTile = null;
    }

    // Touching a proposed tile picks it up: the rack takes it back as the tile being dragged.
    public void OnPointerDown(PointerEventData eventData)
    {
        if (Locked || boardTile == null)
        {
            return;
        }

        GameManager.Instance.eventManager.OnBoardLetterTilePressed.Invoke(this);
        UnlinkWithBoardTile();
        Destroy(gameObject);
    }
}
