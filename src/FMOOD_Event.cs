/*
 * Binds a game object to one named event of a loaded sound project. Start fetches the project
 * through the event-system singleton and the event by name, Update pushes volume and pan into the
 * event each frame, and the parameter methods convert between the caller's range and the stored 0
 * to 1 value.
 */
using UnityEngine;
using System.Collections.Generic;

using FMOOD;

public class FMOOD_Event : MonoBehaviour {
	[SerializeField]
	private string projectName;
	[SerializeField]
	private string eventName;
	[SerializeField]
	private bool playOnStart;
	public float volume = 1.0f;
	public float pan = 0.0f;

	private FMOOD.Event m_event;

	void Start() {
		var project = FMOOD_EventSystem.instance.LoadProject(projectName);
		m_event = project.GetEvent(eventName);
		if (playOnStart)
			m_event.Start(gameObject);
	}

	public void SetParameter(string parameterName, float value) {
		if (m_event == null || m_event.enabled == false) {
			return;
		}
		var param = m_event.GetParameter(parameterName);
		var min = param.rangeMin;
		var max = param.rangeMax;
		// Maps value from rangeMin..rangeMax to 0..1; with min 10 and max 30, a value of 20 stores
		// 0.5.
		param.value = (value - min) / (max - min);
	}

	public float GetParameter(string parameterName) {
		if (m_event == null || m_event.enabled == false) {
			return 0.0f;
		}
		var param = m_event.GetParameter(parameterName);
		var min = param.rangeMin;
		var max = param.rangeMax;
		// Inverse of SetParameter: a stored 0.5 with range 10 to 30 gives 0.5 * 20 + 10 = 20.
		return (param.value * (max - min)) + min;
	}

	public Dictionary<string, EventParameter> GetParameters() {
		return m_event.parameters;
	}

	void Update() {
		if (m_event != null && m_event.enabled) {
			m_event.volume = this.volume;
			m_event.pan = this.pan;
			m_event.Update();
		}
	}
}
