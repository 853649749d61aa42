/*
 * Represents one board cell: its grid row and column, its special type, and the letter tile placed
 * on it. Whether the cell is occupied comes only from the linked letter tile. Highlighting swaps
 * sorting order, glow, particles and sprite, and tints the linked tile's material. Linking and
 * unlinking raise occupied and unoccupied events through the game manager.
 */
using UnityEngine;
using TMPro;

public class BoardTile : MonoBehaviour
{
	private BoardTileStates tileState;

	public ParticleSystem emitter;
	public GameObject glow;

	public int column { get; private set; }

	public int row { get; private set; }

	public LetterTile letterTileRef { get; private set; }

	public SpecialBoardTileType boardType { get; private set; }

	public BoardTileStates TileState
	{
		get
		{
			return tileState;
		}
		set
		{
			// An occupied tile always reads as Unavailable, whatever value is assigned.
			if (IsOccupied)
			{
				tileState = BoardTileStates.Unavailable;
			}
			else
			{
				tileState = value;
			}
		}
	}

	[SerializeField]
	private SpriteRenderer rend;

	[SerializeField]
	private TextMeshPro letter;

	[SerializeField]
	private GameObject bonusBackground;

	[SerializeField]
	private SpriteRenderer highlightOverlay;

	public void SetType(SpecialBoardTileType _type)
	{
		boardType = _type;
		rend.sprite = GameManager.Instance.designInformation.GetTileColor(_type);
	}

	public void HighlightTile()
	{
		rend.sortingOrder = 0;
		glow.gameObject.SetActive(false);
		Sprite tileColor = GameManager.Instance.designInformation.GetTileColor(boardType);
		if (tileColor != null)
		{
			rend.sprite = tileColor;
		}
		if (letterTileRef != null)
		{
			MeshRenderer component = (MeshRenderer)letterTileRef.gameObject.GetComponent<Renderer>();
			if (component != null)
			{
				component.material.color = rend.color;
			}
		}
	}

	public void UnHighlightTile()
	{
		rend.sortingOrder = -2;
		emitter.Stop();
		emitter.gameObject.SetActive(false);
		glow.gameObject.SetActive(false);
		rend.sprite = GameManager.Instance.designInformation.GetTileColor(boardType);
		if ((bool)highlightOverlay)
		{
			highlightOverlay.gameObject.SetActive(false);
			highlightOverlay.sortingOrder = -2;
		}
		if (letterTileRef != null)
		{
			MeshRenderer component = (MeshRenderer)letterTileRef.gameObject.GetComponent<Renderer>();
			if (component != null)
			{
				component.material.color = new Color(87f / 255f, 221f / 255f, 210f / 255f);
			}
		}
	}

	public void StartEmission()
	{
		emitter.gameObject.SetActive(true);
		// Pre-advances the particles by 0.7 seconds so the effect looks already running when it
		// appears.
		emitter.Simulate(0.7f);
		emitter.Play();
	}

	public void StopEmission()
	{
		emitter.Stop();
	}

	public void FadeBoardTileIn(float duration = 1f)
	{
		StartCoroutine(UIUtils.FadeObjectFromTo(rend.gameObject, 0f, 1f, duration));
	}

	public bool IsOccupied
	{
		get
		{
			return letterTileRef != null;
		}
	}

	public bool IsLocked
	{
		get
		{
			return IsOccupied && letterTileRef.Locked;
		}
	}

	public string Letter
	{
		get
		{
			// Throws when no letter tile is linked, so check IsOccupied first.
			return letterTileRef.Letter;
		}
	}

	public void SetBonusText(string text)
	{
		// The background shows only for non-empty text; null or "" hides it.
		bonusBackground.SetActive(!string.IsNullOrEmpty(text));
		letter.text = text;
	}

	public void SetMatrixPosition(int _row, int _column)
	{
		row = _row;
		column = _column;
		// Goes through the setter, so an occupied tile stays Unavailable here.
		TileState = BoardTileStates.Unavailable;
		boardType = SpecialBoardTileType.None;
	}

	public void LinkWithLetterTile(LetterTile _letterTile)
	{
		if (letterTileRef != null)
		{
			// Destroys the previously linked tile's GameObject before replacing the reference.
			Object.Destroy(letterTileRef.gameObject);
		}
		letterTileRef = _letterTile;
		GameManager.Instance.eventManager.OnTileOccupied.Invoke(this);
	}

	public void UnlinkWithLetterTile()
	{
		// Listeners run while letterTileRef is still set, so they can read the leaving tile.
		GameManager.Instance.eventManager.OnTileUnoccupied.Invoke(this);
		letterTileRef = null;
		tileState = BoardTileStates.Available;
	}

	public void ForceUnlinkWithLetterTile()
	{
		// Clears the reference without raising an event or resetting tileState.
		letterTileRef = null;
	}
}
