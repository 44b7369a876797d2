// Stand-in for NGUI's EventDelegate: a callback, or a target behaviour and method name wired by a view, that widgets run on their events.
namespace NGUI
{
	using System.Collections.Generic;
	using System.Reflection;
	using System.Runtime.ExceptionServices;
	using UnityEngine;

	[System.Serializable]
	public class EventDelegate
	{
		public delegate void Callback();

		const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		[SerializeField] MonoBehaviour mTarget;
		[SerializeField] string mMethodName;
		Callback mCallback;

		public EventDelegate() { }
		public EventDelegate(Callback call) { mCallback = call; }

		/// <summary>Runs the callback, or the target's method of that name with no argument (when the
		/// target lacks it, the first behaviour on the target's object that has it). False when there is
		/// nothing to run.</summary>
		public bool Execute()
		{
			if (mCallback != null)
			{
				mCallback();
				return true;
			}
			if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
			foreach (MonoBehaviour mb in Targets())
			{
				MethodInfo m = FindMethod(mb.GetType());
				if (m == null) continue;
				try
				{
					m.Invoke(mb, null);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
				return true;
			}
			Debug.LogError("EventDelegate: " + mTarget.name + " has no method " + mMethodName);
			return false;
		}

		IEnumerable<MonoBehaviour> Targets()
		{
			yield return mTarget;
			foreach (MonoBehaviour mb in mTarget.GetComponents<MonoBehaviour>()) if (mb != mTarget) yield return mb;
		}

		MethodInfo FindMethod(System.Type type)
		{
			for (System.Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Methods))
					if (m.Name == mMethodName && m.GetParameters().Length == 0) return m;
			return null;
		}

		/// <summary>Runs each in turn, reading the list as it goes, so a callback that clears it ends the run.</summary>
		internal static void Execute(List<EventDelegate> list)
		{
			if (list == null) return;
			for (int i = 0; i < list.Count; i++)
				if (list[i] != null) list[i].Execute();
		}
	}
}
