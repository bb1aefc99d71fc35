/*
 * Plays background music, stingers and sound effects, and keeps the music mute setting in
 * PlayerPrefs. AudioEffect holds a set of clips and picks one on each Play, then routes it through
 * the AudioManager singleton to its sfx or stinger source. AudioManager switches music by starting
 * an AudioSource and moving the mixer to a matching snapshot. In Awake it builds a name-to-effect
 * table by reflection, so effects can be played by field name. Volume changes made through that
 * table stay on the shared AudioEffect instance until they are changed again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class AudioEffect
{
	/// <summary>
	/// Random picks any clip each time; Sequence steps through the clips in order and wraps around.
	/// </summary>
	public enum PlayType { Random, Sequence }
	public enum SourceType { Sfx, Stinger }

	public PlayType playType;
	public SourceType sourceType;
	public AudioClip[] clips;
	[Range(0f, 1f)]
	public float volume = 1f;
	
	/// <summary>
	/// Next position for Sequence play; private and not serialized, so it starts at 0 on each load.
	/// </summary>
	private int index;
	
	public void Play()
	{
		if (clips == null || clips.Length == 0)
		{
			Debug.LogWarning("AudioEffect not assigned in AudioManager.");
			return;
		}

		AudioClip clip;
		// A single clip is used directly whatever playType says. Sequence with three clips plays
		// 0, 1, 2, 0...; Random uses the int Range, whose upper bound is exclusive, so every index
		// can come up.
		if (clips.Length == 1)
		{
			clip = clips[0];
		}
		else if (playType == PlayType.Sequence)
		{
			clip = clips[index];
			index = (index + 1) % clips.Length;
		}
		else
		{
			clip = clips[UnityEngine.Random.Range(0, clips.Length)];
		}

		// A null slot in clips is skipped silently; in Sequence mode the index has still moved on.
		if (clip != null)
		{
			if (sourceType == SourceType.Sfx)
			{
				SingletonPersistent<AudioManager>.Instance.PlaySoundEffect(clip, volume);
			}
			else if (sourceType == SourceType.Stinger)
			{
				SingletonPersistent<AudioManager>.Instance.PlayStinger(clip, volume);
			}
		}
	}
}

public class AudioManager : SingletonPersistent<AudioManager>
{
	[SerializeField] public AudioSource bgmMain, bgmBattle, bgmIntro, bgmQuest, bgmPlayerMatching, stingSource, sfxSource;
	[SerializeField] public UnityEngine.Audio.AudioMixer audioMixer;
	[SerializeField] public UnityEngine.Audio.AudioMixerSnapshot audioSnapshotMain, audioSnapshotBattle, audioSnapshotIntro, 
	audioSnapshotQuest, audioSnapshotPlayerMatching, audioSnapshotBattleResult;
	
	[Header("Stingers")]
	public AudioEffect soulCardSting;
	public AudioEffect questKeySting;
	public AudioEffect pvpWinSting;
	public AudioEffect pvpLoseSting;
	
	[Header("Battle")]
	public AudioEffect cardsAppearing;
	public AudioEffect questBattleButton;
	public AudioEffect cardKilled;
	public AudioEffect pathCleared;
	public AudioEffect winBattleKeyRevealed;
	public AudioEffect eventBattleWin;
	public AudioEffect loseBattle;
	public AudioEffect pointsParticle;
	public AudioEffect candyParticle;
	public AudioEffect playerLevelUp;
	
	[Header("Projectiles")]
	public AudioEffect[] factionProjectileFire;
	public AudioEffect[] factionProjectileHit;
	public AudioEffect soulCardProjectileFire;
	public AudioEffect soulCardProjectileHit;
	public AudioEffect creatureProjectileFire;
	public AudioEffect creatureProjectileHit;
	
	[Header("Abilities")]
	public AudioEffect buffsCasted;
	public AudioEffect buffsHit;
	public AudioEffect hexesCasted;
	public AudioEffect hexesHit;
	
	[Header("UI")]
	public AudioEffect menuButtonPressed;
	public AudioEffect submenuButtonPressed;
	public AudioEffect purchaseButtonPressed;
	public AudioEffect nextButtonPressed;
	public AudioEffect backButtonPressed;
	public AudioEffect creatureKeySelected;
	public AudioEffect genericConfirm;
	public AudioEffect genericDeny;
	public AudioEffect candyGained;
	public AudioEffect fishHeadsGained;
	public AudioEffect cardPackOpening;
	public AudioEffect cardPackCardReveal;
	public AudioEffect cardEnhanced;
	public AudioEffect cardCombined;
	public AudioEffect deckPickUpCard;
	public AudioEffect deckPlaceCard;
	public AudioEffect bigCardSwipe;
	
	/// <summary>
	/// Seconds each snapshot transition takes.
	/// </summary>
	public float transitionTime = 1.3f;
	/// <summary>
	/// Starts true and is settled in Start from the saved setting.
	/// </summary>
	public bool isMute = true;

	/// <summary>
	/// Keys are field names compared ordinally, so lookups are case-sensitive: "cardKilled"
	/// matches, "CardKilled" does not.
	/// </summary>
	private Dictionary<string, AudioEffect> effectLookup = 
		new Dictionary<string, AudioEffect>(StringComparer.Ordinal);

	void Awake ()
	{
		// Cache all AudioEffect fields for quick lookup.
		var fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
		for (int i = 0; i < fields.Length; i++)
		{
			// Only fields of exact type AudioEffect are registered, so the AudioEffect[]
			// projectile fields cannot be played by name. The stored values are the same instances
			// as the fields, so volume edits through the table change the fields too.
			if (fields[i].FieldType == typeof(AudioEffect))
			{
				effectLookup.Add(fields[i].Name, (AudioEffect)fields[i].GetValue(this));
			}
		}
		
		DontDestroyOnLoad(gameObject);
	}

	void Start ()
	{
		// Music defaults to on (1) when nothing is saved; an unmuted start only clears the flag
		// and leaves the mixer as it is.
		int toggleMusic = PlayerPrefs.GetInt ("music", 1);
		if (toggleMusic == 0)
		{
			ToggleMusicMute (true);
		}
		else
		{
			isMute = false;
		}
	}

	public void BeginBattleMusic()
	{
		// In tutorial scenes this and most other music and stinger calls return early;
		// BeginIntroMusic has no such check.
		if (GameManager.Instance.IsTutorialScene)
		{
			return;
		}

		// Battle and player-matching music always restart their source; the other Begin methods
		// restart only on request and otherwise just crossfade the snapshot.
		bgmBattle.Play ();
		audioSnapshotBattle.TransitionTo(transitionTime);
	}

	public void BeginMainMusic(bool restartMusic = false)
	{
		if (GameManager.Instance.IsTutorialScene)
		{
			return;
		}

		if (restartMusic)
		{
			bgmMain.Play ();
		}
		
		audioSnapshotMain.TransitionTo(transitionTime);
	}
	
	public void BeginIntroMusic(bool restartMusic = false)
	{
		if(restartMusic)
		{
			bgmIntro.Play ();
		}
		
		audioSnapshotIntro.TransitionTo(transitionTime);
	}
	
	public void BeginQuestingMusic(bool restartMusic = false)
	{
		if (GameManager.Instance.IsTutorialScene)
		{
			return;
		}

		if (restartMusic)
		{
			bgmQuest.Play ();
		}
		
		audioSnapshotQuest.TransitionTo(transitionTime);
	}

	public void BeginPlayerMatchingMusic()
	{
		if (GameManager.Instance.IsTutorialScene)
		{
			return;
		}

		bgmPlayerMatching.Play ();
		audioSnapshotPlayerMatching.TransitionTo(transitionTime);
	}

	public void PlayPVPWinSting()
	{
		if (GameManager.Instance.IsTutorialScene)
		{
			return;
		}

		audioSnapshotBattleResult.TransitionTo (transitionTime);
		pvpWinSting.Play ();
	}
	
	public void PlayPVPLoseSting()
	{
		if (GameManager.Instance.IsTutorialScene)
		{
			return;
		}

		audioSnapshotBattleResult.TransitionTo (transitionTime);
		pvpLoseSting.Play ();
	}
	
	public void PlaySoundEffect (AudioClip sfx)
	{
		sfxSource.PlayOneShot (sfx);
	}

	public void PlaySoundEffect (AudioClip sfx, float volume)
	{
		sfxSource.PlayOneShot (sfx, volume);
	}

	public void PlayStinger (AudioClip sfx)
	{
		stingSource.PlayOneShot (sfx);
	}

	public void PlayStinger (AudioClip sfx, float volume)
	{
		stingSource.PlayOneShot (sfx, volume);
	}

	public void PlayAudioEffect(string name)
	{
		AudioEffect effect;
		if (effectLookup.TryGetValue(name, out effect))
		{
			effect.Play();
		}
		else
		{
			Debug.LogWarning("Could not find AudioEffect with name: "+name);
		}
	}

	/// <summary>
	/// The delay is counted down with scaled frame time, so it stalls while Time.timeScale is 0; a
	/// delay of 0 or less plays the effect during the StartCoroutine call.
	/// </summary>
	public void PlayDelayed(float delay, AudioEffect effect)
	{
		StartCoroutine(PlayDelayedRoutine(delay, effect));
	}

	IEnumerator PlayDelayedRoutine(float delay, AudioEffect effect)
	{
		while (delay > 0f)
		{
			delay -= Time.deltaTime;
			yield return null;
		}

		effect.Play();
	}

	public void ToggleMusic ()
	{
		ToggleMusicMute (!isMute);
	}

	public void ToggleMusicMute (bool mute)
	{
		// Saves 1 for music on and 0 for muted, the values Start reads back. Unmuting also sets
		// masterVolume back to 0 dB.
		isMute = mute;
		int toggleMusic = 0;
		if (isMute)
		{
			// -80 dB mutes the music group; sound effects keep their own volume.
			audioMixer.SetFloat("masterMusicVolume", -80f);
		}
		else
		{
			toggleMusic = 1;
			audioMixer.SetFloat("masterMusicVolume", 0f);
			audioMixer.SetFloat("masterVolume", 0f);
		}
		PlayerPrefs.SetInt ("music", toggleMusic);
		PlayerPrefs.Save ();
	}
	
	/// <summary>
	/// The value goes to the mixer unchanged, so callers pass decibels like the -80 and 0 used for
	/// music.
	/// </summary>
	public void SetSFXVolume (float dB)
	{
		audioMixer.SetFloat("masterSFXVolume", dB);
	}
	
	public void TutorialResetToNormalVolume()
	{
		// Undoes the lasting change PlayAudioEffectWithVolume leaves on these two win effects by
		// putting them back at full volume.
		AudioEffect clip;
		if (effectLookup.TryGetValue("winBattleKeyRevealed", out clip))
		{
			clip.volume = 1;
		}
			
		if (effectLookup.TryGetValue("eventBattleWin", out clip))
		{
			clip.volume = 1;
		}
	}

	public void PlayAudioEffectWithVolume(string name, float vol)
	{
		AudioEffect effect;
		if (effectLookup.TryGetValue(name, out effect))
		{
			// The new volume stays on the effect for every later Play, not just this one.
			effect.volume = vol;
			effect.Play();
		}
		else
		{
			Debug.LogWarning("Could not find AudioEffect with name: "+name);
		}
	}
}
