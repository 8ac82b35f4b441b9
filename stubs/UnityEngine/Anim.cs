// Stand-in for Unity's Animator and legacy Animation: keep parameters, speed and the state last played;
// animate nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Animator stores parameters and, per layer, the last state played, but its normalizedTime
	/// never advances as Unity's does; Animation only records the last clip played, which keeps
	/// playing until another replaces it.
	/// </summary>
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public struct AnimatorStateInfo
	{
		internal string m_Name;
		public float normalizedTime;
		public bool IsName(string name) { return m_Name != null && m_Name == name; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
		readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
		public float speed = 1f;

		T Get<T>(string name) { object v; return m_Params.TryGetValue(name, out v) && v is T t ? t : default(T); }
		public void SetBool(string name, bool value) { m_Params[name] = value; }
		public bool GetBool(string name) { return Get<bool>(name); }
		public void SetInteger(string name, int value) { m_Params[name] = value; }
		public int GetInteger(string name) { return Get<int>(name); }
		public void SetFloat(string name, float value) { m_Params[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }

		// A negative-infinity time keeps the time of the state if it is already playing, as Unity does.
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			int l = layer < 0 ? 0 : layer;
			AnimatorStateInfo prev;
			m_States.TryGetValue(l, out prev);
			float t = float.IsNegativeInfinity(normalizedTime) ? (prev.m_Name == stateName ? prev.normalizedTime : 0f) : normalizedTime;
			m_States[l] = new AnimatorStateInfo { m_Name = stateName, normalizedTime = t };
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info;
			m_States.TryGetValue(layerIndex, out info);
			return info;
		}
	}

	public class Animation : Behaviour
	{
		string m_Playing;
		public WrapMode wrapMode;
		public bool isPlaying { get { return m_Playing != null; } }
		public bool IsPlaying(string name) { return m_Playing == name; }
		public bool Play(string animation) { m_Playing = animation; return true; }
	}
}
