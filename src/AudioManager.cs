/*
 * Keeps one persistent audio object that owns a pool of AudioSource channels for sound effects and
 * a playlist of music tracks. Update grows the pool by one channel per frame up to Channels. Once
 * more than five channels exist, it also ties effect pitch to Time.timeScale and moves to the next
 * track when a non-looping one ends. SetAudioPlay borrows an idle channel for each effect, while
 * SetUpTrack takes channels out of the pool for the tracks. The static methods reach the instance
 * through GetAudioManager, which finds or creates it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading;

public class AudioManager : MonoBehaviour
{
	/// <summary>
	/// Cached instance for GetAudioManager; OnDestroy sets it back to null so the next call
	/// searches the scene again or makes a new manager.
	/// </summary>
	private static AudioManager s_AudioManager;
	/// <summary>
	/// Music sources in play order; m_trackIndex selects the one playing, and Update advances it
	/// when a non-looping track has stopped.
	/// </summary>
	private AudioSource[] m_trackList;
	private int m_trackIndex;

    private bool m_readyToPlay = false;
    private int Channels = 32;
    /// <summary>
    /// Pool searched by GetIdleAudio; Update grows it, SetUpTrack removes the channels it turns
    /// into tracks, and StopAudioPlay rebuilds it.
    /// </summary>
    private List<AudioSource> AudioChannels = new List<AudioSource>();
    /// <summary>
    /// Every source started by SetAudioPlay; entries stay after their sound ends until SetUpTrack
    /// or StopAudioPlay removes them, so SetFXVolume and TimePitchVariance act on all of them.
    /// </summary>
    private List<AudioSource> m_audioPlay = new List<AudioSource>();

	public static float TrackList_Volume = 1.0f; 

	void Awake()
	{
		DontDestroyOnLoad(this);
	}

    void Update()
    {
        // Adds at most one channel per frame until the pool holds Channels (32); effect pitch and
        // playlist handling wait until the sixth channel exists.
        if (!m_readyToPlay || AudioChannels.Count < Channels)
        {
            AudioSource tempChan = new GameObject("sound_pool").AddComponent<AudioSource>();
            tempChan.transform.parent = this.transform;
            tempChan.minDistance = 80;
            AudioChannels.Add(tempChan);
            DontDestroyOnLoad(tempChan.gameObject);
            if (AudioChannels.Count > 5)
            {
                m_readyToPlay = true;
            }
        }

		if(m_readyToPlay) {
			if(m_audioPlay.Count > 0 ) {
				foreach(AudioSource source in m_audioPlay) {
					TimePitchVariance(source);
				}
			}

			// Only a stopped, non-looping current track advances; at the last index
			// TrackListNextTrack leaves the index as it is, so the playlist ends there.
			if(m_trackList != null && m_trackList.Length > 0 && !m_trackList[m_trackIndex].isPlaying && !m_trackList[m_trackIndex].loop)
			{
				TrackListNextTrack();
			}
		}
    }

	public static void SetFXVolume(float value) {
		AudioManager manager = GetAudioManager();
		foreach(AudioSource source in manager.m_audioPlay) {
			// Only sources already started change; later calls to SetAudioPlay take their volume
			// from their own argument, capped by Settings.SFXVolume.
			source.volume = Mathf.Clamp(value, 0, 1);
		}
	}

	public static void SetMusicVolume(float value) {
		AudioManager manager = GetAudioManager();
		if(manager.m_trackList != null) {
			foreach(AudioSource source in manager.m_trackList) {
				source.volume = Mathf.Clamp(value, 0, 1);
			}
		}
	}

	/// <summary>
	/// Takes one idle channel per clip out of the pool so effects cannot reuse it, or adds one under
	/// the manager while none is idle; loops needs at least clips.Length entries. Either way volume
	/// is 1, so the clamp leaves Settings.MusicVolume.
	/// </summary>
	public static void SetUpTrack(AudioClip[] clips, bool[] loops)
	{
		AudioManager manager = GetAudioManager();
		manager.m_trackIndex = 0;
		manager.m_trackList = new AudioSource[clips.Length];
		for (int i = 0; i < clips.Length; i++)
        {
			AudioSource audio = manager.GetIdleAudio();
			if (audio == null) {
				audio = new GameObject("sound_pool").AddComponent<AudioSource>();
				audio.transform.parent = manager.transform;
			}
            manager.AudioChannels.Remove(audio);
			audio.clip = clips[i];
			audio.loop = loops[i];
			audio.volume = Mathf.Clamp(audio.volume, 0, Settings.MusicVolume);
			// Taking it off the effect list keeps SetFXVolume and the time-scale pitch update away
			// from this music source.
			if(manager.m_audioPlay.Contains(audio)) {
				manager.m_audioPlay.Remove(audio);
			}
			manager.m_trackList[i] = audio;
		}
		// Starts track 0, so clips must hold at least one clip or the index is out of range.
		SetTrackPlay();
	}

	public static void SetTrackPlay()
	{
		// Plays the entry at m_trackIndex; m_trackList must already be filled by SetUpTrack.
		GetAudioManager().m_trackList[GetAudioManager().m_trackIndex].Play();
	}

	public static AudioSource SetAudioPlay(GameObject go, AudioClip clip, float volume = 1, bool loop = false, float pitch = 1, bool pitchcontrolledbytime = false, bool pitchvariance = false) 
	{
		AudioManager manager = GetAudioManager();
		if(manager != null) {
			AudioSource audio = manager.GetIdleAudio();
			if(audio != null) { 
				if(go != null) {
					Vector3 pos = go.transform.position;
					audio.gameObject.transform.position = pos;
					// Unparented so the sound stays at the copied position rather than moving with
					// the manager.
					audio.gameObject.transform.parent = null;
				}
				else {
					// With no object the sound plays at the main camera; with no main camera
					// nothing plays and the channel stays idle.
					if(Camera.mainCamera == null) {
						return null;
					}
					audio.gameObject.transform.position = Camera.mainCamera.transform.position;
					audio.gameObject.transform.parent = null;
				}
                audio.volume = Mathf.Clamp(volume, 0, Settings.SFXVolume);
				audio.clip = clip;
				audio.loop = loop;
				audio.Play();
				// Pitch is set only at normal time scale; otherwise it keeps the 1 from
				// GetIdleAudio until TimePitchVariance sets it.
				if(Time.timeScale == 1) {
					if(pitchvariance) {
						// Random.Range accepts the bounds in either order, so this yields a pitch
						// between 0.8 and 1.2.
						audio.pitch = UnityEngine.Random.Range(1.2f, 0.8f);
					}
					else {
						audio.pitch = pitch;
					}
				}
				manager.m_audioPlay.Add(audio);
				return audio;
			}
		}
		return null;
	}

	public static void StopTrackPlay(bool clear = false)
	{
		AudioManager manager = GetAudioManager();
		if(manager.m_trackList != null) {
			for(int i = 0; i < manager.m_trackList.Length; i ++) {
				manager.m_trackList[i].Stop();
			}
			if(clear) {
				// The empty array passes Update's length check untouched; the stopped sources are
				// not returned to AudioChannels.
				manager.m_trackList = new AudioSource[]{};
			}
		}
	}

	public static void StopAudioPlay()
	{
        // Resets the time scale, then rebuilds the pool from every AudioSource found in the scene,
        // music sources included, each stopped, emptied, reset and parented under the manager.
        Time.timeScale = 1;
		AudioManager manager = GetAudioManager();
        manager.AudioChannels.Clear();
        manager.m_audioPlay.Clear();
        foreach (AudioSource audio in FindSceneObjectsOfType(typeof(AudioSource)))
        {
            audio.Stop();
            audio.clip = null;
            audio.pitch = 1;
            audio.volume = 1;
            audio.playOnAwake = false;
            audio.transform.parent = manager.transform;
            manager.AudioChannels.Add(audio);
        }
    }

	private void TimePitchVariance(AudioSource source)
	{
		if(Time.timeScale < 1) {
			// Slowed time lowers pitch to match but never below 0.5: a timeScale of 0.3 gives 0.5,
			// and 0.7 gives 0.7.
			source.pitch = Mathf.Clamp( Time.timeScale, 0.5f, 1);
		}
		else {
			source.pitch = 1;
		}
	}

    /// <summary>
    /// Returns the first channel not playing, with pitch and volume reset to 1, or null when every
    /// channel is playing.
    /// </summary>
    private AudioSource GetIdleAudio()
    {
		AudioSource output = null;
        for (int i = 0; i < AudioChannels.Count; ++i)
        {
            if (!AudioChannels[i].isPlaying)
            {
                output = AudioChannels[i];
				output.pitch = 1;
				output.volume = 1;
				output.playOnAwake = false;
                break;
            }

        }
        return output;
    }

	public static AudioManager GetAudioManager() {
		if(s_AudioManager == null) {
			// Takes the first manager found in the scene, or creates one on a new object when
			// there is none.
			if(FindSceneObjectsOfType(typeof(AudioManager)).Length == 0) {
				s_AudioManager = new GameObject("AudioManager").AddComponent<AudioManager>();
			}
			else {
				s_AudioManager = FindSceneObjectsOfType(typeof(AudioManager))[0] as AudioManager;
			}
		}
		return s_AudioManager;
	}

	public static void TrackListNextTrack()
	{
		AudioManager manager = GetAudioManager();
		int index = manager.m_trackIndex;
		// The clamp stops at the last track: with 3 tracks, index 2 becomes clamp(3, 0, 2) = 2, so
		// the branch below is skipped.
		manager.m_trackIndex = Mathf.Clamp(index+1, 0, manager.m_trackList.Length-1);
		if(manager.m_trackIndex != index)
		{
			AudioManager.StopTrackPlay();
			AudioManager.SetTrackPlay();
		}
		
	}

	void OnDestroy()
	{
		s_AudioManager = null;
	}
	
	void OnApplicationFocus(bool focus)
	{
		// Regaining focus unpauses all audio and sets the global listener volume back to 1.
		if(focus) {
			AudioListener.pause = false;
			AudioListener.volume = 1;
		}
	}

	IEnumerator ResetSpeakerMode()
	{
		// Waits for the end of the frame, then sets the speaker mode to Raw and afterwards back to
		// Stereo.
		yield return new WaitForEndOfFrame();
		Thread.Sleep(0);
		AudioSettings.speakerMode = AudioSpeakerMode.Raw;
		Thread.Sleep(0);
		AudioSettings.speakerMode = AudioSpeakerMode.Stereo;
	}
}
