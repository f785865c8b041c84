/*
 * Plays game sound effects through four shared AudioSources via static methods that reach one
 * instance set in Awake, so Awake must run before any call. Each method picks a clip (fixed,
 * random, or cycling by a counter) and its VolumeSettings, then plays it at once or after a delay
 * through a coroutine; both paths check the enable flag, which is seeded from Settings and changed
 * by ToggleSounds. The turned-on sounds start two looping sources at zero volume and fade them in
 * with an iTween value tween, and Stop fades them out and stops them.
 */
using UnityEngine;
using System.Collections;

public class Sounds : MonoBehaviour 
{
	public static Sounds		instance;
	
	// triggered by game play events
	public AudioClip			noSound;
	public VolumeSettings		noSoundSettings;
	public AudioClip			buttonClick;
	public VolumeSettings		buttonClickSettings;
	public AudioClip			moveClick;
	public VolumeSettings		moveClickSettings;
	public AudioClip			plug;
	public VolumeSettings		plugSettings;
	public AudioClip[]			coinPlug;
	public VolumeSettings		coinPlugSettings;
	public AudioClip			miss;
	public VolumeSettings		missSettings;
	public AudioClip[]			turnOnLoop;
	public VolumeSettings		turnOnLoopSettings;
	public AudioClip[]			turnOnAmbient;
	public VolumeSettings		turnOnAmbientSettings;
	public AudioClip[]			turnOnSingle;
	public VolumeSettings		turnOnSingleSettings;
	public AudioClip			doorOpen;
	public VolumeSettings		doorOpenSettings;
	public AudioClip			boxOpen;
	public VolumeSettings		boxOpenSettings;
	public AudioClip			boxMove;
	public VolumeSettings		boxMoveSettings;
	public AudioClip[]			boxPulse;
	public VolumeSettings		boxPulseSettings;

	public AudioClip			plugMovement;
	public VolumeSettings		plugMovementSettings;

	public AudioClip[]			title;
	public VolumeSettings		titleSettings;

	public AudioClip			openingNote;
	public VolumeSettings		openingNoteSettings;

	public AudioClip			forkRestart;
	public VolumeSettings		forkRestartSettings;

	public float doorOpenDelay   = 0.3f;
	public float boxMoveDelay    = 0.7f;
	public float titleDelay      = 0.8f;

	public AudioSource   src1;
	public AudioSource   src2;
	public AudioSource   src3;
	public AudioSource   src4;

	bool enableSounds;

	int curTurnOnID = 0;
	int curBoxPulseID;

	public float turnOnLoopFadeIn = 1f;
	public float turnOnLoopFadeOut = 1f;
	public iTween.EaseType   turnOnLoopFadeInEase   = iTween.EaseType.linear;
	public iTween.EaseType   turnOnLoopFadeOutEase  = iTween.EaseType.linear;

	/// <summary>
	/// Target volumes for the looping sources, saved in PlayTurnedOn and scaled by the fade value
	/// in OnValueUpdate.
	/// </summary>
	float volume1;
	float volume2;
	float volume3;
	float volume4;

	void Awake()
	{
		instance = this;
		enableSounds = Settings.soundsEnabled;
	}
		
	/// <summary>
	/// Reassigns clip, loop, volume and pitch on the given source and restarts it, so a new sound
	/// on a busy source cuts off the one already playing there.
	/// </summary>
	static void Play(AudioSource src, AudioClip clip, bool loop, float volume, float pitch)
	{
		if (!instance.enableSounds)
		{
			return;
		}
		
		src.clip   = clip;
		src.loop   = loop;
		src.volume = volume;
		src.pitch  = pitch;
		src.Play();
	}

	/// <summary>
	/// The coroutine runs on this instance, so deactivating or destroying its GameObject drops any
	/// sounds still waiting.
	/// </summary>
	public void PlayDelayed(AudioSource src, AudioClip clip, bool loop, float delay, float volume, float pitch)
	{
		StartCoroutine(PlayDelayedImpl(src, clip, loop, delay, volume, pitch));
	}
	
	public IEnumerator PlayDelayedImpl(AudioSource src, AudioClip clip, bool loop, float delay, float volume, float pitch)
	{
		yield return new WaitForSeconds(delay);

		// The flag is checked after the wait, so a delayed sound is skipped if sounds were turned
		// off meanwhile.
		if (instance.enableSounds)
		{
			src.clip   = clip;
			src.loop   = loop;
			src.volume = volume;
			src.pitch  = pitch;
			src.Play();
		}
	}
	
	public static void PlayNoSound()
	{
		Play(instance.src1, instance.noSound, false, instance.noSoundSettings.volume, instance.noSoundSettings.pitch);
	}

	public static void PlayButtonClick()
	{
		Play(instance.src1, instance.buttonClick, false, instance.buttonClickSettings.volume, instance.buttonClickSettings.pitch);
	}
	
	public static void PlayMoveClick()
	{
		Play(instance.src1, instance.moveClick, false, instance.moveClickSettings.volume, instance.moveClickSettings.pitch);
	}

	public static void PlayNote()
	{
		Play(instance.src1, instance.openingNote, false, instance.openingNoteSettings.volume, instance.openingNoteSettings.pitch);
	}

	public static void PlayForkRestart()
	{
		Play(instance.src4, instance.forkRestart, false, instance.forkRestartSettings.volume, instance.forkRestartSettings.pitch);
	}

