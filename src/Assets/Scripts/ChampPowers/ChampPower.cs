/*
 * Holds the settings every champion power loads from JSON and drives the power's ordered list of
 * steps. ActivatePower sets the position to -1 and asks for the first step. Each move forward,
 * back or to a given index is first announced through the event manager, and the matching
 * AnimComplete method then exits the current step, changes currentStepIndex and enters the new
 * one. Running past either end of the list raises OnPowerCompleted. The same object also formats
 * the moves log entry for a move and registers its icons as needed assets.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class ChampPower : MonoBehaviour 
{
    public string powerName;
    private int charges;
    private int campaignCharges;
    private DownloadableSprite powerIcon;
    private DownloadableSprite shopIcon;

    /// <summary>
    /// Steps run in list order, and the subclasses here bind each one to this power before
    /// activation.
    /// </summary>
    [SerializeField] protected List<PowerStepBase> powerSteps;
    protected int currentStepIndex;
	protected PowerStepBase currentStep;

	protected string description;
	private bool oncePerTurn;
	private bool isPassive;
	private bool showEmoteToast;

	protected string movesLogMessage;
	protected bool isMoveLogMessageMajor;
	protected Visibility movesLogVisibility;

	public ChampPower()
    {
	}

	public string Description
	{
		get { return description; }
	}
		
	public int Charges
	{
		get { return charges; }
	}
	
	public int CampaignCharges
	{
		get { return campaignCharges; }
	}

	public bool CanUseOnlyUseOncePerTurn
	{
		get { return oncePerTurn; }
	}

	public bool IsPassive
	{
		get { return isPassive; }
	}

	public bool ShowEmoteToast
	{
		get { return showEmoteToast; }
	}

	public Sprite PowerIcon
	{
		get { return powerIcon.Sprite; }
	}

	public Sprite ShopIcon
	{
		get
		{ 
			// When no shop icon is configured, the shop shows the normal power icon.
			if (shopIcon != null)
			{
				return shopIcon.Sprite;
			}
			else
			{
				return PowerIcon;
			}
		}
	}

	public virtual void LoadInfo(JSONObject infoObj)
	{
		this.powerName = infoObj["PowerName"];
		this.description = (infoObj["Description"] != null) ? infoObj["Description"] : "<NO DESCRIPTION CONFIGURED>";
		this.isPassive = infoObj["IsPassive"];
		
		if (infoObj["Charges"] != null)
		{
			this.charges = infoObj["Charges"].AsInt;
		}
		else
		{
			this.charges = -1; // Infinity!
		}

		if (infoObj["CampaignCharges"] != null)
		{
			this.campaignCharges = infoObj["CampaignCharges"];
		}
		else // either infinity (-1) or not
		{
			// CampaignCharges falls back to Charges, so an unlimited power stays unlimited in the
			// campaign.
			this.campaignCharges = this.charges;
		}

		// A power can be used only once per turn unless the config sets OncePerTurn to false.
		oncePerTurn = (infoObj["OncePerTurn"] == null) ? true : infoObj["OncePerTurn"].AsBool;

        this.powerIcon = new DownloadableSprite((string)infoObj["Icon"], AssetType.PowerIcon);
		if (infoObj["ShopIcon"] != null)
		{
            this.shopIcon = new DownloadableSprite((string)infoObj["ShopIcon"], AssetType.PowerIcon);
		}
		else
		{
			this.shopIcon = null;
		}


		if (infoObj["MovesLogMessage"] != null)
		{
			this.movesLogMessage = infoObj["MovesLogMessage"];
		}
		else
		{
			this.movesLogMessage = "{name} used the <color=\"#ffd000\">{powerName}</color> power";
		}

		if (infoObj["isMoveLogMessageMajor"] != null)
		{
			this.isMoveLogMessageMajor = infoObj["isMoveLogMessageMajor"].AsBool;
		}
		else
		{
			this.isMoveLogMessageMajor = true;
		}

		if (infoObj["MovesLogVisibility"] != null)
		{
			this.movesLogVisibility = (Visibility)infoObj["MovesLogVisibility"].AsInt;
		}
		else
		{
			this.movesLogVisibility = Visibility.Both;
		}

		if (infoObj["ShowEmoteToast"] != null)
		{
			this.showEmoteToast = infoObj["ShowEmoteToast"];
		}
		else
		{
			this.showEmoteToast = true;
		}
	}

	public virtual void ActivatePower(int powerNumber)
	{
		GameManager.Instance.eventManager.OnPowerActivated(this);

		currentStepIndex = -1;
		currentStep = null;

		NextStep();
	}

	public void NextStep() 
    {
		PowerStepBase nextStep = null;

		// Only announces the target step; the index changes in NextStepAnimComplete. Past the last
		// step, the event receives null.
		int nextStepIndex = currentStepIndex + 1;
		if (nextStepIndex < powerSteps.Count)
		{
			nextStep = powerSteps[nextStepIndex];
		}

		GameManager.Instance.eventManager.OnNextPowerStep(nextStep);
	}

	public void NextStepAnimComplete() 
    {
		// currentStep is null right after ActivatePower, so the first forward move enters step 0
		// without exiting anything. With two steps, the index goes from -1 to 0 and enters step 0,
		// then from 0 to 1 and enters step 1, then from 1 to 2 and raises OnPowerCompleted.
		if (currentStep != null) 
		{
			currentStep.ExitToNextStep();
		}

		currentStepIndex++;

		if (currentStepIndex < powerSteps.Count) 
		{
			currentStep = powerSteps[currentStepIndex];
			currentStep.EnterStep();
		}
		else
		{
			GameManager.Instance.eventManager.OnPowerCompleted();
		}
	}

	public void PreviousStep() 
    {
		PowerStepBase prevStep = null;

		int prevStepIndex = currentStepIndex - 1;
		if (prevStepIndex >= 0)
		{
			prevStep = powerSteps[prevStepIndex];
		}

		GameManager.Instance.eventManager.OnPreviousPowerStep(prevStep);
	}

	public void PreviousStepAnimComplete() 
    {
		// Needs a current step. Going back from step 0 leaves the index at -1 and ends the power.
		currentStep.ExitToPreviousStep();

		currentStepIndex--;

		if (currentStepIndex >= 0) 
		{
			currentStep = powerSteps[currentStepIndex];
			currentStep.EnterStep();
		}
		else
		{
			GameManager.Instance.eventManager.OnPowerCompleted();
		}
	}

	public void JumpToStep(int _stepIndex)
	{
		PowerStepBase step = null;

		// An out-of-range index is announced with a null step, but JumpStepAnimComplete expects an
		// index within powerSteps.
		if (_stepIndex >= 0 && _stepIndex < powerSteps.Count)
		{
			step = powerSteps[_stepIndex];
		}

		GameManager.Instance.eventManager.OnJumpToPowerStep(step, _stepIndex);
	}

	public void JumpStepAnimComplete(int _stepIndex)
	{
		currentStepIndex = _stepIndex;
		currentStep = powerSteps[currentStepIndex];
		currentStep.EnterStep();
	}
	
	public void UpdateStep() 
	{
		currentStep.UpdateStep();
	}

    public MovesLogMessage GetMovesLogMessage(Move move)
    {
        MovesLogMessage msg = null;

        // A null or empty template yields no log message. For example, with player name P and
        // power name Swap, the default template becomes "P used the Swap power" inside its color
        // tag.
        if (!string.IsNullOrEmpty(movesLogMessage))
        {
            string formattedMessage = movesLogMessage;

            formattedMessage = formattedMessage.Replace("{name}", move.Player.Name);
            formattedMessage = formattedMessage.Replace("{powerName}", powerName);
            
            msg = new MovesLogMessage(formattedMessage, move.Player, isMoveLogMessageMajor, movesLogVisibility); 
        }

        return msg;
    }

    public void AddNeededAssets()
    {
        powerIcon.AddNeededAssets();

        if (shopIcon != null)
        {
            shopIcon.AddNeededAssets();
        }
    }
}
