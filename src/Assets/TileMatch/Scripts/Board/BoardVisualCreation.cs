/*
 * Builds and drives the visible board for a tile-matching word game: a grid of pooled board tiles,
 * the letter tiles placed on them, hint overlays, highlights, and timed reveal animations.
 * InitBoard must come first: it computes the tile size and start position, fills the jagged
 * gameBoard array row by row, and frames the camera. Most other methods index into
 * gameBoard[row][column], so they need an initialized board. Clearing returns tiles to a stack for
 * the next board and destroys every other child of the board container. Word-selection and
 * score-badge methods share the last-played-word and last-letter fields, so that hiding one status
 * can restore another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoardVisualCreation : MonoBehaviour {
  /// <summary>
  /// Row and column offsets to the four neighbours, in the order right, left, below, above.
  /// RevealLocalPlayerTiles depends on this order when it maps each entry to an emit flag.
  /// </summary>
  private List<Tuple<int, int>> SkadooshAdjacencies = new List<Tuple<int, int>> {
    new Tuple<int, int>(0, 1),
    new Tuple<int, int>(0, -1),
    new Tuple<int, int>(1, 0),
    new Tuple<int, int>(-1, 0),
  };

  [SerializeField]
  private List<Sprite> tileOverlaySprites;

  public enum TileOverlay
  {
    Arrow,
    SelectionBorder,
    SelectionBorderBlue
  };

  /// <summary>
  /// Built in Awake by position, so the serialized sprite list must follow the enum order: index 0
  /// is Arrow, 1 is SelectionBorder, and so on.
  /// </summary>
  private Dictionary<TileOverlay, Sprite> tileOverlayMap;

  [SerializeField] private BoardCamera boardCam;
  [SerializeField] private GameObject boardContainer;

  [SerializeField] private BoardTile tilePrefab;

  [SerializeField] private LetterTile letterHintPrefab;

  [SerializeField] private GameObject wordRangePrefab;

  [SerializeField] private BoardRack rack;

  /// <summary>
  /// Full-screen dimming sprite shared by the highlight, clear and word-vision methods; its
  /// renderer alpha is treated as the target opacity for fades.
  /// </summary>
  [SerializeField] private GameObject darkenCircle;

  /// <summary>
  /// Gap added to the prefab's world scale on both axes to give the distance between neighbouring
  /// tile centres.
  /// </summary>
  [SerializeField] private float spacing;
  public int matrixWidth { get; private set; }
  public int matrixHeight { get; private set; }
  public bool isBoardInitialized { get; private set; }
  public BoardTile[][] gameBoard { get; private set; }
  private Vector3 startPosition;
  private Vector3 currentPosition;
  /// <summary>
  /// Tile pitch computed in SetStartPostion and reused by CreateTile and the camera zoom, so it is
  /// only valid after InitBoard.
  /// </summary>
  private Vector3 tileSize;

  public BoardRack BoardRack => rack;

  /// <summary>
  /// Letter that currently shows the in-progress move's score; SetWordStatusOnBoard replaces it and
  /// HideStatuses hides it.
  /// </summary>
  private LetterTile lastLetter;
  /// <summary>
  /// The word plus the positions within its coordinate list that are tinted as last played; the
  /// same positions are used to undo the tint.
  /// </summary>
  private Tuple<BoardWord, List<int>> highlightedLastPlayedWord;

  /// <summary>
  /// Every hint letter and range outline created since the last ClearHintTiles, so they can be
  /// destroyed together.
  /// </summary>
  private List<GameObject> hintList = new List<GameObject>();

  /// <summary>
  /// Pool of deactivated board tiles kept by ClearBoard and reused by getBoardTile when the next
  /// board is built.
  /// </summary>
  private Stack<BoardTile> freeTiles = new Stack<BoardTile>();

  public BoardTile GetBoardTile(int r, int c) {
    return gameBoard[r][c];
  }

  public void Awake() {
    tileOverlayMap = new Dictionary<TileOverlay, Sprite>();

    // Extra sprites beyond the enum's members still get keys, cast from their index.
    for (int i = 0; i < tileOverlaySprites.Count; i++) {
      tileOverlayMap.Add((TileOverlay)i, tileOverlaySprites[i]);
    }

    isBoardInitialized = false;
  }

  /// <summary>
  /// Order matters: SetStartPostion sets tileSize, which CreateMatrix and SetCameraEnterZoom both
  /// read.
  /// </summary>
  public void InitBoard(Game game) {
    matrixWidth = game.BoardWidth;
    matrixHeight = game.BoardHeight;

    SetStartPostion();
    CreateMatrix(game);
    SetCameraEnterZoom();
    rack.gameObject.SetActive(true);
  }

  public BoardCamera BoardCamera => boardCam;

  public bool LockCamera {
    get => boardCam.lockCamera;
    set => boardCam.lockCamera = value;
  }

  public LetterTile CreateHintTile(int r, int c) {
    // The hint sits over the tile's centre at a fixed z of -0.5, whatever the tile's own depth.
    Vector3 pos = BoardMechanic.Instance.boardVisualCreation.gameBoard[r][c].transform.position;
    pos = new Vector3(pos.x, pos.y, -0.5f);
    LetterTile letterHintObject = Instantiate(letterHintPrefab, pos, Quaternion.identity);
    letterHintObject.HideStatus();

    // Gives the hint its own material copy, so per-hint colour changes do not reach other tiles
    // sharing the prefab material.
    Material newMaterial = Instantiate(letterHintObject.tileObject.GetComponent<MeshRenderer>().material);
    letterHintObject.tileObject.GetComponent<MeshRenderer>().material = newMaterial;
    letterHintObject.SetPlayerNumber(GameManager.Instance.userData.currentPlayingGame.LocalPlayer.PlayerNumber);

    // Black letter at roughly half opacity, so the hint reads as a suggestion rather than a placed
    // tile.
    letterHintObject.letter.color = new Color(0, 0, 0, 0.49019608f);
    letterHintObject.HideScore();
    
    letterHintObject.transform.parent = boardContainer.transform;

    hintList.Add(letterHintObject.gameObject);
    return letterHintObject;
  }

  public void HintTile(int r, int c, String l) {
    LetterTile hintTile = CreateHintTile(r, c);
    hintTile.SetLetter(l);
    hintTile.HideScore();
  }

  /// <summary>
  /// Draws one outline around the whole range, centred halfway between the first and last
  /// coordinates and sized from the span.
  /// </summary>
  public void HintRange(WordRange wordRange, float fadeInDuration = 0.0f) {
    Tuple<int, int> headCoords = wordRange.Coordinates[0];
    Tuple<int, int> footCoords = wordRange.Coordinates[wordRange.Coordinates.Count - 1];

    Vector3 headPos = BoardMechanic.Instance.boardVisualCreation.gameBoard[headCoords.Item1][headCoords.Item2].transform.position;
    Vector3 footPos = BoardMechanic.Instance.boardVisualCreation.gameBoard[footCoords.Item1][footCoords.Item2].transform.position;

    Vector3 pos = new Vector3(
      (headPos.x + footPos.x) / 2,
      (headPos.y + footPos.y) / 2,
      (headPos.z + footPos.z) / 2
    );

    // Size is twice the tile count along the range and 2 across it. For a row range from column 3
    // to 6 this gives (8, 2); the 0.5 local scale set below then halves it.
    Vector2 size = (Vector2)(new Vector3(2 * (wordRange.isRow ? footCoords.Item2 - headCoords.Item2 + 1 : 1), 2 * (wordRange.isRow ? 1 : footCoords.Item1 - headCoords.Item1 + 1)));

    RangeOutline boardWordOutline = Instantiate(wordRangePrefab, pos, Quaternion.identity).GetComponent<RangeOutline>();
    hintList.Add(boardWordOutline.gameObject);
    boardWordOutline.gameObject.transform.SetParent(boardContainer.transform);
    boardWordOutline.outline.size = size;
    boardWordOutline.outline.transform.localScale = new Vector3(0.5f, 0.5f, 1);

    if (fadeInDuration > 0.0f) {
      // With the default zero duration, the outline appears at once with no fade.
      StartCoroutine(UIUtils.FadeObjectFromTo(boardWordOutline.gameObject, 0.0f, 1.0f, fadeInDuration));
    }
  }

  public void ClearHintTiles() {
    for (int i = 0; i < hintList.Count; i++) {
      Destroy(hintList[i]);
    }

    hintList.Clear();
  }

  /// <summary>
  /// Reads dimensions and tiles through the BoardMechanic singleton's board; tiles must be at least
  /// matrixHeight by matrixWidth.
  /// </summary>
  public void HighlightTiles(bool[,] tiles) {
    for (int r = 0; r < BoardMechanic.Instance.boardVisualCreation.matrixHeight; r++) {
      for (int c = 0; c < BoardMechanic.Instance.boardVisualCreation.matrixWidth; c++) {
        if (tiles[r, c]) {
          BoardMechanic.Instance.boardVisualCreation.gameBoard[r][c].HighlightTile();
        }
      }
    }
  }

  public void ClearHighlight() {
    for (int row = 0; row < matrixHeight; row++) {
      for (int col = 0; col < matrixWidth; col++) {
        gameBoard[row][col].UnHighlightTile();
      }
    }

    darkenCircle.SetActive(false);
  }

  /// <summary>
  /// Iterating children while destroying is fine here because Destroy is deferred to the end of the
  /// frame. Pooled tiles stay parented to the container, only deactivated. After this call
  /// InitBoard must run again before the board is used.
  /// </summary>
  public void ClearBoard() {
    for (int i = 0; i < boardContainer.transform.childCount; i++) {
      GameObject obj = boardContainer.transform.GetChild(i).gameObject;
      BoardTile boardTile = obj.GetComponent<BoardTile>();
      if (boardTile) {
        // don't destroy board tiles since we can reuse them (no need to do so much gc)
        FreeBoardTile(boardTile);
      } else {
        Destroy(obj);
      }
    }

    if (gameBoard != null) {
      for (int o = 0; o < gameBoard.Length; o++) {
        Array.Clear(gameBoard[o], 0, matrixWidth - 1);
      }
    }

    rack.gameObject.SetActive(false);

    // Forces a full garbage collection after a board teardown.
    GC.Collect();

    isBoardInitialized = false;
  }

  public void LetterDroppedOnBoard(Vector3 _position) {
    boardCam.LetterDroppedOnBoard(_position);
  }

  public void UpdateTileType(int _row, int _column, SpecialBoardTileType _type) {
    gameBoard[_row][_column].SetType(_type);
  }

  /// <summary>
  /// i tracks the position within the coordinate list, so only tiles whose positions appear in
  /// Item2 are reverted. focusTile ends as the last such tile still on the board, and its status is
  /// hidden.
  /// </summary>
  public void DeselectLastWordPlayed() {
    if (highlightedLastPlayedWord == null || highlightedLastPlayedWord.Item1 == null) {
      return;
    }

    Tuple<int, int> focusTile = null;
    int i = 0;
    foreach (var tile in highlightedLastPlayedWord.Item1.range.Coordinates) {
      if (!highlightedLastPlayedWord.Item2.Contains(i)) {
        i++;
        continue;
      }
      i++;
      if (!IsInBounds(tile)) continue; // Destroyed tile

      if (gameBoard[tile.Item1][tile.Item2].letterTileRef) {
        gameBoard[tile.Item1][tile.Item2].letterTileRef.SetNormalLetterColor();
      }
      focusTile = tile;
    }

    if (focusTile != null && gameBoard[focusTile.Item1][focusTile.Item2].letterTileRef != null) {
      gameBoard[focusTile.Item1][focusTile.Item2].letterTileRef.HideStatus();
    }
  }

  public void ClearLastPlayedWordState() {
    highlightedLastPlayedWord = null;
  }

  public void SelectLastWordPlayed(Tuple<BoardWord, List<int>> _lastPlayedWord) {
    // Reverts the previous word's tint before the field is overwritten; otherwise those letters
    // would keep the last-played colour.
    DeselectLastWordPlayed();

    highlightedLastPlayedWord = _lastPlayedWord;

    if (highlightedLastPlayedWord == null || highlightedLastPlayedWord.Item1 == null) {
      return;
    }

    List<Tuple<int, int>> coordinates = highlightedLastPlayedWord.Item1.range.Coordinates;

    // The score badge always goes on the range's final coordinate, whether or not that position is
    // listed in Item2.
    Tuple<int, int> focusTile = null;
    if (coordinates.Count > 0) {
      focusTile = coordinates[coordinates.Count - 1];
    }

    int i = 0;
    foreach (var tile in highlightedLastPlayedWord.Item1.range.Coordinates) {
      if (!highlightedLastPlayedWord.Item2.Contains(i)) {
        i++;
        continue;
      }

      i++;
      if (!IsInBounds(tile)) continue; // Destroyed tile
      
      if (gameBoard[tile.Item1][tile.Item2].letterTileRef) {
        gameBoard[tile.Item1][tile.Item2].letterTileRef.SetLastPlayedLetterColor();
      }
    }

    if (focusTile != null && IsInBounds(focusTile) && gameBoard[focusTile.Item1][focusTile.Item2].letterTileRef != null) {
      gameBoard[focusTile.Item1][focusTile.Item2].letterTileRef.SetWordScore(highlightedLastPlayedWord.Item1.score, true, true);
    }
  }

  /// <summary>
  /// Called after a letter's status is hidden: if that letter is the last-played word's final tile,
  /// the word score badge is shown on it again instead of leaving it blank.
  /// </summary>
  private void ShowLastWordScoreIfLastTile(LetterTile tile) {
    if (tile == null || highlightedLastPlayedWord == null || highlightedLastPlayedWord.Item1 == null) {
      return;
    }

    List<Tuple<int, int>> coords = highlightedLastPlayedWord.Item1.range.Coordinates;
    if (coords == null || coords.Count == 0) {
      return;
    }

    Tuple<int, int> lastCoord = coords[coords.Count - 1];
    if (!IsInBounds(lastCoord)) {
      return;
    }
    var vizTile = gameBoard[lastCoord.Item1][lastCoord.Item2].letterTileRef;
    if (vizTile == tile) {
      vizTile.SetWordScore(highlightedLastPlayedWord.Item1.score, true, true);
    }
  }

  public void SetParentToGameObject(GameObject _gameObject) {
    _gameObject.transform.SetParent(boardContainer.transform, false);
  }

  public void PopulateBoardWithLetters(Game game) {
    for (int r = 0; r < game.BoardHeight; r++) {
      for (int c = 0; c < game.BoardWidth; c++) {
        PlayedTile playedTile = game.getPlayedTileAt(r, c);
        if (playedTile == null) continue;

        // Each letter is instantiated from the owning player's skin prefab, so placed tiles keep
        // per-player styling.
        LetterTile letterTile = Instantiate(playedTile.Player.Skin.LetterTile);
        letterTile.SetPlayerNumber(playedTile.Player.PlayerNumber);
        letterTile.SetLetter(playedTile.getLetter(), r, c, true);
        SetParentToGameObject(letterTile.gameObject);

        // Offsets the letter 0.2 of the tile's z scale toward negative z, so it sits just off the
        // board tile's surface.
        Vector3 posVec = new Vector3(
          gameBoard[r][c].gameObject.transform.position.x,
          gameBoard[r][c].gameObject.transform.position.y,
          gameBoard[r][c].gameObject.transform.position.z - 0.2f * gameBoard[r][c].gameObject.transform.lossyScale.z
        );
        letterTile.transform.position = posVec;
        // Locked letters come from the saved game state; they are linked both ways so either side
        // can find the other.
        letterTile.Locked = true;
        letterTile.LinkWithBoardTile(gameBoard[letterTile.row][letterTile.column]);
        gameBoard[letterTile.row][letterTile.column].LinkWithLetterTile(letterTile);
        gameBoard[letterTile.row][letterTile.column].letterTileRef.SetNormalLetterColor();
      }
    }
  }

  /// <summary>
  /// Treats the grid as square, using its first dimension for both rows and columns.
  /// </summary>
  public void PopulateSquareBonuses(string[,] grid) {
    int length = grid.GetLength(0);

    for (int i = 0; i < length; i++) {
      for (int j = 0; j < length; j++) {
        gameBoard[i][j].SetBonusText(grid[i, j]);
      }
    }
  }

  /// <summary>
  /// Allocates fresh rows each time, but the tiles themselves come from the pool through
  /// CreateTile.
  /// </summary>
  public void CreateMatrix(Game game) {
    gameBoard = new BoardTile[matrixHeight][];
    for (int rowIdx = 0; rowIdx < matrixHeight; rowIdx++) {
      gameBoard[rowIdx] = new BoardTile[matrixWidth];

      for (int colIdx = 0; colIdx < matrixWidth; colIdx++) {
        CreateTile(rowIdx, colIdx);
      }
    }

    UpdateMatrixTypes(game);
    isBoardInitialized = true;
  }

  /// <summary>
  /// Only non-None types are applied; clearing a reused tile's old type relies on CreateTile
  /// resetting it to None.
  /// </summary>
  public void UpdateMatrixTypes(Game game) {
    for (int r = 0; r < matrixHeight; r++) {
      for (int c = 0; c < matrixWidth; c++) {
        SpecialBoardTileType type = game.GetBoardSquareAt(r, c);

        if (type != SpecialBoardTileType.None) {
          gameBoard[r][c].SetType(type);
        }
      }
    }
  }

  /// <summary>
  /// Unlinks any letter first so a reused tile does not point at a destroyed letter.
  /// </summary>
  private void FreeBoardTile(BoardTile tile) {
    tile.ForceUnlinkWithLetterTile();
    tile.gameObject.SetActive(false);
    freeTiles.Push(tile);
  }

  /// <summary>
  /// Pops a pooled tile and reactivates it, or instantiates a new one when the pool is empty.
  /// </summary>
  private BoardTile getBoardTile() {
    if (freeTiles.Count == 0) {
      return Instantiate(tilePrefab);
    }

    BoardTile boardTile = freeTiles.Pop();
    boardTile.gameObject.SetActive(true);
    return boardTile;
  }

  private void CreateTile(int _row, int _column) {
    BoardTile newTile = getBoardTile();

    // Columns step right in x and rows step down in y from startPosition, so row 0 is the top row.
    currentPosition = startPosition + new Vector3(tileSize.x * _column, tileSize.y * -_row, 0);
    newTile.gameObject.transform.position = currentPosition;
    newTile.SetMatrixPosition(_row, _column);
    // worldPositionStays is true, so the position computed above survives reparenting.
    newTile.gameObject.transform.SetParent(boardContainer.transform, true);
    // Resets reused tiles, which may still carry a special type from the previous board.
    newTile.SetType(SpecialBoardTileType.None);
    gameBoard[_row][_column] = newTile;
  }

  /// <summary>
  /// Word coordinates may point outside the current board, so the highlight code checks them here
  /// before indexing.
  /// </summary>
  private bool IsInBounds(Tuple<int, int> coords) {
    if (coords.Item1 < 0 || coords.Item1 >= matrixHeight) {
      return false;
    }

    if (coords.Item2 < 0 || coords.Item2 >= matrixWidth) {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Puts the middle tile at the world origin. Example: width 15 with a tile scale of 1 and spacing
  /// 0.1 gives a pitch of 1.1 and a middle index of 7; start becomes (-7.7, 7.7), and tile (7, 7)
  /// lands at (0, 0).
  /// </summary>
  private void SetStartPostion() {
    tileSize = new Vector3(tilePrefab.transform.lossyScale.x, tilePrefab.transform.lossyScale.y, 0) + new Vector3(spacing, spacing, 0);

    int mid_column_idx = Mathf.FloorToInt(matrixWidth / 2);
    int mid_row_idx = Mathf.FloorToInt(matrixHeight / 2);

    startPosition = Vector3.zero - new Vector3(tileSize.x * mid_column_idx, -tileSize.y * mid_row_idx, 0f);

    currentPosition = startPosition;
  }

  private void SetCameraEnterZoom() {
    // Orthographic size is set from the full board width in world units.
    boardCam.SetOrthoSize(tileSize.x * matrixWidth);
  }

  public void HideStatuses() {
    if (lastLetter != null) {
      lastLetter.HideStatus();
      ShowLastWordScoreIfLastTile(lastLetter);
    }
  }

  /// <summary>
  /// Shows the in-progress move's score on the word's last tile. When the foot tile changes, the
  /// old one's status is hidden and, if needed, its last-word score is restored.
  /// </summary>
  public void SetWordStatusOnBoard(MoveSummary summary) {
    if (summary.noMove) {
      HideStatuses();
      return;
    }

    LetterTile head = gameBoard[summary.headRow][summary.headColumn].letterTileRef;
    LetterTile foot = gameBoard[summary.footRow][summary.footColumn].letterTileRef;

    // Skips hiding when the foot is unchanged, so the same badge is just updated in place.
    if ((lastLetter != null) && (foot != lastLetter)) {
      lastLetter.HideStatus();
      ShowLastWordScoreIfLastTile(lastLetter);
    }

    lastLetter = foot;
    lastLetter.SetWordScore(summary.points, summary.isLegalMove, false);
  }

  /// <summary>
  /// Hides letters ahead of a reveal animation; the reveal coroutines reactivate them.
  /// </summary>
  public void HideLettersAt(List<BoardIndex> tiles) {
    for (int i = 0; i < tiles.Count; i++) {
      BoardIndex indices = tiles[i];
      BoardTile boardTile = gameBoard[indices.Row][indices.Column];
      LetterTile tile = boardTile.letterTileRef;
      if (tile == null) continue;

      // disable tile
      tile.gameObject.SetActive(false);

      // hide bonus text
      boardTile.SetBonusText(null);
    }
  }

  /// <summary>
  /// Runs in stages: clear bonus text, start the "Skadoosh" animation tile by tile 0.1 s apart,
  /// reactivate all letters with a "Flare" trigger, end the animation, bump the board, and hide the
  /// score badge.
  /// </summary>
  public IEnumerator RevealLocalPlayerTiles(List<BoardIndex> tiles, BoardIndex scoreTileIndex) {
    for (int i = 0; i < tiles.Count; i++) {
      BoardIndex indices = tiles[i];
      if (gameBoard == null || gameBoard.Length == 0) {
        continue;
      }
      BoardTile boardTile = gameBoard[indices.Row][indices.Column];
      if (boardTile == null) continue;

      // hide bonus text
      boardTile.SetBonusText(null);
    }

    for (int i = 0; i < tiles.Count; i++) {
      BoardIndex indices = tiles[i];
      if (gameBoard == null || gameBoard.Length == 0) {
        continue;
      }
      BoardTile boardTile = gameBoard[indices.Row][indices.Column];

      if (boardTile == null) continue;
      LetterTile tile = boardTile.letterTileRef;
      if (tile == null) continue;

      tile.animator.SetBool("Skadoosh", true);

      AnimationEffectEvents effectComp = tile.GetComponent<AnimationEffectEvents>();
      if (effectComp) {
        // Index j lines up with SkadooshAdjacencies. A side emits unless a neighbouring letter
        // sits there; board edges keep emitting because their out-of-range neighbours are skipped.
        List<bool> activations = new List<bool> { true, true, true, true };
        for (int j = 0; j < SkadooshAdjacencies.Count; j++) {
          int newR = indices.Row + SkadooshAdjacencies[j].Item1;
          int newC = indices.Column + SkadooshAdjacencies[j].Item2;
          if (newR < 0 || newC < 0 || newR >= matrixHeight || newC >= matrixWidth) continue; // not possible spots

          LetterTile adjTile = gameBoard[newR][newC].letterTileRef;
          if (adjTile != null) {
            activations[j] = false;
          }
        }

        effectComp.skadooshEmitRight = activations[0];
        effectComp.skadooshEmitLeft = activations[1];
        effectComp.skadooshEmitBottom = activations[2];
        effectComp.skadooshEmitTop = activations[3];
      }


      // No pause after the last tile, so the next stage starts right away.
      if (i != (tiles.Count - 1)) {
        yield return new WaitForSeconds(0.1f);
      }
    }

    yield return new WaitForSeconds(0.1f);
    for (int i = 0; i < tiles.Count; i++) {
      if (gameBoard == null || gameBoard.Length == 0) {
        continue;
      }
      BoardIndex indices = tiles[i];
      BoardTile boardTile = gameBoard[indices.Row][indices.Column];
      if (boardTile == null) continue;
      LetterTile tile = boardTile.letterTileRef;
      if (tile == null) continue;

      tile.gameObject.SetActive(true);
      tile.animator.SetTrigger("Flare");
    }

    // Wait grows with the move length: 4 tiles gives 0.4 + 0.2 = 0.6 s.
    yield return new WaitForSeconds(0.4f + 0.05f * tiles.Count);

    for (int i = 0; i < tiles.Count; i++) {
      if (gameBoard == null || gameBoard.Length == 0) {
        continue;
      }
      BoardIndex indices = tiles[i];

      BoardTile boardTile = gameBoard[indices.Row][indices.Column];
      if (boardTile == null) continue;
      LetterTile tile = boardTile.letterTileRef;
      if (tile == null) continue;

      tile.animator.SetBool("Skadoosh", false);

      if (i == (tiles.Count - 1)) {
        yield return new WaitForSeconds(0.35f);
      }
    }

    // Pushes the whole board by a fiftieth of the camera's z distance and back, a quick 0.07 s
    // bump.
    float bumpAmount = boardCam.transform.localPosition.z / 50.0f;
    yield return StartCoroutine(
        UIUtils.MoveObjectZEaseOut(boardContainer, -bumpAmount, 0.05f)
      );
    yield return StartCoroutine(
        UIUtils.MoveObjectZEaseIn(boardContainer, bumpAmount, 0.02f)
      );

    if (gameBoard != null && gameBoard.Length > 0) {
      BoardTile lastBoardTile = gameBoard[scoreTileIndex.Row][scoreTileIndex.Column];
      if (lastBoardTile != null) {
        LetterTile lastTile = lastBoardTile.letterTileRef;
        if (lastTile) {
          lastTile.GetScoreContainer().SetActive(false);
        }
      }
    }
  }

  /// <summary>
  /// Animates the opponent's move: letters are lifted in z, slid in from above the top right of the
  /// view one after another, then dropped back onto the board with a bump.
  /// </summary>
  public IEnumerator RevealRemotePlayerTiles(List<BoardIndex> tiles, BoardIndex scoreTileIndex) {
    float downInterval = 0.1f;

    for (int i = 0; i < tiles.Count; i++) {
      BoardIndex indices = tiles[i];
      BoardTile boardTile = gameBoard[indices.Row][indices.Column];
      boardTile.SetBonusText(null);
      LetterTile tile = boardTile.letterTileRef;
      if (tile != null) {
        // Animator is switched off so it does not override the scripted position changes below.
        tile.animator.enabled = false;
      }
    }

    float aspectRatio = boardCam.boardCam.aspect;
    float halfCamHeight = boardCam.boardCam.orthographicSize;
    float halfCamWidth = halfCamHeight * aspectRatio;
    Vector3 camPos = boardCam.boardCam.transform.position;

    // move existing tiles back
    for (int i = 0; i < tiles.Count; i++) {
      BoardIndex indices = tiles[i];
      LetterTile tile = gameBoard[indices.Row][indices.Column].letterTileRef;
      if (tile == null) continue;
      if (i == tiles.Count - 1) {
        // All lifts start together; only the last one is awaited, and with zero duration they
        // finish at once.
        yield return StartCoroutine(UIUtils.MoveObjectZ(tile.tileContainer, -1.0f, 0f));
      } else {
        StartCoroutine(UIUtils.MoveObjectZ(tile.tileContainer, -1.0f, 0f));
      }
    }

    // Vertical distance between rows 0 and 1 (positive, because rows step downward), so this needs
    // a board at least two rows high.
    float tileHeight = (gameBoard[0][0].transform.position - gameBoard[1][0].transform.position).y;
    // put new tiles back
    Vector2 tileStartPos = new Vector2(camPos.x + halfCamWidth * 0.85f, camPos.y + halfCamHeight + tileHeight);
    for (int i = 0; i < tiles.Count; i++) {
      BoardIndex indices = tiles[i];
      BoardTile boardTile = gameBoard[indices.Row][indices.Column];
      LetterTile tile = boardTile.letterTileRef;

      if (tile == null) continue;

      tile.gameObject.SetActive(true);
      Vector3 worldPos = tile.transform.position;
      // Each letter jumps to the start point but keeps its depth, then slides back to where it was
      // placed.
      tile.transform.position = new Vector3(tileStartPos.x, tileStartPos.y, worldPos.z);
      if (i == tiles.Count - 1) {
        yield return StartCoroutine(UIUtils.MoveObjectTo(tile.gameObject, worldPos, 0.22f));
      } else {
        StartCoroutine(UIUtils.MoveObjectTo(tile.gameObject, worldPos, 0.22f));
        // Slides overlap: each begins 0.12 s after the previous one and lasts 0.22 s.
        yield return new WaitForSeconds(0.12f);
      }
    }

    yield return new WaitForSeconds(0.3f);

    // move existing tiles back
    for (int i = 0; i < tiles.Count; i++) {
      BoardIndex indices = tiles[i];
      LetterTile tile = gameBoard[indices.Row][indices.Column].letterTileRef;
      if (tile == null) continue;
      if (i == tiles.Count - 1) {
        // Drops each container back by the same 1.0 it was lifted, over downInterval.
        yield return StartCoroutine(UIUtils.MoveObjectZEaseIn(tile.tileContainer, 1.0f, downInterval));
      } else {
        StartCoroutine(UIUtils.MoveObjectZEaseIn(tile.tileContainer, 1.0f, downInterval));
      }
    }

    float bumpAmount = boardCam.transform.localPosition.z / 50.0f;
    yield return StartCoroutine(
        UIUtils.MoveObjectZEaseOut(boardContainer, -bumpAmount, 0.05f)
      );
    yield return StartCoroutine(
        UIUtils.MoveObjectZEaseIn(boardContainer, bumpAmount, 0.02f)
      );

    LetterTile lastTile = gameBoard[scoreTileIndex.Row][scoreTileIndex.Column].letterTileRef; ;
    lastTile.GetScoreContainer().SetActive(false);
  }

  public GameObject GetScoreContainer(BoardIndex index) {
    LetterTile tile = gameBoard[index.Row][index.Column].letterTileRef;
    return tile.GetScoreContainer();
  }

  /// <summary>
  /// Fades from transparent up to the renderer's current alpha, so the alpha set on the sprite is
  /// kept as the target.
  /// </summary>
  public void ActivateDarkenCircle(float duration = 0.0f) {
    darkenCircle.SetActive(true);
    darkenCircle.transform.position = Vector3.zero;
    darkenCircle.transform.localScale = new Vector3(20, 20, 1);

    if (duration > 0.0f) {
      float alpha = darkenCircle.GetComponent<SpriteRenderer>().color.a;
      StartCoroutine(UIUtils.FadeObjectFromTo(darkenCircle, 0.0f, alpha, duration));
    }
  }

  /// <summary>
  /// After the fade the original alpha is written back while the object is turned off, so the next
  /// ActivateDarkenCircle still reads the intended opacity.
  /// </summary>
  public IEnumerator DeactivateDarkenCircle(float duration = 0.0f) {
    // set color to transparent
    if (duration > 0.0f) {
      float alpha = darkenCircle.GetComponent<SpriteRenderer>().color.a;
      yield return StartCoroutine(UIUtils.FadeObjectFromTo(darkenCircle, alpha, 0f, duration));
      Color curColor = darkenCircle.GetComponent<SpriteRenderer>().color;
      curColor.a = alpha;
      darkenCircle.GetComponent<SpriteRenderer>().color = curColor;
    }
    darkenCircle.SetActive(false);
  }

  /// <summary>
  /// Grows the dimming circle from the given point over one second, waits for the effect's
  /// reachability grid, then spreads highlights outward from the current letters in waves by
  /// distance.
  /// </summary>
  public IEnumerator DisplayWordVisionVisuals(Vector3 pos, HighlightPlayableTilesEffect effect) {
    darkenCircle.SetActive(true);
    darkenCircle.transform.position = new Vector3(pos.x, pos.y, darkenCircle.transform.position.z);
    darkenCircle.transform.localScale = new Vector3(0.1f, 0.1f, 1);

    float t = 1.0f;
    float curT = 0.0f;
    // Scale goes from 0.1 to 20 as elapsed time goes from 0 to 1 s, one step per frame.
    while (curT < t) {
      float tNorm = curT / t;
      float scale = Mathf.Lerp(0.1f, 20, tNorm);
      darkenCircle.transform.localScale = new Vector3(scale, scale, 1);
      yield return null;
      curT += UIUtils.DeltaTime();
    }

    // do the flood fill outward from the given tile
    List<BoardIndexNode> validList = new List<BoardIndexNode>();
    BoardIndexNode centerTile = null;
    Dictionary<int, List<BoardIndex>> depthToValidIndices = new Dictionary<int, List<BoardIndex>>();

    for (int r = 0; r < matrixHeight; r++) {
      for (int c = 0; c < matrixWidth; c++) {
        // Occupied tiles seed the spread at depth 0, so they are never highlighted themselves.
        if (gameBoard[r][c].IsOccupied) {
          validList.Add(new BoardIndexNode(r, c, 0));
        }
        // The CN tile is remembered as a fallback seed at depth 1, so on an empty board it is
        // highlighted as the first wave.
        if (gameBoard[r][c].boardType == SpecialBoardTileType.CN) {
          centerTile = new BoardIndexNode(r, c, 1);
        }
      }
    }

    if (validList.Count == 0) {
      validList.Add(centerTile);
    }

    // use flood fill to get the tiles to highlight
    yield return new WaitUntil(() => effect.HasComputed);

    bool[,] reachableTiles = effect.tilesToHighlight;
    List<Tuple<int, int>> offsets = new List<Tuple<int, int>>{
      new Tuple<int, int>(-1, 0),
      new Tuple<int, int>(1, 0),
      new Tuple<int, int>(0, -1),
      new Tuple<int, int>(0, 1),
    };

    int index = 0;
    int totalToHighlight = 0;

    // Breadth-first walk: validList doubles as the queue and the visited list, and a node is added
    // only if no equal node is already in it. A reachable neighbour of a seed gets depth 1, its
    // reachable neighbour depth 2, and so on.
    while (index < validList.Count) {
      BoardIndexNode tile = validList[index];
      foreach (var offset in offsets) {
        int r = tile.index.Row + offset.Item1;
        int c = tile.index.Column + offset.Item2;

        // out of bounds
        if (r < 0 || c < 0 || r >= matrixHeight || c >= matrixWidth) continue;

        if (reachableTiles[r, c]) {
          BoardIndexNode newIndex = new BoardIndexNode(r, c, tile.depth + 1);
          if (!validList.Contains(newIndex)) {
            validList.Add(newIndex);
          }
        }
      }

      // Tiles are grouped by depth so each group can be lit together as one wave.
      if (tile.depth > 0) {
        if (!depthToValidIndices.ContainsKey(tile.depth)) {
          depthToValidIndices[tile.depth] = new List<BoardIndex>();
        }
        depthToValidIndices[tile.depth].Add(tile.index);
        totalToHighlight++;
      }

      index++;
    }

    if (totalToHighlight > 0) {
      // stagger the highlighting just for some fun animation
      foreach (var kvp in depthToValidIndices) {
        foreach (var index2 in kvp.Value) {
          gameBoard[index2.Row][index2.Column].HighlightTile();
          StartCoroutine(UIUtils.FadeObjectFromTo(gameBoard[index2.Row][index2.Column].gameObject, 0.0f, 1.0f, 0.2f));
        }
        // Pauses 0.2 s between depth groups, matching each tile's 0.2 s fade.
        yield return new WaitForSeconds(0.2f);
      }
    }
  }

  /// <summary>
  /// Returns null when no sprite was mapped for the overlay, for example when the serialized list
  /// is shorter than the enum.
  /// </summary>
  public Texture2D GetTileOverlayTexture(TileOverlay overlayType) {
    if (!tileOverlayMap.ContainsKey(overlayType)) {
      return null;
    }
    return tileOverlayMap[overlayType].texture;
  }
}
