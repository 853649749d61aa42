/*
 * Power with a letter count and a bingo-only flag read from its info JSON. When the keys are
 * absent, it defaults to 3 letters and bingo-only. Activation binds each step to this power and
 * the power number.
 */
using UnityEngine;
using UnityEngine.Events;
using SimpleJSON;

public class ShootForTheStarsPower : ChampPower
{
    private bool bingoOnly;
    public bool BingoOnly
    {
        get { return bingoOnly; }
    }

    private int numberOfLetters;
    public int NumberOfLetters
    {
        get { return numberOfLetters; }
    }

    public override void ActivatePower(int powerNumber)
    {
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

        if (infoObj["NumberOfLetters"] != null)
            numberOfLetters = infoObj["NumberOfLetters"].AsInt;
        else
            numberOfLetters = 3;

        if (infoObj["BingoOnly"] != null)
            bingoOnly = infoObj["BingoOnly"];
        else
            bingoOnly = true;
    }
}
