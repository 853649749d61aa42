/*
 * Shared state for the morph-letter steps. The tile-select step stores the tapped tile, its row
 * and column words, and the tile's index in each word. The letter-select step then reads the tile
 * and letterToMorphWith to build the move.
 */
using UnityEngine;
using UnityEngine.Events;

public class MorphLetter : ChampPower
{
    // Inspector variables

    // Public variables
    [HideInInspector]
    public LetterTile selectedTile = null;

    [HideInInspector]
    public string letterToMorphWith = null;

    [HideInInspector]
    public BoardWord rowWord = null;

    [HideInInspector]
    public BoardWord columnWord = null;

    [HideInInspector]
    public int rowIndex;

    [HideInInspector]
    public int columnIndex;

    // Private variables

    // Getters

    // Inherited methods
    public override void ActivatePower(int powerNumber)
    {
        for (int i = 0; i < powerSteps.Count; i++)
        {
            powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
        }
        base.ActivatePower(powerNumber);
    }
}
