/*
 * A coroutine wait that reports finished once a named legacy animation state reaches a time or
 * weight threshold.
 */
using UnityEngine;

public class WaitForAnimation : CoroutineReturn {
	GameObject _go;
	string _name;
	float _time;
	float _weight;

	int startFrame;

	public WaitForAnimation(GameObject go, string name, float time = 1f, float weight = -1) {
		startFrame = Time.frameCount;
		_go = go;
		_name = name;
		_time = Mathf.Clamp01(time);
		_weight = weight;
	}

	public string name {
		get {
			return _name;
		}
	}

	override public bool finished {
		get {
			// Never finished in the creation frame or the one after, giving the animation time to
			// start.
			if (Time.frameCount <= startFrame+1) {
				return false;
			}
			// A weight of -1 means wait by time: done when the state is disabled, stopped,
			// zero-weight or past _time.
			if (_weight == -1) {
				return (
					(_go.animation[_name].enabled == false) ||
					(_go.animation[_name].normalizedTime >= _time) ||
					(_go.animation[_name].weight == 0f) ||
					(_go.animation[_name].speed == 0f)
				);
			} if (_weight < 0.5f) {
				return _go.animation[_name].weight <= Mathf.Clamp01(_weight);
			} else {
				return _go.animation[_name].weight >= Mathf.Clamp01(_weight);
			}
		}
		set {
			base.finished = value;
		}
	}
}
