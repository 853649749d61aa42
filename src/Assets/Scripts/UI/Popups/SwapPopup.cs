/*
 * Tile-swap popup for the local player. Open rebuilds one button per rack letter, and each click
 * toggles that tile in or out of the selection; the swap button shows only while something is
 * selected. OnSwap turns the selected rack indexes and their letters into a swap move. It applies
 * and saves that move behind a spinner, then closes the popup and refreshes the in-game page if it
 * is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SwapPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;
    [SerializeField]
    private Text description;
    [SerializeField]
    private Transform lettersContainer;
    [SerializeField]
    private SwapUITile letterTilePrefab;
    [SerializeField]
    private Button swapButton;

    private Player player;
    /// <summary>
    /// Selected tiles and their rack indexes are added and removed together so they stay in step,
    /// and OnSwap reads only the indexes.
    /// </summary>
    List<SwapUITile> currentSelectedLetters = new List<SwapUITile>();
    List<int> currentSelectedIndexes = new List<int>();
    List<GameObject> letterList = new List<GameObject>();

    public void Open(Game game)
    {
        player = game.LocalPlayer;

        Clear();

        swapButton.gameObject.SetActive(false);
        List<string> tmpAvailableLetters = player.Rack.AvailableLetters;

        for (int i = 0; i < tmpAvailableLetters.Count; i++)
        {
            SwapUITile tmpTile = Instantiate(letterTilePrefab);

            string letter = tmpAvailableLetters[i];
            // This copy is made on each pass of the loop so that each click handler keeps its own
            // rack index rather than the final loop value.
            int index = i;

            tmpTile.InitWithLetter(letter);
            tmpTile.transform.SetParent(lettersContainer, false);
            tmpTile.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (currentSelectedLetters.Contains(tmpTile))
                {
                    tmpTile.UnselectLetter();
                    currentSelectedLetters.Remove(tmpTile);
                    currentSelectedIndexes.Remove(index);
                }
                else
                {
                    tmpTile.SelectLetter();
                    currentSelectedLetters.Add(tmpTile);
                    currentSelectedIndexes.Add(index);
                }

                swapButton.gameObject.SetActive(currentSelectedIndexes.Count > 0);
            });

            letterList.Add(tmpTile.gameObject);
        }
    }

    void Clear()
    {
        // Destroys the tiles from the previous Open so that repeated opens don't stack duplicate
        // buttons in the container.
        for (int i = 0; i < letterList.Count; i++)
        {
            Destroy(letterList[i].gameObject);
        }
        letterList.Clear();
    }

    public void OnCancel()
    {
        UIManager.Instance.ClosePopup(MenuPopups.SwapTilesPopup);
    }


    public void OnSwap()
    {
        Game game = player.Game;

        List<string> lettersReplacedByPlayer = new List<string>();

        // Letters are read from the rack at the stored indexes in the order they were selected;
        // for example, selecting slots 3 then 0 gives the letters at 3 and then 0.
        foreach (int selectedIndex in currentSelectedIndexes)
        {
            lettersReplacedByPlayer.Add(player.Rack.AvailableLetters[selectedIndex]);
        }

        const int arbitrarySkillId = -1;
        SwapTileMove move = new SwapTileMove(arbitrarySkillId, currentSelectedIndexes, lettersReplacedByPlayer, false, true, player);

        UIManager.ShowSpinner();

        // The spinner is closed and the popup dismissed only in the completion callback, after the
        // move has been applied and saved.
        GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, () => {
            UIManager.CloseSpinner();
            OnCancel();

            UIManager.Instance.DoIfActive((InGamePage page) =>
            {
                page.RefreshUI();
            });

        });

        SoundManager.PlaySoundForTrigger(SoundEffectTrigger.NormalSwap);
    }
}
