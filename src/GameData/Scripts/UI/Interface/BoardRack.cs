/*
 * Shows the local player's rack tiles through a dedicated camera and keeps them in step with the
 * rack model. It holds two lists: currentLetters, the tile objects sitting in rack slots, and
 * rackPositions, the slot positions with a free/taken flag. Placement is written into
 * rack.DisplayRackPosition, which maps a rack letter index to a slot index, or to -1 for no slot.
 * Event handlers lift tiles off the rack or the board into draggingTile and put dropped tiles back
 * into slots. RefreshLetters rebuilds both lists, and coroutines animate fly-in, refill, swap and
 * reordering. ConformToScreenSpace must run before letters are laid out, because it computes the
 * scaled start, spacing and threshold.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BoardRack : MonoBehaviour {
	
	/// <summary>
	/// Parent transform for every rack tile this class instantiates.
	/// </summary>
	[SerializeField] private GameObject container;
	/// <summary>
	/// Perspective camera that ConformToScreenSpace pulls back until its view height matches the UI
	/// camera's.
	/// </summary>
	[SerializeField] private Camera rackCam;
	
	/// <summary>
	/// Unscaled position of slot 0. It is multiplied by the UI scale into scaledStart, and
	/// AddStartLetters then adds the page's rack offset.
	/// </summary>
	[SerializeField] private Vector3 startPosition;
	
	/// <summary>
	/// Unscaled x gap between neighbouring slots; with a UI scale of 0.5 the default gives a
	/// scaledSpacing of 87.5.
	/// </summary>
	[SerializeField] private float letterSpacing = 175f;
	
	/// <summary>
	/// Bounds for the distance-based revert duration in OnRevertUIRackTileToRack; TileRevertTime is
	/// also the fixed duration for tiles coming back from the board.
	/// </summary>
	private const float MinRevertTime = 0.04f;
	private const float TileRevertTime = 0.300f;
	private Vector3 scaledStart;
	private float scaledSpacing;
	/// <summary>
	/// Vertical band, before scaling, around the rack line inside which a dragged tile makes
	/// CheckPositionForAnimation reorder the rack.
	/// </summary>
	private float rackSwapThreshold = 400f;
	private float scaledSwapThreshold;

	/// <summary>
	/// Tile currently held by the pointer, or null. It is not in currentLetters, and
	/// AddStartLetters creates no tile for its rack index.
	/// </summary>
	UIRackTile draggingTile;

    /// <summary>
    /// Highlight countdown in seconds. A negative value means idle, and FlashHighlight sets it to
    /// 2.
    /// </summary>
    float highlightAmount = -1f;

	/// <summary>
	/// currentLetters holds only tiles resting in slots. rackPositions gets one entry per rack
	/// letter index, left to right, and isAvailable stays true while no tile occupies that entry.
	/// </summary>
	List<UIRackTile> currentLetters = new List<UIRackTile>();
	List<RackPosition> rackPositions = new List<RackPosition>();

    public float GetTileRevertTime()
    {
        return TileRevertTime;
    }

	public bool IsDraggingTile ()
	{
		// True between picking a tile up and its revert or ResetDraggedTile.
		return draggingTile != null;
	}

	public void ResetDraggedTile ()
	{
		// Clears the drag state without moving the tile, then refreshes the in-game page's undo
		// state if that page is active.
		draggingTile = null;
		UIManager.Instance.DoIfActive (delegate(InGamePage page) {
			page.UpdateCanUndo (GameManager.Instance.userData.currentPlayingGame);
		});
	}

	public List<UIRackTile> GetCurrentLetters ()
	{
		return currentLetters;
	}

    public List<RackPosition> GetRackPositions()
    {
        return rackPositions;
    }

	public Camera RackCam() {
		return rackCam;
	}

	/// <summary>
	/// Subscribes to the same five events that OnDestroy removes, so no event reaches this
	/// component after it is destroyed.
	/// </summary>
	void Start() {
		// subscribe to our EventManager events
		GameManager.Instance.eventManager.OnRevertUIRackTileToRack += OnRevertUIRackTileToRack;
		GameManager.Instance.eventManager.OnRevertLetterTileToRack += OnRevertLetterTileToRack;
		GameManager.Instance.eventManager.OnRackTilePressed += OnRackTilePressed;
		GameManager.Instance.eventManager.OnBoardLetterTilePressed += OnBoardLetterTilePressed;
		GameManager.Instance.eventManager.OnScreenResolutionChange += this.ConformToScreenSpace;
	}

	void OnDestroy ()
	{
		GameManager.Instance.eventManager.OnRevertUIRackTileToRack -= OnRevertUIRackTileToRack;
		GameManager.Instance.eventManager.OnRevertLetterTileToRack -= OnRevertLetterTileToRack;
		GameManager.Instance.eventManager.OnRackTilePressed -= OnRackTilePressed;
		GameManager.Instance.eventManager.OnBoardLetterTilePressed -= OnBoardLetterTilePressed;
		GameManager.Instance.eventManager.OnScreenResolutionChange -= this.ConformToScreenSpace;
	}

	void OnEnable() {
	}

	public void ConformToScreenSpace() {
		UIManager uiM = UIManager.Instance;
		
		// Half the UI camera's visible height, expressed in the unscaled units of the UI root.
		float targetHeight = uiM.GetUiCamera().orthographicSize / uiM.transform.localScale.x;
		float fovRad = (((float)this.rackCam.fieldOfView / 2) * (float)Math.PI) / 180;
		// Distance at which half the vertical field of view spans targetHeight, i.e. h /
		// tan(fov/2). For example, fov 60 and height 540 give 540 / 0.577 ≈ 935.
		float distance = targetHeight / Mathf.Tan(fovRad);
		
		Vector3 pos = rackCam.transform.position;
		
		rackCam.transform.localPosition = new Vector3(0, 0, -distance);

		// Matching the UI root's position and scale puts slot coordinates in the same space as the
		// UI.
		transform.position = new Vector3 (uiM.transform.position.x, uiM.transform.position.y, 0);
		transform.localScale = uiM.transform.localScale;


		// Near and far planes bracket the distance from the camera to z = 0: from 2700 scaled
		// units in front of it to 100 scaled units beyond it.
		rackCam.nearClipPlane = -(rackCam.transform.position.z) - 2700 * uiM.transform.localScale.z;
		rackCam.farClipPlane = -(rackCam.transform.position.z) + 100f * uiM.transform.localScale.z;

		// These scaled values feed AddStartLetters and CheckPositionForAnimation, so the letters
		// are laid out again below with them.
		scaledStart = this.startPosition * uiM.transform.localScale.x;
		scaledSpacing = this.letterSpacing * uiM.transform.localScale.x;
		scaledSwapThreshold = rackSwapThreshold * uiM.transform.localScale.x;

        if (GameManager.Instance.userData.currentPlayingGame!= null) {
            this.RefreshLetters(GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Rack);
        }

    }

	// Update is called once per frame
	void Update () {
        Game game = GameManager.Instance.userData.currentPlayingGame;
        if (game == null) {
            return;
        }

        // Nothing to animate while idle; only FlashHighlight starts the countdown.
        if (highlightAmount < 0f) {
            return;
        }
        highlightAmount -= Time.deltaTime;
        // Clamping at 0 instead of going negative keeps the loop running, writing 0 each frame
        // until the next flash.
        if (highlightAmount < 0f) {
            highlightAmount = 0f;
        }


        Rack rack = game.LocalPlayer.Rack;
        foreach (UIRackTile tile in currentLetters) {
            // A tile is highlighted when its slot lies inside the inclusive HighlightRange.
            bool shouldHighlight = rack.HighlightRange != null && rack.HighlightRange.Item1 <= rack.DisplayRackPosition[tile.rackIndex] && rack.DisplayRackPosition[tile.rackIndex] <= rack.HighlightRange.Item2;
            // Full strength while more than 0.5 s remains, then a linear fade; at 0.25 s left the
            // highlight is 0.5.
            tile.Highlight = shouldHighlight ? (highlightAmount > 0.5f ? 1f : highlightAmount * 2f) : 0f;
        }
	}

    void FlashHighlight() {
        // Two seconds: 1.5 s at full strength followed by a 0.5 s fade in Update.
        highlightAmount = 2f;
    }

	/// <summary>
	/// Lifts a proposed tile off the board. A new rack tile is created, made the dragged tile and
	/// removed from the proposed move in the model; the board tile object itself is not touched
	/// here.
	/// </summary>
	void OnBoardLetterTilePressed (LetterTile _pressedTile)
	{
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.LetterPickup);
		
		Player player = GameManager.Instance.userData.currentPlayingGame.LocalPlayer;
		// Any pending highlight is dropped once the player starts moving tiles.
		player.Rack.HighlightRange = null;
		
		UIManager.Instance.DoIfActive (delegate(InGamePage page) {
			page.CloseDetailDialog ();
		});
		UIRackTile clonedLetter = Instantiate (player.Skin.RackTile);
		clonedLetter.transform.SetParent (container.transform, false);
		// Last sibling so the dragged tile draws above the tiles still in the rack.
		clonedLetter.transform.SetAsLastSibling ();
		clonedLetter.SetPlayerNumber (player.PlayerNumber);

		// A blank loses its chosen letter and shows " " again.
		if (_pressedTile.IsBlank) {
			GameManager.Instance.userData.currentPlayingGame.CurrentPlayer.Rack.chooseLetterForBlank (_pressedTile.rackIndex, " ");
			clonedLetter.Letter = " ";
		}
		else {
			clonedLetter.Letter = _pressedTile.Letter;
		}
		
		int index = _pressedTile.rackIndex;
		clonedLetter.rackIndex = index;
		
		clonedLetter.SelectLetter ();
		
		// set it to a smaller scale so we can animate out from there
		clonedLetter.transform.localScale = clonedLetter.GetUnpressedScale ();
		UIUtils.StartCoroutineHF (clonedLetter, UIUtils.ScaleObject (clonedLetter.gameObject, clonedLetter.GetPressedScale(), 0.07f));

		// The tile only joins currentLetters when it is reverted to a slot.
		draggingTile = clonedLetter;

		UIManager.Instance.DoIfActive (delegate (InGamePage page) {
			page.UpdateCanUndo (GameManager.Instance.userData.currentPlayingGame);
		});

		Game game = GameManager.Instance.userData.currentPlayingGame;
		if (game != null) {
			clonedLetter.UpdateScore (game);
			player.Rack.RemoveProposedLetter (clonedLetter.rackIndex);
		}
	}

	/// <summary>
	/// Lifts a tile that is sitting in the rack; clicks on tiles not in currentLetters only clear
	/// the highlight and close the dialog.
	/// </summary>
	void OnRackTilePressed (UIRackTile _letter)
	{
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.LetterPickup);

		Player player = GameManager.Instance.userData.currentPlayingGame.LocalPlayer;
		player.Rack.HighlightRange = null;

		foreach (UIRackTile tile in currentLetters) {
			tile.Highlight = 0f;
		}



		UIManager.Instance.DoIfActive (delegate(InGamePage page) {
			page.CloseDetailDialog ();
		});

		if (currentLetters.Contains (_letter)) {
			Game game = GameManager.Instance.userData.currentPlayingGame;
			Rack rack = game.LocalPlayer.Rack;
            int index = _letter.rackIndex;
            if (index < 0) {
            }
			int rackPositionIndex = rack.DisplayRackPosition [index];

			currentLetters.Remove (_letter);
			draggingTile = _letter;
			UIManager.Instance.DoIfActive (delegate (InGamePage page) {
				page.UpdateCanUndo (GameManager.Instance.userData.currentPlayingGame);
			});
			
			// Freeing the slot lets CheckPositionForAnimation shift neighbours into it while the
			// tile is dragged.
			rackPositions [rackPositionIndex].isAvailable = true;

			if (DesignInformation.debugDisplayPlacement) {
			}

			// -1 marks a rack letter as having no slot.
			rack.DisplayRackPosition [_letter.rackIndex] = -1;

			if (DesignInformation.debugDisplayPlacement) {
				string curRack = string.Empty;
				for (int i = 0; i < game.RackSize; ++i) {
					curRack += rack.DisplayRackPosition [i] + " ";
				}
			}
		}
	}

	/// <summary>
	/// Drops a dragged rack tile into the free slot nearest its current position, records that slot
	/// in the model and animates the tile there.
	/// </summary>
	void OnRevertUIRackTileToRack (UIRackTile _letter)
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		Rack rack = game.LocalPlayer.Rack;
		// Returns -1 when no slot is free.
		int rackPostionIndex = this.GetAvaialableRackPositionIndex (_letter.transform.position);
		RackPosition rP = rackPositions [rackPostionIndex];

		currentLetters.Add (_letter);

		if (DesignInformation.debugDisplayPlacement) {
		}

		rack.DisplayRackPosition [_letter.rackIndex] = rackPostionIndex;

		if (DesignInformation.debugDisplayPlacement) {
			string curRack = string.Empty;
			for (int i = 0; i < game.RackSize; ++i) {
				curRack += rack.DisplayRackPosition [i] + " ";
			}
		}


		rP.isAvailable = false;
		draggingTile = null;
		UIManager.Instance.DoIfActive (delegate (InGamePage page) {
			page.UpdateCanUndo (GameManager.Instance.userData.currentPlayingGame);
		});
		
		float tileRevertTime = Vector3.Distance (_letter.transform.position, rP.position);

        // determine a total progress time based on distance of revert, from MinRevertTime
        tileRevertTime = MinRevertTime + Mathf.InverseLerp(400f, 1800f, tileRevertTime) * (TileRevertTime - MinRevertTime);
		
		_letter.StartCoroutine (UIUtils.MoveObjectTo (_letter.gameObject, rP.position, tileRevertTime));
	}

	/// <summary>
	/// Returns a tile from the board to the rack as a new rack tile that starts at the board tile's
	/// screen position and moves to a slot over TileRevertTime.
	/// </summary>
	void OnRevertLetterTileToRack (LetterTile _letter)
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		Rack rack = game.LocalPlayer.Rack;

		// Reuses the slot still recorded for this letter. Otherwise it takes the lowest free slot.
		int rackPostionIndex = rack.DisplayRackPosition[_letter.rackIndex];
        if (rackPostionIndex < 0) {
            rackPostionIndex = GetAvaialableRackPositionIndex();
        }
        RackPosition rP = rackPositions [rackPostionIndex];


		if (_letter.IsBlank) {
			_letter.SetLetter (" ");
		}

		
		// Board world position converted through the board camera to screen coordinates, with z
		// taken from the target slot so the move stays in the rack plane.
		Vector3 boardLetterPosition = BoardMechanic.Instance.boardVisualCreation.BoardCamera.boardCam.WorldToScreenPoint(_letter.transform.position);
		boardLetterPosition.z = rP.position.z;
		
		Player player = GameManager.Instance.userData.currentPlayingGame.LocalPlayer;
		UIRackTile clonedLetter = Instantiate (player.Skin.RackTile);

		clonedLetter.transform.SetParent (container.transform, false);
		clonedLetter.transform.position = boardLetterPosition;
		clonedLetter.SetPlayerNumber (player.PlayerNumber);
		clonedLetter.rackIndex = _letter.rackIndex;
		clonedLetter.Letter = _letter.Letter;
		clonedLetter.UpdateScore (GameManager.Instance.userData.currentPlayingGame);
		currentLetters.Add (clonedLetter);

		if (DesignInformation.debugDisplayPlacement) {
		}

		rack.DisplayRackPosition [_letter.rackIndex] = rackPostionIndex;

		if (DesignInformation.debugDisplayPlacement) {
			string curRack = string.Empty;
			for (int i = 0; i < game.RackSize; ++i) {
				curRack += rack.DisplayRackPosition [i] + " ";
			}
		}

		rP.isAvailable = false;
		clonedLetter.StartCoroutine (UIUtils.MoveObjectTo (clonedLetter.gameObject, rP.position, TileRevertTime));
	}

	/// <summary>
	/// Releases the dragged tile as if the pointer were lifted, with forceRackReturn set so the
	/// tile's own release logic handles the return.
	/// </summary>
	public void RevertDraggingTileToRack() {
		if (draggingTile != null) {
			// A local copy lets the flag be reset even if draggingTile is cleared during
			// OnPointerUp.
			UIRackTile tile = draggingTile; // reference

            // this tile will do all the work if needed to revert to board
            draggingTile.forceRackReturn = true;
			draggingTile.OnPointerUp(null);

			// but if not (there wasn't a board spot nearby) revert to rack
			tile.forceRackReturn = false;
		}
	}

	/// <summary>
	/// Free slot nearest to placedPos. Ties keep the lower index because the comparison is strict,
	/// and the result is -1 when every slot is taken.
	/// </summary>
	private int GetAvaialableRackPositionIndex (Vector3 placedPos)
	{
		float minDist = float.MaxValue;
		int rpIndex = -1;
		for (int i=0; i<rackPositions.Count; i++) {
			if (rackPositions [i].isAvailable) {
				if (Vector3.Distance (rackPositions [i].position, placedPos) < minDist) {
					minDist = Vector3.Distance (rackPositions [i].position, placedPos);
					rpIndex = i;
				}
			}
		}

		return rpIndex;
	}

	/// <summary>
	/// Lowest-index free slot, or -1 when every slot is taken.
	/// </summary>
	private int GetAvaialableRackPositionIndex ()
	{
		for (int i=0; i<rackPositions.Count; i++) {
			if (rackPositions [i].isAvailable) {
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Destroys the slotted tiles and forgets all slots. draggingTile is not in currentLetters, so
	/// it survives this.
	/// </summary>
	public void ClearRack() {
		// clear the reference positions
		rackPositions.Clear ();

		// clear the visual tiles
		for (int i = 0; i < currentLetters.Count; ++i) {
			Destroy(currentLetters[i].gameObject);
		}
		currentLetters.Clear ();
	}
	
	/// <summary>
	/// Slot index of a tile, read from the model through its rack index.
	/// </summary>
	public int GetDisplayIndexOfLetter (UIRackTile _letter)
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		Rack rack = game.LocalPlayer.Rack;

		return rack.DisplayRackPosition [_letter.rackIndex];
	}

	/// <summary>
	/// Returns the position in currentLetters, not a rack index, of the tile whose model slot
	/// equals _displayIndex, or -1. GetMovableLetters indexes currentLetters with it.
	/// </summary>
	public int GetRackIndexAtDisplayIndex (int _displayIndex)
	{
		for (int i = 0; i < currentLetters.Count; ++i) {
			UIRackTile letter = currentLetters [i];

			Game game = GameManager.Instance.userData.currentPlayingGame;
			Rack rack = game.LocalPlayer.Rack;

			if (rack.DisplayRackPosition [letter.rackIndex] == _displayIndex) {
				return i;
			}
		}

		return -1;
	}

    /// <summary>
    /// Matches by position within 1 unit, so it only finds a tile that has settled in the slot, not
    /// one that is still moving.
    /// </summary>
    public UIRackTile GetTileForVisualIndex(int index) {
        if (index >= rackPositions.Count) {
            return null;
        }

        RackPosition rackPosition = rackPositions[index];
        foreach (var tile in currentLetters) {
            var dist = Vector3.Distance(rackPosition.position, tile.transform.position);
            if (dist < 1f) {
                return tile;
            }
        }
        return null;
    }

    /// <summary>
    /// Inverse of GetTileForVisualIndex, also by position within 1 unit; -1 when the tile is not
    /// resting on a slot.
    /// </summary>
    public int GetVisualIndexForTile(UIRackTile tile) {
        var pos = tile.transform.position;
        for (int i = 0; i < rackPositions.Count; i++) {
            var dist = Vector3.Distance(rackPositions[i].position, pos);
            if (dist < 1f) {
                return i;
            }
        }
        return -1;
    }

    public UIRackTile GetRackTileForRackIndex(int rackIndex) {
        foreach (var tile in currentLetters) {
            if (tile.rackIndex == rackIndex) {
                return tile;
            }
        }
        return null;
    }

    /// <summary>
    /// Indices of free slots in ascending order.
    /// </summary>
    public List<int> GetEmptySlotsIndexes() {
        var result = new List<int>();
        for (int i = 0; i < rackPositions.Count; i++) {
            if (rackPositions[i].isAvailable) {
                result.Add(i);
            }
        }
        return result;
    }

	/// <summary>
	/// Rebuilds the rack and then waits for the fly-in, so the caller has to run it as a coroutine.
	/// </summary>
	public IEnumerator InitAndAnimateTileReveal(Rack rack) {
    	this.RefreshLetters(rack);
		yield return StartCoroutine(PlayStartGameAnimations());
	}

    /// <summary>
    /// The model's DisplayRackPosition is already shuffled; each tile bounces to its new slot, and
    /// the last argument grows by 50 per tile.
    /// </summary>
    public void RackWasShuffled(Rack rack) {
        for (int i = 0; i < currentLetters.Count; i++) {
            var index = rack.DisplayRackPosition[currentLetters[i].rackIndex];
            currentLetters[i].BounceToNewRackPosition(rackPositions[index].position, 0f, 0.5f, 50 * i);
        }
    }

    public void RefreshLetters(Rack rack = null, InGamePage _page = null) {
        // Without a current game there is nothing to show. A null rack means the local player's
        // rack.
        if (GameManager.Instance.userData.currentPlayingGame == null) {
            return;
        }
        if (rack == null) {
            rack = GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Rack;
        }
        this.ClearRack();
        this.AddStartLetters(rack, _page);
    }

    /// <summary>
    /// Lays out one slot per rack letter index at start.x + i * scaledSpacing, then places each
    /// needed tile in the slot the model gives it. For example, a rack of 7 with one letter
    /// proposed on the board gives 7 slots and 6 tiles.
    /// </summary>
    public void AddStartLetters(Rack rack, InGamePage _page = null) {
        Vector3 start = this.scaledStart;
        // An explicit _page overrides the active page; the page's rack offset is added to the
        // scaled start.
        InGamePage page = UIManager.Instance.GetActivePage().GetComponent<InGamePage>();
        if (_page != null) {
            page = _page;
        } 
        if (page != null) {
            start += page.GetRackStartPosition();
        }

        Player player = GameManager.Instance.userData.currentPlayingGame.LocalPlayer;

		for (int i = 0; i < rack.Letters.Count; ++i) {

			// No tile is needed for an empty letter, a letter placed in the proposed move, or the
			// letter being dragged.
			bool needTile = true;

            string letter = rack.Letters[i];
			if (letter == null) {
				needTile = false;
			}

			if (rack.ProposedMove[i] != null) {
				needTile = false;
            }

            if (draggingTile != null && draggingTile.rackIndex == i) {
                needTile = false;
            }

            UIRackTile letterObject = Instantiate(player.Skin.RackTile);
            letterObject.transform.SetParent (this.container.transform, false);
			letterObject.transform.position = new Vector3 (start.x + i * scaledSpacing, start.y, 0);

			letterObject.SetPlayerNumber (GameManager.Instance.userData.currentPlayingGame.LocalPlayer.PlayerNumber);

            if (letter != null) {
                letterObject.Letter = letter;
            }

			letterObject.rackIndex = i;
			letterObject.UpdateScore (GameManager.Instance.userData.currentPlayingGame);
			letterObject.Highlight = 0f;

			currentLetters.Add(letterObject);

            RackPosition newRackPosition = new RackPosition (letterObject.transform.position, true);
			rackPositions.Add(newRackPosition);

            // The slot is recorded even when the tile is discarded, so the slot count always
            // equals rack.Letters.Count.
            if (!needTile) {
                currentLetters.Remove(letterObject);
                Destroy(letterObject.gameObject);
            }
        }

        foreach (UIRackTile letterInQuestion in currentLetters) {
            // Each remaining letter's DisplayRackPosition has to be a valid slot index here; tiles
            // move from their layout position to that slot, which is then marked taken.
            RackPosition letterPos = rackPositions [rack.DisplayRackPosition[letterInQuestion.rackIndex]];
            letterInQuestion.transform.position = letterPos.position;
            letterPos.isAvailable = false;

            bool shouldHighlight = rack.HighlightRange != null && rack.HighlightRange.Item1 <= rack.DisplayRackPosition[letterInQuestion.rackIndex] && rack.DisplayRackPosition[letterInQuestion.rackIndex] <= rack.HighlightRange.Item2;
            // The tile takes the current countdown value, and FlashHighlight restarts the timer at
            // 2 so Update can fade it.
            letterInQuestion.Highlight = shouldHighlight ? highlightAmount : 0f;
            if (shouldHighlight) {
                FlashHighlight();
            }

        }

    }

	IEnumerator PlayStartGameAnimations () {
		yield return StartCoroutine (DoTileFlyin ());
	}

	/// <summary>
	/// Sends every slotted tile offscreen to the right (screen width + 80, mid height), hidden and
	/// flagged for its intro animation. After 0.7 s each one is shown and moved to its slot, 0.12 s
	/// apart. With 7 tiles this takes about 0.7 + 0.84 + 0.9 = 2.44 s plus a few frames.
	/// </summary>
	IEnumerator DoTileFlyin () {
		List<Vector3> offscreenPosition = new List<Vector3> ();

		for (int i = 0; i < currentLetters.Count; ++i) {
			UIRackTile letterObject = currentLetters [i];

			offscreenPosition.Add (new Vector3 (UnityEngine.Screen.width + 80, UnityEngine.Screen.height / 2, letterObject.transform.position.z));
			letterObject.transform.position = offscreenPosition [i];
            letterObject.gameObject.SetActive(false);
            letterObject.GetComponent<TileIntroAnimation>().doAnimation = true;
		}

		yield return new WaitForSeconds (0.7f);

		for (int i = 0; i < currentLetters.Count; ++i) {
			UIRackTile letter = currentLetters [i];
			RackPosition letterDestination = rackPositions [GetDisplayIndexOfLetter (letter)];
            letter.gameObject.SetActive(true);
            // The tile is moved one frame after it is shown.
            yield return new WaitForEndOfFrame();
            letter.transform.position = letterDestination.position;

			yield return new WaitForSeconds (0.12f);
		}

		yield return new WaitForSeconds (0.9f);
	}

	/// <summary>
	/// Plans a shift to the left that closes gaps. Each free slot takes the tile from the nearest
	/// taken slot to its right, and the flags are swapped so that the vacated slot is filled later
	/// in the same pass. Example: [T,F,T,F,T] becomes [T,T,T,F,F]; the tile at 2 goes to 1, and the
	/// tile at 4 goes to 2.
	/// </summary>
	private List<System.Tuple<UIRackTile, Vector3>> GetRackShiftPositions() {
        var tilesToFinalPositions = new List<System.Tuple<UIRackTile, Vector3>>();
        for (int rackPosIndex = 0; rackPosIndex < rackPositions.Count; rackPosIndex++) {
            RackPosition pos = rackPositions[rackPosIndex];
            if (pos.isAvailable) {

                // find letter closest to the right
                for (int j = rackPosIndex + 1; j < rackPositions.Count; j++) {
                    if (!rackPositions[j].isAvailable) {
                        // Tiles are not moved here, so a lookup by current position still finds
                        // the tile at j.
                        var tile = GetTileForVisualIndex(j);
                        if (tile != null) {
                            tilesToFinalPositions.Add(new System.Tuple<UIRackTile, Vector3>(tile, rackPositions[rackPosIndex].position));
                        }
                        
                        // Flags are swapped even when no tile was found at j.
                        rackPositions[rackPosIndex].isAvailable = false;
                        rackPositions[j].isAvailable = true;
                        break;
                    }
                }
            }
        }
        return tilesToFinalPositions;
	}

	/// <summary>
	/// Slides the tiles left to close gaps, rebuilds the rack from the refilled model and flies in
	/// the tiles in the slots past the old tile count.
	/// </summary>
	public IEnumerator AnimateRefillRack(Rack rack)
	{
		var tilesToFinalPositions = GetRackShiftPositions();

		CoroutineContainer slideActions = new CoroutineContainer (this, CoroutineContainer.Type.Concurrent);
		foreach (var tileToFinalPostion in tilesToFinalPositions) {
			var tilePos = tileToFinalPostion.Item1.transform.position;
			var dist = Vector3.Distance(tilePos, tileToFinalPostion.Item2);

			// Duration is distance / 1000, so a 500-unit slide takes 0.5 s, and all slides run
			// together.
			var duration = dist / 1000.0f;  // ok if the dist is 500, it takes 0.5sec. that's the base case; make modifiers later
			slideActions.AddCoroutine(UIUtils.MoveObjectTo(tileToFinalPostion.Item1.gameObject, tileToFinalPostion.Item2, duration));
		}
		yield return slideActions.WaitForAll();


		Vector2 startPos = new Vector2 (UnityEngine.Screen.width + 80, UnityEngine.Screen.height / 2);

		tilesToFinalPositions.Clear ();
		// After compaction the old tiles fill slots 0 up to this count. With 4 old tiles in a
		// 7-letter rack, slots 4 to 6 are the new ones.
		var previousLetterCount = currentLetters.Count;

		RefreshLetters(rack);

		// Play the letter fall-in animation.
		for (int i = previousLetterCount; i < rackPositions.Count; i++) {
			if (rackPositions[i].isAvailable) {
				continue;
			}
			var tile = GetTileForVisualIndex(i);
			if ( tile != null && tile.gameObject != null) {
				tile.gameObject.transform.position = startPos;
				tile.gameObject.SetActive(false);
				tile.GetComponent<TileIntroAnimation>().doAnimation = true;
				tilesToFinalPositions.Add(new System.Tuple<UIRackTile, Vector3>(tile, rackPositions[i].position));
			}
		}

		// Same reveal as DoTileFlyin: each tile is shown, moved one frame later, and the next
		// follows 0.12 s after.
		for (int i = 0; i < tilesToFinalPositions.Count; i++) {
			tilesToFinalPositions[i].Item1.gameObject.SetActive(true);
			yield return new WaitForEndOfFrame ();
			tilesToFinalPositions[i].Item1.gameObject.transform.position = tilesToFinalPositions[i].Item2;
			yield return new WaitForSeconds (0.12f);
		}

		// Wait for the animation to complete.
		yield return new WaitForSeconds (0.8f);
	}

	/// <summary>
	/// Marks the tiles whose rack indices are being exchanged, slides them down off the rack, and
	/// closes the gaps. It then reuses the same tile objects for newRack's letters, filling the
	/// lowest free slots.
	/// </summary>
	public IEnumerator AnimateFreeTileSwap(List<int> indicesToRemove, Rack newRack) {

		List<UIRackTile> lettersToRemove = new List<UIRackTile>();
		foreach (UIRackTile tile in currentLetters) {
			if (indicesToRemove.Contains(tile.rackIndex)) {
				lettersToRemove.Add (tile);
				int visualIndex = GetVisualIndexForTile(tile);
                // When the tile is not resting on a slot, slot 0 is freed instead.
                if (visualIndex < 0) {
                    visualIndex = 0;
                }
                rackPositions [visualIndex].isAvailable = true;
			}
		}

		// mark the tiles being removed
		for (int i = 0; i < lettersToRemove.Count; i++) {
            UIRackTile tile = lettersToRemove [i];
			tile.AddOverlay (BoardVisualCreation.TileOverlay.Arrow, new Vector3 (-0.35f, 0.35f, 0f), Vector3.one);
		}

		// pause
		yield return new WaitForSeconds (1f);
		
		// animate drag off and down
		for (int i = 0; i < lettersToRemove.Count; i++) {
            UIRackTile letter = lettersToRemove [i];

			Vector3 curPos = letter.transform.position;
			// Every tile but the last drops to y -100 and starts 0.25 s after the one before. The
			// last drops to y -50, and the coroutine waits for it to finish.
			if (i < lettersToRemove.Count - 1) {
				StartCoroutine (UIUtils.MoveObjectTo (letter.gameObject, new Vector3 (curPos.x, -100f, curPos.z), 0.6f));
				yield return new WaitForSeconds (0.25f);
			} else {
				yield return StartCoroutine (UIUtils.MoveObjectTo (letter.gameObject, new Vector3 (curPos.x, -50f, curPos.z), 0.6f));
			}
		}

		foreach (UIRackTile letter in lettersToRemove) {
			letter.SetPlayerNumber (newRack.Player.PlayerNumber);

			// Parked offscreen to the right until it slides into a free slot below.
			letter.transform.position = new Vector3 (UnityEngine.Screen.width + 80, UnityEngine.Screen.height / 2, letter.transform.position.z);

			letter.RemoveAllOverlays ();
		}

		var tilesToFinalPositions = GetRackShiftPositions();

		CoroutineContainer slideActions = new CoroutineContainer (this, CoroutineContainer.Type.Concurrent);
		foreach (var tileToFinalPostion in tilesToFinalPositions) {
			var tilePos = tileToFinalPostion.Item1.transform.position;
			var dist = Vector3.Distance(tilePos, tileToFinalPostion.Item2);
			
			var duration = dist / 1000.0f;  // ok if the dist is 500, it takes 0.5sec. that's the base case; make modifiers later
			slideActions.AddCoroutine(UIUtils.MoveObjectTo(tileToFinalPostion.Item1.gameObject, tileToFinalPostion.Item2, duration));
		}
		yield return slideActions.WaitForAll();

		Game game = GameManager.Instance.userData.currentPlayingGame;
        
        for (int i = 0; i < lettersToRemove.Count; i++) {
            UIRackTile letter = lettersToRemove[i];
            
            // Each reused tile takes the lowest free slot j and uses j both as its rack index and
            // as the index into newRack.Letters.
            for (int j = 0; j < rackPositions.Count; j++) {
				if (!rackPositions [j].isAvailable) {
					continue;
				}
				rackPositions [j].isAvailable = false;

				letter.Letter = newRack.Letters [j];
				letter.rackIndex = j;
				letter.UpdateScore (game);

				// As above, the last move is awaited and the others start 0.35 s apart.
				if (i < lettersToRemove.Count - 1) {
					StartCoroutine (UIUtils.MoveObjectTo (letter.gameObject, rackPositions [j].position, 0.5f));
					yield return new WaitForSeconds (0.35f);
				} else {
					yield return StartCoroutine (UIUtils.MoveObjectTo (letter.gameObject, rackPositions [j].position, 0.5f));
				}
				break;
			}
		}
	}

    /// <summary>
    /// Frees the slot of the tile with this rack index, clears its mapping and destroys the tile.
    /// If the tile does not rest on a slot, the slot with the same number as the rack index is
    /// freed instead.
    /// </summary>
    public void RemoveLetterAtRackIndex(int rackIndex) {
        Game game = GameManager.Instance.userData.currentPlayingGame;
        Rack rack = game.LocalPlayer.Rack;

        UIRackTile tileInSlot = GetRackTileForRackIndex(rackIndex);
        int visualIndex = tileInSlot ? GetVisualIndexForTile(tileInSlot) : -1;
        rackPositions[visualIndex >= 0 ? visualIndex : rackIndex].isAvailable = true;

        if (DesignInformation.debugDisplayPlacement) {
        }

        rack.DisplayRackPosition[rackIndex] = -1;

        if (DesignInformation.debugDisplayPlacement) {
            string curRack = string.Empty;
            for (int i = 0; i < game.RackSize; ++i) {
                curRack += rack.DisplayRackPosition[i] + " ";
            }
        }

        UIRackTile tileToRemove = null;
        foreach (var tile in currentLetters) {
            if (tile.rackIndex == rackIndex) {
                tileToRemove = tile;
                break;
            }
        }

        if (tileToRemove) {
            currentLetters.Remove(tileToRemove);
            Destroy(tileToRemove.gameObject);
        } else {
            // Throws when no slotted tile has this rack index; the slot and mapping changes above
            // have already been applied by then.
            throw new Exception("Tile not found with rack index " + rackIndex);
        }
    }

	/// <summary>
	/// Orders the two slot indices so startIndex ≤ endIndex, with isReversed set when the move goes
	/// left. It returns the tiles in that inclusive slot range in ascending slot order. Example:
	/// taken 5 and target 2 give the range 2..5, returned as the tiles in slots 3, 4 and 5.
	/// </summary>
	private List<UIRackTile> GetMovableLetters(int _currentPositionIndex, int _moveToIndex, ref int startIndex, ref int endIndex, ref bool isReversed)
	{
        startIndex = _currentPositionIndex;

        endIndex = _moveToIndex;
		isReversed = false;

		if (_currentPositionIndex > _moveToIndex) {
			int temp = startIndex;
			startIndex = endIndex;
			endIndex = temp;
			isReversed = true;
		}
		

		
		List<UIRackTile> movable = new List<UIRackTile>();
		for (int i = startIndex; i <= endIndex; ++i) {
			int index = GetRackIndexAtDisplayIndex(i);
			if (index != -1) {
				movable.Add(currentLetters [index]);
			}
		}

        return movable;
	}

	/// <summary>
	/// Reorders the rack around a dragged tile. Inside the vertical band it finds the nearest taken
	/// slot and the nearest free slot. If the taken slot is closer, the tiles between the two shift
	/// one slot toward the free slot, which opens a gap under the dragged tile.
	/// </summary>
	public void CheckPositionForAnimation(Vector3 _letterPosition) {
		// This is for swapping tiles on the rack
		float middle = scaledStart.y;
		InGamePage page = UIManager.Instance.GetActivePage().GetComponent<InGamePage>();
		if (page != null) {
			middle += page.GetRackStartPosition ().y;
		}
		// Vertical distance from the rack line; the page's rack offset is included, as in
		// AddStartLetters.
		float pY = Math.Abs (middle - _letterPosition.y);
		
		if (pY < scaledSwapThreshold) {
			float minDistTaken = float.MaxValue;
			float minDistAvailable = float.MaxValue;
			int indexOfClosestAvailable = -1;
			int indexOfClosestTaken = -1;
			
			for (int i=0; i<rackPositions.Count; i++) {
				float dist = Vector3.Distance (_letterPosition, rackPositions [i].position);
				
				if (!rackPositions [i].isAvailable && dist < minDistTaken) {
					indexOfClosestTaken = i;
					minDistTaken = dist;
				} else if (rackPositions [i].isAvailable && dist < minDistAvailable) {
					indexOfClosestAvailable = i;
					minDistAvailable = dist;
				}
			}
			
			if (minDistTaken < minDistAvailable) {
				int startPos = -1;
				int endPos = -1;
				bool isReversed = false;
				
				List<UIRackTile> movableLetter = GetMovableLetters (indexOfClosestTaken, indexOfClosestAvailable, ref startPos, ref endPos, ref isReversed);
				if (movableLetter.Count == 0) {
					return;
				}
				// The gap moves from the free slot to the taken one.
				rackPositions [indexOfClosestTaken].isAvailable = true;
				rackPositions [indexOfClosestAvailable].isAvailable = false;

				StartCoroutine (MoveLetterToPos (movableLetter, startPos, endPos, isReversed));
			}
		}
	}

	/// <summary>
	/// Moves each tile to a consecutive slot, updates the model and waits for the bounces to end.
	/// </summary>
	IEnumerator MoveLetterToPos(List<UIRackTile> _movableLetter, int startIndex, int endIndex, bool isReversed)
	{
		// Asks for 60 fps for the length of the animation; the request is deactivated at the end.
		FrameRateRequest frq = new FrameRateRequest (60).Activate ();

		Game game = GameManager.Instance.userData.currentPlayingGame;
		Rack rack = game.LocalPlayer.Rack;

		// A rightward move starts one past the first tile's slot, and a leftward move starts at
		// the free slot. Example: taken 3 and free 5 move the tiles in slots 3 and 4 to 4 and 5.
		int startIndexAdjust = isReversed ? 0 : 1;
		int start = startIndex + startIndexAdjust;
		isReversed = true;

        // The wait grows by 0.05 s per extra tile, the same step as each tile's offset; three
        // tiles wait 0.35 s.
        float endProgress = 0.250f + 0.050f * (_movableLetter.Count - 1);
        for (int i = 0; i < _movableLetter.Count; ++i) {
            int nextIndex = isReversed == false ? start - i : start + i;

            var offset = i * 0.05f;
            var durationRatio = 0.25f;
            if (DesignInformation.debugDisplayPlacement) {
            }

            // The model is updated when the animation starts, so lookups through
            // DisplayRackPosition already see the new order.
            rack.DisplayRackPosition [ _movableLetter[i].rackIndex ] = nextIndex;
            _movableLetter[i].BounceToNewRackPosition(rackPositions[nextIndex].position, offset, durationRatio, 0);
		}

        yield return new WaitForSeconds(endProgress);
		

        if (DesignInformation.debugDisplayPlacement) {
            List<bool> seen = new List<bool>();
            for (int i = 0; i < game.RackSize; ++i) {
                seen.Add(false);
            }

            for (int i = 0; i < game.RackSize; ++i) {
                int slotIndex = rack.DisplayRackPosition[i];
                if (slotIndex < 0 || slotIndex > game.RackSize) {
                    continue;
                }

                if (seen[slotIndex]) {
                    continue;
                }

                seen[slotIndex] = true;
            }
        }
        if (DesignInformation.debugDisplayPlacement) {
               string curRack = string.Empty;
               for (int i = 0; i < game.RackSize; ++i) {
                   curRack += rack.DisplayRackPosition [i] + " ";
               }
        }


		// Ends the frame-rate request made on entry.
		frq.Deactivate ();
	}
}
