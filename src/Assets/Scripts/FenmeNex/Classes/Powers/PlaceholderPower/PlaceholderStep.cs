using System.Collections.Generic;
using UnityEngine;

public class PlaceholderStep : PowerStepBase
{
    // Inspector variables

    // Public variables
    public static string TypeCode { get { return "PS"; } }

    // Private variables
    private List<GameObject> tileObjs;
    private BestPlayOverlay overlay;
    private bool isStateActive = false;

    // Getters

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();
        isStateActive = true;
        UIManager.Instance.OpenInformationPopup("Placeholder", "This power has not been built yet!",
            ExitToNextStep);
    }

    public override void ExitToNextStep()
    {
        base.ExitToNextStep();
        isStateActive = false;
    }

    public override void ExitToPreviousStep()
    {
        base.ExitToPreviousStep();
        isStateActive = false;
    }

    public override void UpdateStep()
    {
        if (isStateActive)
        {
            if (Input.touchCount > 0 &&
            Input.touches[0].phase == TouchPhase.Began)
            {
                ExitToNextStep();
            }
        }
    }
}
