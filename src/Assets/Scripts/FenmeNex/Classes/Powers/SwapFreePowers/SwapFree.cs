/*
 * Holds the letters and indexes picked for a free swap, plus a flag for whether the swap must give
 * different letters. The flag is read from JSON and defaults to true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using SimpleJSON;

public class SwapFree : ChampPower
{
    // Inspector variables

    // Public variables
    [HideInInspector]
    public List<string> lettersToSwap;

    [HideInInspector]
    public List<int> indexesToSwap;

    [HideInInspector]
    public bool guaranteeDifferent;

    // Private variables

    // Getters

    // Inherited methods
    public override void ActivatePower(int powerNumber)
    {
        // Each activation creates new empty lists, so picks from an earlier use do not carry over.
        lettersToSwap = new List<string>();
        indexesToSwap = new List<int>();

        for (int i = 0; i < powerSteps.Count; i++)
        {
            powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
        }
        base.ActivatePower(powerNumber);
    }

    public override void LoadInfo(JSONObject infoObj)
    {
        // Load data
        base.LoadInfo(infoObj);
        if (infoObj["GuaranteeDifferent"] == null)
            guaranteeDifferent = true;
        else
            guaranteeDifferent = infoObj["GuaranteeDifferent"];
    }
}
