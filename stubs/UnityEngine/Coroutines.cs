// Stand-in for the Unity engine's coroutine scheduler and Invoke: what each yielded value waits
// for (null, WaitForSeconds, WaitForEndOfFrame, a Coroutine, a nested IEnumerator, WWW,
// AsyncOperation; anything else waits one frame).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal object waitingOn;
		internal float resumeTime = -1f;
		internal int yieldFrame;
		internal int endOfFrame = -1;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// Only isDone exists here; Unity's AsyncOperation also has progress, priority and
	/// allowSceneActivation, and nothing in this stub lets a load be held back.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}
}

namespace UnityEngine.Host
{
	static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static bool inEndOfFrame;

		class Invocation
		{
			public MonoBehaviour owner;
			public string name;
			public float due;
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine };
			running.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			c.waitingOn = null;
			c.resumeTime = -1f;
			c.endOfFrame = -1;
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more || c.done)
			{
				c.done = true;
				running.Remove(c);
				return;
			}
			object current = c.routine.Current;
			c.yieldFrame = Time.frameCount;
			if (current is WaitForSeconds wait) c.resumeTime = Time.time + wait.seconds;
			else if (current is WaitForEndOfFrame) c.endOfFrame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
			else if (current is IEnumerator nested) c.waitingOn = Start(c.owner, nested);
			else if (current is Coroutine || current is WWW || current is AsyncOperation) c.waitingOn = current;
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			if (c.endOfFrame >= 0) return endOfFrame && Time.frameCount >= c.endOfFrame;
			if (endOfFrame) return false;
			if (c.waitingOn is Coroutine co) return co.done;
			if (c.waitingOn is WWW www) return www.isDone;
			if (c.waitingOn is AsyncOperation op) return op.isDone;
			if (c.resumeTime >= 0f) return Time.time >= c.resumeTime;
			return Time.frameCount > c.yieldFrame;
		}

		internal static void Resume(bool endOfFrame)
		{
			inEndOfFrame = endOfFrame;
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done) continue;
				if (!c.owner) { c.done = true; running.Remove(c); continue; }
				if (Ready(c, endOfFrame)) Advance(c);
			}
			inEndOfFrame = false;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			if (ReferenceEquals(owner, null)) return;
			foreach (Coroutine c in running.ToArray())
			{
				if (!ReferenceEquals(c.owner, owner) || !which(c)) continue;
				c.done = true;
				running.Remove(c);
			}
		}

		internal static void Invoke(MonoBehaviour owner, string name, float time)
		{
			invokes.Add(new Invocation { owner = owner, name = name, due = Time.time + time });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string name)
		{
			if (ReferenceEquals(owner, null)) return;
			invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (name == null || i.name == name));
		}

		internal static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.due > Time.time || !invokes.Contains(i)) continue;
				invokes.Remove(i);
				// Unlike Unity, whose Invoke can only call a method with no parameters,
				// CallMessage here falls back to a one-parameter method of that name, which then
				// gets null.
				if (i.owner && !PlayerLoop.CallMessage(i.owner, i.name, null))
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
			}
		}
	}
}
