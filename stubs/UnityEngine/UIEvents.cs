// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction): runtime listeners that Invoke really calls.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		protected readonly List<System.Delegate> m_Listeners = new List<System.Delegate>();

		public void RemoveAllListeners() { m_Listeners.Clear(); }

		// A copy, so a listener may add or remove listeners while the event runs.
		protected System.Delegate[] Snapshot() { return m_Listeners.ToArray(); }
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { m_Listeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_Listeners.Remove(call); }

		public void Invoke()
		{
			foreach (System.Delegate d in Snapshot()) ((UnityAction)d)();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { m_Listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_Listeners.Remove(call); }

		public void Invoke(T0 arg0)
		{
			foreach (System.Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
		}
	}
}
