/*
 * Drives the game-mode menu. Start fills the flag and ace counters against the total track count.
 * It applies A/B test overrides to the gumbler setting, then hides the gumbler button and moves
 * the other two buttons to their marker positions. The career and time-attack buttons both push a
 * new DivisionSelect. They differ only in the static chosenMode, which is set before the push so
 * later menus can read it.
 */
using UnityEngine;

public class GameMode : Menu
{
	[SerializeField] UILabel		labelFlags;
	[SerializeField] UILabel		labelAces;
	[SerializeField] GameObject		goCareerButton;
	[SerializeField] GameObject		goTimeAttackButton;
	[SerializeField] GameObject		goGumblerButton;
	[SerializeField] GameObject		pointCareer;
	[SerializeField] GameObject		pointTimeAttack;
	/// <summary>
	/// Static, so the choice outlives this menu. It is written just before DivisionSelect is
	/// pushed.
	/// </summary>
	public static GameSystem.GameMode chosenMode = GameSystem.GameMode.Career;

	protected override void Start()
	{
		Divisions divisions = Divisions.instance;
		Config config = Config.instance;

		int totalFlags, aces;
		divisions.CountCompletedTracks(out totalFlags, out aces);
		int numTracks = divisions.NumTracks;
		labelFlags.text = string.Format("{0}/{1}", totalFlags, numTracks);
		labelAces.text = string.Format("{0}/{1}", aces, numTracks);

		// The forced-off test takes priority. Otherwise the enabling test only turns the setting
		// on and never off.
		if (GameABTests.gumblerForceDisabled)
		{
			config.enableGumblerButton = false;
		}
		else if (!config.enableGumblerButton && GameABTests.gumblerEnabled)
		{
			config.enableGumblerButton = true;
		}

		bool displayGumbler = false;
		if (displayGumbler)
		{

		}
		else
		{
			goGumblerButton.SetActive(false);
			// These marker objects give the layout used when the gumbler button is hidden.
			goCareerButton.transform.localPosition = pointCareer.transform.localPosition;
			goTimeAttackButton.transform.localPosition = pointTimeAttack.transform.localPosition;
		}
	}

	void OnClickCareer()
	{
		MenuSystem menuSystem = MenuSystem.instance;
        DivisionSelect nextMenu = menuSystem.CreateMenu<DivisionSelect>();
        chosenMode = GameSystem.GameMode.Career;
        menuSystem.Push(nextMenu);
	}

	void OnClickTimeAttack()
	{
		MenuSystem menuSystem = MenuSystem.instance;
        DivisionSelect nextMenu = menuSystem.CreateMenu<DivisionSelect>();
        chosenMode = GameSystem.GameMode.ReplayAttack;
        menuSystem.Push(nextMenu);
	}

	void OnClickGumbler()
	{
	}

	protected override void DoContextMenu()
	{
		MenuSystem.instance.Push("Options");
	}

	protected override void DoNextMenu()
	{
		// Acts like pressing the career button.
		OnClickCareer();
	}
}
