/*
 * Plays one-shot interface sounds, chosen by enum, through a single audio source on the SFX mixer
 * group. Awake publishes the static instance and Start creates the source. Callers usually go
 * through the static PlayUIAudio, which does nothing while no instance exists.
 */
using UnityEngine;

public class UIAudioManager : MonoBehaviour 
{
	public enum UISound 
	{
		Soft,
		Hard,
		Back,
		Expand,
		Begin
	};

	public AudioClip SFXSoft;
	public AudioClip SFXHard;
	public AudioClip SFXBack;
	public AudioClip SFXExpand;
	public AudioClip SFXBegin;

	AudioSource Source;

	public static UIAudioManager instance { get; private set; }

	void Awake()
	{
		instance = this;
	}

	// Use this for initialization
	void Start () 
	{
		Source = HelperFunctions.CreateAudioSource( gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX );
		// This lets the sounds still play while AudioListener.pause is set.
		Source.ignoreListenerPause = true;
	}

	public static void PlayUIAudio( UISound soundID )
	{
		if ( instance )
		{
			instance.PlaySound( soundID );
		}
	}

	public void PlaySound( UISound soundID )
	{
		// The output group is reassigned from GameMaster on every play, so it follows whichever
		// group GameMaster holds at that moment.
		Source.outputAudioMixerGroup = GameMaster.instance.MixerSFXGroup;

		switch( soundID )
		{
			case UISound.Soft:
				Source.PlayOneShot( SFXSoft );
				break;

			case UISound.Hard:
				Source.PlayOneShot( SFXHard );
				break;

			case UISound.Back:
				Source.PlayOneShot( SFXBack );
				break;

			case UISound.Expand:
				Source.PlayOneShot( SFXExpand );
				break;

			case UISound.Begin:
				Source.PlayOneShot( SFXBegin );
				break;
		}
	}
}
