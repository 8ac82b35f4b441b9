/*
 * Central audio player. Every AudioSource under this object is registered by name with its
 * authored volume. Playback scales that volume by the caller's factor and by a global factor taken
 * from GameManager's Sound setting. A Sound value of 2 blocks effects, footsteps, delayed sounds
 * and the start of background music. Background music is four tracks, bgm_1 to bgm_4, played in
 * shuffled order; Update advances to the next track when one ends and reshuffles after the last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    [Serializable]
    public class FootStep
    {
        public GroundType type;
        public int step_type;
        public AudioSource source;
    }

    private static SoundManager s_SoundManager;
    public static SoundManager Instance
    {
        get { return s_SoundManager; }
    }

    /// <summary>
    /// Maps a name to its SoundItem and is filled in OnEnable. Play, DelayPlay, Stop and SetVolume
    /// ignore names that are not in it.
    /// </summary>
    Hashtable Sounds = new Hashtable();
    List<string> m_BgmPlayList = new List<string>();
    /// <summary>
    /// Index of the playing track in m_BgmPlayList, or -1 when no music sequence is running.
    /// </summary>
    int m_BgmSoundIdx = -1;
    Vector3 m_PlayerPosition;
    public List<FootStep> m_FootStepList = new List<FootStep>();

    public enum GroundType
    {
        None,
        Concrete,
        Wood,
    };

    class SoundItem
    {
        /// <summary>
        /// 사운드처음볼륨
        /// </summary>
        public float volume;
        public AudioSource sound;
    }

    void Awake()
    {
        s_SoundManager = this;
    }

    void OnEnable()
    {
        // If another object named LobbySoundManager exists, adopts its children and deactivates
        // it, so its sources are registered below alongside this manager's own.
        var lobbySoundManager = GameObject.Find("LobbySoundManager");
        if (lobbySoundManager != null && lobbySoundManager != gameObject)
        {
            foreach (var lobbySound in lobbySoundManager.transform.GetComponentsInChildren<Transform>())
            {
                if (lobbySound == lobbySoundManager.transform)
                    continue;
                lobbySound.SetParent(transform);
            }
            lobbySoundManager.SetActive(false);
        }

        foreach (var sound in GetComponentsInChildren<AudioSource>())
        {
            var si = new SoundItem();
            si.sound = sound;
            si.volume = sound.volume;
            // Keyed by the source's object name. Hashtable.Add throws on a repeated key, so names
            // under this object must be unique.
            Sounds.Add(sound.name, si);
        }
    }

    float m_GlobalVolume
    {
        get
        {
            // Setting 0 gives full volume, 2 gives silence, and any other value gives 0.3.
            return GameManager.Instance.Sound == 0 ? 1.0f : GameManager.Instance.Sound == 2 ? 0 : 0.3f; 
        }
    }

    public void SetPlayerPosition(Vector3 position)
    {
        m_PlayerPosition = position;
    }

    public void Play(string name, float volume, bool loop, bool replay, Vector3 position)
    {
        // Straight-line distance from the last position passed to SetPlayerPosition. Up to 40
        // units the volume is untouched; beyond that it falls linearly to zero at 60, so 50 units
        // halves it. At 60 or more the call returns without playing.
        float distSq = (m_PlayerPosition - position).magnitude;
        if (distSq > 40)
        {
            volume *= (1f - ((distSq - 40f)/ 20f));
        }
        if (volume <= 0)
            return;
        Play(name, volume, loop, replay, false);
    }
    /// <summary>
    /// 사운드 실행
    /// </summary>
    /// <param name="name">사운드이름</param>
    /// <param name="volume">볼륨</param>
    /// <param name="loop">반복출력</param>
    /// <param name="replay">실행중에 다시 재생할꺼면 ture</param>

    public void Play(string name, float volume = 1.0f, bool loop = false, bool replay=false, bool bgm = false)
    {
        if (name == null || Sounds.ContainsKey(name) == false)
            return;

        // Music passes this check while muted, but m_GlobalVolume is then 0, so it plays silently.
        if (GameManager.Instance.Sound == 2 && bgm == false)
            return;

        var soundItem = (SoundItem)Sounds[name];
        AudioSource sound = soundItem.sound;
        // With replay, the sound restarts even if it is playing. Without replay, a playing sound
        // is left alone and keeps its old volume and loop setting.
        if (replay)
        {
            // For example, an authored volume of 0.8, a caller factor of 0.5 and Sound setting 1
            // give 0.8 × 0.5 × 0.3 = 0.12.
            sound.volume = soundItem.volume * volume * m_GlobalVolume;
            sound.Play();
            sound.loop = loop;
        }
        else
        {
            if (sound.isPlaying == false)
            {
                sound.Play();
                sound.volume = soundItem.volume * volume * m_GlobalVolume;
                sound.loop = loop;            
            }
        }
    }

    //일정 시간 후에 실행
    public void DelayPlay(string name, float delay)
    {
        if (name == null || Sounds.ContainsKey(name) == false)
            return;

        if (GameManager.Instance.Sound == 2)
            return;

        StartCoroutine(StartDelayPlay(name, delay));
    }

    IEnumerator StartDelayPlay(string name, float delay)
    {
        // The mute check happened when the delay started. The source plays at whatever volume it
        // currently has, without the scaling Play applies, and is not restarted if already
        // playing.
        yield return new WaitForSeconds(delay);
        var soundItem = (SoundItem)Sounds[name];
        AudioSource sound = soundItem.sound;
        if (sound.isPlaying == false)
        {
            sound.Play();
        }
    }

    /// <summary>
    /// 사운드 정지
    /// </summary>
    /// <param name="name">사운드이름</param>
    public void Stop(string name)
    {
        if (Sounds.ContainsKey(name) == false)
            return;

        var soundItem = (SoundItem)Sounds[name];
        AudioSource sound = soundItem.sound;
        if (sound.isPlaying)
        {
            sound.Stop();
        }
    }

    public void SetVolume(string name, float volume, bool bgm)
    {
        if (Sounds.ContainsKey(name) == false)
            return;

        if (GameManager.Instance.Sound == 2 && bgm == false)
            return;

        var soundItem = (SoundItem)Sounds[name];
        AudioSource sound = soundItem.sound;
        // Only a playing sound is adjusted, and the new value is not kept for its next Play.
        if (sound.isPlaying == false)
            return;
        sound.volume = soundItem.volume * volume * m_GlobalVolume;
    }

    public void PlayFootStep(string ground, int step_type = 0)
    {
        if (GameManager.Instance.Sound == 2)
            return;

        // Any other ground string maps to None, which still matches footstep entries whose type is
        // None.
        GroundType type = GroundType.None;
        if (ground == "wood (Instance)")
            type = GroundType.Wood;
        else if (ground == "concrete (Instance)")
            type = GroundType.Concrete;

        AudioSource s = null;
        for (int ii = 0; ii < m_FootStepList.Count; ++ii)
        {
            if (m_FootStepList[ii].type == type)
            {
                // step_type 0 takes the first entry of the ground type, and any other value needs
                // an exact match. At most one source plays per call, and none plays if nothing
                // matches.
                if (step_type == 0 || m_FootStepList[ii].step_type == step_type)
                {
                    s = m_FootStepList[ii].source;
                    s.Play();
                    return;
                }
            }
        }
    }

    public void PlayBgm()
    {
        if (GameManager.Instance.Sound == 2)
            return;

        // While a track is still playing, the current sequence is kept and the call does nothing.
        if (m_BgmSoundIdx != -1)
        {
            var soundItem2 = (SoundItem)Sounds[m_BgmPlayList[m_BgmSoundIdx]];
            var sound = soundItem2.sound;
            if (sound.isPlaying)
                return;
        }

        var soundList = new List<string>();
        for (int ii = 0; ii < 4; ++ii)
            soundList.Add("bgm_" + (ii + 1));

        // The last track of the old list goes to the shuffle, so it cannot open the new list and
        // the same track never plays twice in a row across lists.
        string last = m_BgmPlayList.Count > 0 ?  m_BgmPlayList[m_BgmPlayList.Count - 1] : String.Empty;
        m_BgmPlayList.Clear();
        m_BgmPlayList = ShuffleList(soundList, last);
        
        m_BgmSoundIdx = 0;
        Play(m_BgmPlayList[0], 1f, false, false, true);
    }

    public void StopBgm()
    {
        if (m_BgmSoundIdx != -1)
        {
            Stop(m_BgmPlayList[m_BgmSoundIdx]);
            // Setting -1 stops Update from advancing to another track.
            m_BgmSoundIdx = -1;
        }
    }

    public void SetBgmVolume()
    {
        if (m_BgmSoundIdx != -1)
        {
            // Reapplies the track's volume with the current global factor, so a change to the
            // Sound setting reaches the playing track.
            SetVolume(m_BgmPlayList[m_BgmSoundIdx], 1f, true);
        }
    }

    void Update()
    {
        if (m_BgmSoundIdx != -1)
        {
            var soundItem = (SoundItem)Sounds[m_BgmPlayList[m_BgmSoundIdx]];
            var sound = soundItem.sound;
            if (sound.isPlaying == false)
            {
                // When the current track stops, the next one starts. After the fourth, PlayBgm
                // reshuffles; if muting is on by then, the sequence ends with the index at -1.
                m_BgmSoundIdx += 1;
                if (m_BgmSoundIdx >= m_BgmPlayList.Count)
                {
                    m_BgmSoundIdx = -1;
                    PlayBgm();
                }
                else if (GameManager.Instance.Sound == 2)
                {
                    m_BgmSoundIdx = -1;
                }
                else
                {
                    Play(m_BgmPlayList[m_BgmSoundIdx], 1f, false, false, true);
                }
            }
        }
    }

    List<string> ShuffleList(List<string> list, string last)
    {
        var rnd_list = new List<string>();
        int index = 0;
        // Draws random entries until the input list is empty, so the list passed in is consumed. A
        // first draw equal to last is rejected and drawn again.
        while (list.Count > 0)
        {
            index = UnityEngine.Random.Range(0, list.Count);
            var bgm = list[index];
            if (rnd_list.Count == 0 && bgm == last)
                continue;
            rnd_list.Add(bgm);
            list.RemoveAt(index);
        }

        return rnd_list;
    }
}
