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
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return owner.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return owner.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
		public bool CompareTag(string tag) { return owner.CompareTag(tag); }

		public void SendMessage(string methodName) { owner.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.BroadcastMessage(methodName, value, options); }

		public Animation animation { get { return owner.animation; } }
		public Renderer renderer { get { return owner.renderer; } }
		public Camera camera { get { return owner.camera; } }
		public ParticleSystem particleSystem { get { return owner.particleSystem; } }
		public Collider collider { get { return owner.collider; } }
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

		public bool isActiveAndEnabled { get { return m_Enabled && owner.activeInHierarchy; } }
		internal override bool isEnabledFlag { get { return m_Enabled; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout { get; set; }

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }

		/// <summary>Starts the named method, which returns an IEnumerator (0 or 1 argument).</summary>
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			object result = PlayerLoop.Call(this, methodName, value);
			return result is IEnumerator routine ? Coroutines.Start(this, routine, methodName) : null;
		}

		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.routine == routine); }
		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
		public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.methodName == methodName); }
		public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

		public void Invoke(string methodName, float time) { Coroutines.Invoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Coroutines.Invoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Coroutines.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Coroutines.CancelInvoke(this, methodName); }
		public bool IsInvoking(string methodName) { return Coroutines.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
