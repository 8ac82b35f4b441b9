// Stand-in for Unity's audio: sources keep clip, volume, loop and whether they play; nothing is heard.
namespace UnityEngine.Audio
{
	public class AudioMixer : Object { }
	public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples;
		public int frequency = 44100;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		bool m_Playing;
		float m_StartTime;

		// A clip stops by itself after its length (unless it loops); a source with no clip plays until stopped.
		public bool isPlaying
		{
			get
			{
				if (m_Playing && !loop && clip != null && Time.realtimeSinceStartup - m_StartTime >= clip.length) m_Playing = false;
				return m_Playing;
			}
		}

		public void Play() { m_Playing = true; m_StartTime = Time.realtimeSinceStartup; }
		public void Stop() { m_Playing = false; }
	}
}
