/*
 * Congratulations menu that shows a track name. Releasing Accelerate returns to the previous menu,
 * but only while no scene is loading and no menu transition is running.
 */
using UnityEngine;

public class AcedCongrats : Menu {

	[SerializeField] private UILabel trackNameLabel;

	public string trackName {
		set {
			trackNameLabel.text = value;
			trackNameLabel.MarkAsChanged();
		}
		get {
			return trackNameLabel.text;
		}
	}

	protected override void Start() {
		base.Start ();
	}

	public override void OnExit() {
	}

	protected override void Update() {
		if(!SceneLoader.isLoading && !MonoSingleton<MenuSystem>.instance.IsTransitioning() && Drasania.Input.GetButtonUp("Accelerate")) {
			DoBack();
		}
		
		base.Update();
	}
}