	public static void PlayTitle()
	{
		// Int Random.Range excludes its upper bound, so any index from 0 to Length-1 can be
		// picked; an empty title array throws here.
		instance.PlayDelayed(instance.src1, instance.title[Random.Range(0, instance.title.Length)], false, instance.titleDelay, instance.titleSettings.volume, instance.titleSettings.pitch);
	}

	public static void StopTitle()
	{
		// Stops whatever src1 is playing, not only the title; a title still in its delay coroutine
		// will start afterwards.
		instance.src1.Stop();
	}
	
	public static void PlayDoorOpen()
	{
		instance.PlayDelayed(instance.src4, instance.doorOpen, false, instance.doorOpenDelay, instance.doorOpenSettings.volume, instance.doorOpenSettings.pitch);
	}
	
	public static void PlayBoxOpen()
	{
		Play(instance.src1, instance.boxOpen, false, instance.boxOpenSettings.volume, instance.boxOpenSettings.pitch);
	}
	
	public static void PlayBoxMove()
	{
		instance.PlayDelayed(instance.src1, instance.boxMove, false, instance.boxMoveDelay, instance.boxMoveSettings.volume, instance.boxMoveSettings.pitch);
	}
	
	public static void PlayBoxPulse()
	{
		// The counter is incremented before use, so with 3 clips the calls play index 1, 2, 0, 1
		// and so on.
		++instance.curBoxPulseID;
		Play(instance.src4, instance.boxPulse[instance.curBoxPulseID % instance.boxPulse.Length], false, instance.boxPulseSettings.volume, instance.boxPulseSettings.pitch);
	}

	public static void PlayPlugMove()
	{
		Play(instance.src1, instance.plugMovement, false, instance.plugMovementSettings.volume, instance.plugMovementSettings.pitch);
	}

	public static void PlayPlug(bool coin, float pitch, bool delayed = false, float delay = 1f)
	{
		if (coin)
		{
			if (delayed)
			{
				instance.PlayDelayed(instance.src1, instance.coinPlug[Random.Range(0, instance.coinPlug.Length)], false, delay, instance.coinPlugSettings.volume, instance.coinPlugSettings.pitch);
				return;
			}

			Play(instance.src1, instance.coinPlug[Random.Range(0, instance.coinPlug.Length)], false, instance.coinPlugSettings.volume, instance.coinPlugSettings.pitch);
			return;
		}

		// Non-coin plugs scale the configured pitch by the argument, e.g. 1.0 times 1.2 gives 1.2;
		// coin plugs ignore pitch, and delayed and delay only apply to coins.
		Play(instance.src1, instance.plug, false, instance.plugSettings.volume, instance.plugSettings.pitch*pitch);
	}
	
	public static void PlayMissed()
	{
		Play(instance.src1, instance.miss, false, instance.missSettings.volume, instance.missSettings.pitch);
	}
	
	public static void PlayTurnedOn()
	{
		// One counter indexes the single, loop and ambient arrays; with lengths 2 and 3 the
		// pairing of loop and ambient clips shifts on each call.
		++instance.curTurnOnID;
		Play(instance.src1, instance.turnOnSingle[instance.curTurnOnID % instance.turnOnSingle.Length], false, instance.turnOnSingleSettings.volume, instance.turnOnSingleSettings.pitch);
		
		iTween.ValueTo(instance.gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", instance.turnOnLoopFadeIn, "easetype", instance.turnOnLoopFadeInEase, "onupdate", "OnValueUpdate"));
		
		// Picks one of three ambient pitch multipliers, e.g. a settings pitch of 1.0 times 0.9
		// gives 0.9.
		float[] pitch = new float[3] {1f, 0.9f, 0.8f};
		float randomPitch = pitch[Random.Range(0, pitch.Length)];
		
		Play(instance.src2, instance.turnOnLoop[instance.curTurnOnID % instance.turnOnLoop.Length], true, instance.turnOnLoopSettings.volume, instance.turnOnLoopSettings.pitch);
		Play(instance.src3, instance.turnOnAmbient[instance.curTurnOnID % instance.turnOnAmbient.Length], true, instance.turnOnAmbientSettings.volume, instance.turnOnAmbientSettings.pitch*randomPitch);
		
		// Saved before the volumes are zeroed so the fade can scale back up to them.
		instance.volume2 = instance.turnOnLoopSettings.volume;
		instance.volume3 = instance.turnOnAmbientSettings.volume;
		
		// Zeroing right after Play keeps the loops silent until the fade-in raises them; if sounds
		// are disabled, Play did nothing and only the volumes change.
		instance.src2.volume = 0f;
		instance.src3.volume = 0f;
	}
	
	public static bool IsEnabled()
	{
		return instance.enableSounds;
	}

	public static void ToggleSounds(bool val)
	{
		// Also writes the choice to Settings; sounds already playing are not stopped.
		instance.enableSounds = val;
		Settings.soundsEnabled = val;
	}
	
	public static void Stop()
	{
		// The fade always runs from 1 to 0, whatever the current fade-in level.
		iTween.ValueTo(instance.gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", instance.turnOnLoopFadeOut, "easetype", instance.turnOnLoopFadeOutEase, "onupdate", "OnValueUpdate", "oncomplete", "OnFadeOut"));
	}
	
	public void OnValueUpdate(float value)
	{
		// The value is the tween's 0 to 1 progress; e.g. 0.5 with a saved loop volume of 0.8 gives
		// 0.4.
		instance.src2.volume = value * volume2;
		instance.src3.volume = value * volume3;
	}
	
	public void OnFadeOut()
	{
		// Runs only after the fade-out completes, so the loops keep playing quietly until then.
		instance.src2.Stop();
		instance.src3.Stop();
	}
}
