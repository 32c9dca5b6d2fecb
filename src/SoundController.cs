/*
 * Plays effects on one source, using a Sounds value as the index into SoundClips so that effects
 * overlap. Music plays by index on another source, and each new track replaces the clip that was
 * playing.
 */
using UnityEngine;

public enum Sounds
{
	ON_ADDING_SHOW = 0,
	ON_BUTTON_CLICK = 1,
	ON_FRY_PAN = 3,
	ON_GAME_OVER_BAD = 4,
	ON_SHAKY_CLICK = 5,
	ON_GAME_OVER = 6,
	ON_HOHOTALE = 7
}

public class SoundController : MonoBehaviour
{
	public AudioClip[] SoundClips;	// Indexed by Sounds
	public AudioClip[] MusicClips;
	public AudioSource SoundSource;
	public AudioSource MusicSource;

	// Registered in Awake: Director.Start plays the music at once
	void Awake()
	{
		Controllers.soundController = this;
	}

	public void PlaySound(int _number)
	{
		SoundSource.PlayOneShot(SoundClips[_number]);
	}

	public void PlayMusic(int _number, bool _loop)
	{
		MusicSource.clip = MusicClips[_number];
		MusicSource.loop = _loop;
		MusicSource.Play();
	}
}
