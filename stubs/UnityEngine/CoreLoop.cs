// Stand-in for Unity's MonoBehaviour, coroutines, Invoke, Time and the player loop. Loop is the frame
// loop that Unity's player runs: host/ and the tests call Loop.Frame(); each frame does Start, Update,
// coroutines, LateUpdate, the end of the frame and the pending destroys. An exception thrown by one
// callback is logged and the loop goes on, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// MonoBehaviour keeps its coroutines and invokes in per-object lists that Loop.Frame walks
	/// each frame, and Coroutine steps a stack of nested enumerators until the wait it last yielded
	/// is over. Unlike Unity, FixedUpdate runs exactly once per frame whatever fixedDeltaTime is,
	/// and deltaTime is never clamped to maximumDeltaTime. Every time value, realtimeSinceStartup
	/// included, advances only by the dt passed to Frame rather than by the clock.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Started;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
		internal readonly List<Loop.Invocation> m_Invokes = new List<Loop.Invocation>();

		public bool useGUILayout { get; set; }

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			m_Coroutines.Add(c);
			c.Step();
			return c;
		}
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			IEnumerator e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			Coroutine c = StartCoroutine(e);
			if (c != null) c.m_MethodName = methodName;
			return c;
		}
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in m_Coroutines.ToArray()) if (c.m_Root == routine) c.Stop(); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop(); }

		public void Invoke(string methodName, float time) { m_Invokes.Add(new Loop.Invocation(methodName, Time.time + time, -1f)); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { m_Invokes.Add(new Loop.Invocation(methodName, Time.time + time, repeatRate)); }
		public void CancelInvoke() { m_Invokes.Clear(); }
		public void CancelInvoke(string methodName) { m_Invokes.RemoveAll(i => i.m_Method == methodName); }
		public bool IsInvoking() { return m_Invokes.Count > 0; }
		public bool IsInvoking(string methodName) { return m_Invokes.Any(i => i.m_Method == methodName); }

		internal override void Teardown(bool wasActive)
		{
			base.Teardown(wasActive);
			StopAllCoroutines();
			m_Invokes.Clear();
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	/// <summary>
	/// WaitForFixedUpdate has no case of its own in Ready, so the coroutine resumes in the next
	/// frame's coroutine pass after Update, whereas Unity resumes it after FixedUpdate.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_Until;
		public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_Until; } }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// progress is fixed at 0.9 until the load completes, unlike Unity, where it climbs from 0
		/// towards 0.9 while the load runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0.9f; } }
		/// <summary>
		/// allowSceneActivation is stored but never read, so Loop.Frame completes the load anyway,
		/// whereas Unity holds the load at 0.9 while it is false.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		public event Action<AsyncOperation> completed;
		internal void Complete() { isDone = true; completed?.Invoke(this); }
	}

	// A running coroutine: a stack of enumerators, the innermost first, and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		internal string m_MethodName;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		object m_Wait;
		float m_WaitUntil;
		int m_WaitFrame;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Root = routine; m_Stack.Push(routine); }

		internal void Stop() { m_Done = true; m_Owner.m_Coroutines.Remove(this); }

		internal bool Ready(bool endOfFrame)
		{
			if (m_Done) return false;
			if (m_Wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (m_WaitFrame == Time.frameCount) return false;
			switch (m_Wait)
			{
				case null: return true;
				case WaitForSeconds _: return Time.time >= m_WaitUntil;
				case Coroutine c: return c.m_Done;
				case AsyncOperation op: return op.isDone;
				case CustomYieldInstruction cy: return !cy.keepWaiting;
				case IEnumerator _: return true;
				default: return true;
			}
		}

		// Runs the coroutine to its next yield.
		internal void Step()
		{
			while (!m_Done && m_Stack.Count > 0)
			{
				IEnumerator top = m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
				if (m_Done) return;
				if (!more) { m_Stack.Pop(); continue; }
				object y = top.Current;
				m_WaitFrame = Time.frameCount;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { m_Stack.Push(nested); continue; }
				m_Wait = y;
				if (y is WaitForSeconds w) m_WaitUntil = Time.time + w.m_Seconds;
				if (y is Coroutine || y is AsyncOperation || y is CustomYieldInstruction || y is WaitForEndOfFrame) m_WaitFrame = -1;
				return;
			}
			if (!m_Done) Stop();
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		/// <summary>
		/// smoothDeltaTime is the raw deltaTime here, with none of the smoothing Unity applies.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - Loop.s_LevelLoadTime; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		/// <summary>
		/// fixedTime is simply time, unlike Unity, where it advances in steps of fixedDeltaTime.
		/// </summary>
		public static float fixedTime { get { return time; } }
		public static float maximumDeltaTime { get; set; } = 0.333f;
		public static int frameCount { get; internal set; }
		/// <summary>
		/// captureFramerate is stored but never read, so it does not fix the frame step as it does
		/// in Unity: Frame always uses the dt it is given.
		/// </summary>
		public static int captureFramerate { get; set; }
	}

	// The player loop. Call Frame() once per frame (host/ and the tests do).
	public static class Loop
	{
		public const float DefaultDelta = 1f / 30f;
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		internal static float s_LevelLoadTime;
		// Asynchronous scene loads: loaded at the start of the next frame, done once their objects have started.
		internal static readonly Dictionary<Action, AsyncOperation> s_PendingLoads = new Dictionary<Action, AsyncOperation>();

		internal sealed class Invocation
		{
			internal readonly string m_Method;
			internal float m_At;
			internal readonly float m_Repeat;
			internal Invocation(string method, float at, float repeat) { m_Method = method; m_At = at; m_Repeat = repeat; }
		}

		internal static void Register(Behaviour b)
		{
			if (b is MonoBehaviour mb && !s_Behaviours.Contains(mb)) s_Behaviours.Add(mb);
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			obj.m_DestroyPending = true;
			s_Destroys.Add((obj, Time.time + t));
		}

		// Makes a new, still empty GameObject an asset (a prefab): active in itself, but outside the
		// world, so none of its scripts runs until Instantiate makes a copy in the world.
		public static void MakeAsset(GameObject go) { go.m_Asset = true; go.m_DontDestroy = true; }

		// What a scene holds: host/ and tests register a builder for each scene name that loading calls.
		public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }
		internal static bool BuildScene(string name)
		{
			if (!s_Scenes.TryGetValue(name, out Action build)) { Debug.LogWarning("Scene '" + name + "' is missing: scenes are not part of this build."); return false; }
			s_LevelLoadTime = Time.time;
			build();
			return true;
		}

		static bool Live(MonoBehaviour mb) { return !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy; }

		static void Call(MonoBehaviour mb, string message)
		{
			if (Messages.Find(mb.GetType(), message) != null) Messages.Call(mb, message);
		}

		// One frame of the player loop, dt seconds long.
		public static void Frame(float dt = DefaultDelta)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.unscaledTime += dt;
			Time.realtimeSinceStartup += dt;
			var loads = s_PendingLoads.ToArray();
			s_PendingLoads.Clear();
			foreach (var load in loads) load.Key();
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			MonoBehaviour[] all = s_Behaviours.ToArray();

			foreach (MonoBehaviour mb in all)
				if (!mb.m_Started && Live(mb)) { mb.m_Started = true; Call(mb, "Start"); }
			foreach (var load in loads) load.Value.Complete();
			foreach (MonoBehaviour mb in all) if (mb.m_Started && Live(mb)) Call(mb, "FixedUpdate");
			foreach (MonoBehaviour mb in all) if (mb.m_Started && Live(mb)) Call(mb, "Update");
			foreach (MonoBehaviour mb in all) RunInvokes(mb);
			foreach (MonoBehaviour mb in all) RunCoroutines(mb, false);
			foreach (MonoBehaviour mb in all) if (mb.m_Started && Live(mb)) Call(mb, "LateUpdate");
			foreach (MonoBehaviour mb in s_Behaviours.ToArray()) RunCoroutines(mb, true);
			RunDestroys();
		}

		static void RunInvokes(MonoBehaviour mb)
		{
			if (mb.m_Destroyed || mb.m_Invokes.Count == 0) return;
			foreach (Invocation inv in mb.m_Invokes.ToArray())
			{
				if (Time.time < inv.m_At || !mb.m_Invokes.Contains(inv)) continue;
				if (inv.m_Repeat > 0f) inv.m_At += inv.m_Repeat; else mb.m_Invokes.Remove(inv);
				if (mb.m_GameObject.activeInHierarchy) Call(mb, inv.m_Method);
			}
		}

		static void RunCoroutines(MonoBehaviour mb, bool endOfFrame)
		{
			if (mb.m_Destroyed) return;
			foreach (Coroutine c in mb.m_Coroutines.ToArray())
				if (c.Ready(endOfFrame)) c.Step();
		}

		static void RunDestroys()
		{
			foreach (var d in s_Destroys.ToArray())
			{
				if (d.at > Time.time) continue;
				s_Destroys.Remove(d);
				try { d.obj.DestroyNow(); }
				catch (Exception ex) { Debug.LogException(ex); }
			}
		}

		// Unloads every object that is not kept across loads, as loading a single scene does.
		internal static void UnloadScene()
		{
			foreach (GameObject go in GameObject.s_All.ToArray())
				if (go.transform.parent == null && !go.m_DontDestroy) go.DestroyNow();
		}

		// Clears the whole world (every object, the time, the scenes): tests start from here.
		public static void Reset()
		{
			// A script's OnDisable or OnDestroy may create an object (a lazy singleton): those go too.
			for (int pass = 0; pass < 10 && GameObject.s_All.Count > 0; pass++)
				foreach (GameObject go in GameObject.s_All.ToArray()) if (go.transform.parent == null) go.DestroyNow();
			GameObject.s_All.Clear();
			s_Behaviours.Clear();
			s_Destroys.Clear();
			s_Scenes.Clear();
			s_PendingLoads.Clear();
			Input.Release();
			Application.isQuitting = false;
			Time.time = Time.unscaledTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			s_LevelLoadTime = 0f;
		}
	}
}
