/*
 * Polls the jam round each frame and toggles the premium count label and icons.
 */
using UnityEngine;
using Drasania.Net;

public class PremiumButton : MenuButton
{
	[SerializeField] UILabel lblNumPremiumLeft;
	[SerializeField] UISprite iconWhenZero;
	[SerializeField] UILabel iconWhenNotZero;
	/// <summary>
	/// Starting at -1 makes the first real reading refresh the display unless that reading is also
	/// -1.
	/// </summary>
	long premiumRoundsLeft = -1;

	void Update() {
		JamManager mgr = null;
		if (!TurboNet.hasInstance) return;
		mgr = TurboNet.instance.jamManager;
		if (mgr == null) return;
		if (mgr.jamRound == null) return;

		var premiumRoundsLeft = mgr.jamRound.premiumRoundsLeft;
		if (this.premiumRoundsLeft == premiumRoundsLeft) return;

		// Zero or negative counts hide the label and show the zero icon.
		if (premiumRoundsLeft > 0) {
			lblNumPremiumLeft.enabled = true;
			lblNumPremiumLeft.text = string.Format("{0}", premiumRoundsLeft);
			iconWhenNotZero.enabled = true;
			iconWhenZero.enabled = false;
		} else {
			lblNumPremiumLeft.enabled = false;
			iconWhenNotZero.enabled = false;
			iconWhenZero.enabled = true;
		}

		this.premiumRoundsLeft = premiumRoundsLeft;
	}
}
