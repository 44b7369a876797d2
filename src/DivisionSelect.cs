/*
 * Builds a menu that shows one button per division, an animated overall-progress bar and
 * percentage, and opens track selection for the chosen division. Awake creates the buttons once.
 * OnEnable recomputes lock state and progress each time the menu is shown and resets the bar.
 * Update waits half a second and then fills the bar. Clicks carry the division index back through
 * ClickDivision.
 */
using System.Collections.Generic;
using UnityEngine;

public class DivisionSelect : Menu
{
	[SerializeField] DivisionButton		divisionButtonPrefab;
	[SerializeField] HelpArrow			helpArrow;
	[SerializeField] Transform			divisionsPanel;
	[SerializeField] float				divisionSpacingX;
	[SerializeField] UISprite			progressFill;
	[SerializeField] UILabel			progressLabel;

	/// <summary>
	/// Kept in the same order as Divisions.instance.divisions, so OnEnable pairs a button with its
	/// division by index.
	/// </summary>
	List<DivisionButton>				divisionButtons;
	float								progress;
	float								animationProgress;
	float								timer = 0.5f;

	void Awake()
	{
		List<DivisionDescriptor> divisions = Divisions.instance.divisions;

		divisionButtons = new List<DivisionButton>();

		float delayBase = 0.0f;
		float delayStep = 0.075f;
		prevMenuAnimationDelay = delayStep * divisions.Count;
		for (int i = 0; i < divisions.Count; i++)
		{
			DivisionButton button = Instantiate(divisionButtonPrefab) as DivisionButton;
			Transform buttonTrans = button.button.transform;
			Vector3 buttonPos = buttonTrans.localPosition;
			buttonPos.x = Math.CenteredList(i, divisions.Count, divisionSpacingX);
			buttonTrans.localPosition = buttonPos;
			button.button.clickTarget = this;
			// OnClickDivision parses this index string back into an int.
			button.button.arguments.Add(i.ToString());
			divisionsPanel.AddChild(button.transform);

			// Force panel to refresh so animation has correct clipping
			UIPanel divisionsPanelClipper = divisionsPanel.GetComponent<UIPanel>();
			divisionsPanelClipper.Refresh();

			MenuAnimation anim = button.GetComponent<MenuAnimation>();
			// The entry delay grows with the index and the exit delay shrinks with it. With four
			// divisions, button 0 enters at 0 s and exits at 0.225 s, and button 3 does the
			// reverse.
			anim.SetDelays(delayBase + delayStep * i, delayBase + delayStep * (divisions.Count - 1 - i));

			divisionButtons.Add(button);

			if (i == 0 && helpArrow != null)
			{
				button.button.transform.AddChild(helpArrow.transform);
				helpArrow.SetTargetButton(button.button);
			}

			button.gameObject.SetActive(true);
		}
	}

	void OnEnable()
	{
		int valuesFrom = 0;
		int valuesTo = 0;
		Divisions divisions = Divisions.instance;
		for (int i = 0; i < divisionButtons.Count; i++)
		{
			DivisionDescriptor division = divisions.divisions[i];
			DivisionButton button = divisionButtons[i];

			// Update status of next division so lock state and progress are up to date
			divisions.CheckDivisionUnlocked(null, false, false, false, false, division);

			int successFlags, finishFlags;
			division.CountCompletedTracks(out successFlags, out finishFlags);

			valuesFrom += successFlags + finishFlags;

			button.UpdateStatus(division, successFlags, finishFlags);

			// Each track can earn two flags, a success flag and a finish flag, so the maximum is
			// twice the track count.
			valuesTo += division.tracks.Count * 2;
		}
		// For example, 3 divisions of 10 tracks give 60 possible flags, and 15 earned flags give a
		// progress of 0.25, shown as 25%.
		progress = (float)valuesFrom / (float)valuesTo;

		progressFill.fillAmount = 0.0f;
		progressLabel.text = "0%";
		animationProgress = 0.1f;
		timer = 0.5f;
	}

	protected override void Update()
	{
		if (timer > 0.0f)
		{
			timer -= Time.deltaTime;
		}
		else if(timer<0.0f)
		{
			if (animationProgress < progress)
			{
				progressFill.fillAmount = animationProgress;
				progressLabel.text = "" + (int)(100 * animationProgress) + "%";
				// The step shrinks as the bar nears its target. With progress 0.5, value 0.1 and
				// dt 0.016, the step is 0.016·0.5·(5−0.95) ≈ 0.032. Near 0.49 the formula gives
				// under 0.001, so the 0.005 floor applies.
				animationProgress += Mathf.Max(0.005f, Time.deltaTime * 0.5f * (progress / animationProgress-0.95f));
			}
			else
			{
				progressFill.fillAmount = progress;
				progressLabel.text = "" + (int)(100 * progress) + "%";
				animationProgress = progress;
				// A timer of exactly zero matches neither branch, so the bar stays still until
				// OnEnable resets the timer.
				timer = 0.0f;
			}
		}
	}

	public override void OnEnter()
	{

	}

	void OnClickDivision(MenuButton.ClickEvent e)
	{
		ClickDivision(int.Parse(e.arguments[0]));
	}

	void ClickDivision(int index)
	{
		var talkingDataEventName = "Level_" + index;
		TalkingData.logEvent(talkingDataEventName);
		DivisionDescriptor division = Divisions.instance.divisions[index];

		// Divisions past the third are opened only after the track checker's success callback
		// runs. On failure an error alert is shown and the menu stays.
		if(index > 2)
		{
			var networkIns = TurboNet.instance;
			networkIns.trackChecker.CheckDivision(division, 
				delegate(){
					Divisions.instance.currentDivision = division;
			        TrackSelect nextMenu = MenuSystem.instance.CreateMenu<TrackSelect>();
			
			        MenuSystem.instance.Push(nextMenu);

				}, delegate(string msg) {
					Alert.ShowError(TranlationStr.m_DownLoadFaildInfo, null, Alert.Type.Ok);

				}, () => {

				});
		}
		else
		{
			Divisions.instance.currentDivision = division;
	        TrackSelect nextMenu = MenuSystem.instance.CreateMenu<TrackSelect>();
	
	        MenuSystem.instance.Push(nextMenu);
		}
	}

	protected override void DoContextMenu()
	{
		MenuSystem.instance.Push("Options");
	}

	protected override void DoNextMenu()
	{
		ClickDivision(0);
	}
}
