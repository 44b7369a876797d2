// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: the shortcuts to the
// owning object, enabled state, coroutines, Invoke and SendMessage.
using System;
using System.Collections;
using UnityEngine.Host;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;
		internal bool m_Awoken, m_Started, m_EnabledCalled;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }

		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
		public bool CompareTag(string tag) { return owner.CompareTag(tag); }

		public void SendMessage(string methodName) { owner.SendMessage(methodName); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }

		public Animation animation { get { return owner.animation; } }
		public Renderer renderer { get { return owner.renderer; } }
		public Camera camera { get { return owner.camera; } }
		public ParticleSystem particleSystem { get { return owner.particleSystem; } }
		public Light light { get { return owner.light; } }

		/// <summary>Whether the engine sends this component Update, OnEnable and the like.</summary>
		internal virtual bool isEnabledFlag { get { return true; } }
	}

	public class Behaviour : Component
	{
		[SerializeField] internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				PlayerLoop.RefreshComponent(this);
			}
		}

		internal override bool isEnabledFlag { get { return m_Enabled; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }

		public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

		public void Invoke(string methodName, float time) { Coroutines.Invoke(this, methodName, time); }
		public void CancelInvoke(string methodName) { Coroutines.CancelInvoke(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
