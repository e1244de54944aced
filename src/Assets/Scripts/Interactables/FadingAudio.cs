/*
 * Fades a sound effect in and out by moving its volume toward a target each frame. PlaySound and
 * StopSound only set the target; Update starts or unpauses the source when fading up, and pauses
 * or stops it once the volume reaches zero. Looping clips are started and then paused in Start so
 * later fades resume them from where they stopped.
 */
using UnityEngine;

public class FadingAudio : MonoBehaviour {

	public float FadeInScalar = 2;
	public float FadeOutScalar = 2.5f;

	public bool Looping = true;

	public AudioClip TheAudioClip;

	AudioSource TheAudioSource;

	private float CurrentVolume;
	private float TargetVolume = 1;

	private bool PlayingClip;

	public void PlaySound()
	{
		TargetVolume = 1;
	}

	public void StopSound()
	{
		TargetVolume = 0;
	}

	// Use this for initialization
	void Start () 
	{  
		TheAudioSource = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);

		TheAudioSource.clip = TheAudioClip;

		if(Looping)
		{
			TheAudioSource.Play();
			TheAudioSource.Pause();
			TheAudioSource.loop = true;
		}

		CurrentVolume = 0;
		TargetVolume = 0;
	}
	
	// Update is called once per frame
	void Update () {
		//if we need to fade
		if(CurrentVolume != TargetVolume)
		{
			if(TargetVolume > CurrentVolume)
			{
				if(!PlayingClip)
				{
					if(Looping)
					{
						TheAudioSource.UnPause();
					}
					else
					{
						TheAudioSource.Play();
					}

					PlayingClip = true;
				}

				// A full fade from silence takes 1/FadeInScalar seconds, e.g. 0.5 s at the default
				// 2; fading out from full takes 0.4 s at 2.5.
				CurrentVolume += Time.deltaTime * FadeInScalar;
				TheAudioSource.volume = CurrentVolume;

				if(CurrentVolume >= TargetVolume)
				{
					CurrentVolume = TargetVolume;
					TheAudioSource.volume = TargetVolume;
				}
			}
			else
			{
				CurrentVolume -= Time.deltaTime * FadeOutScalar;
				TheAudioSource.volume = CurrentVolume;
				
				if(CurrentVolume <= TargetVolume)
				{
					CurrentVolume = TargetVolume;
					TheAudioSource.volume = TargetVolume;

					//also stop sound if it shouldnt be playing
					if(Looping)
					{
						TheAudioSource.Pause();
					}
					else
					{
						TheAudioSource.Stop();
					}

					PlayingClip = false;
				}
			}
		}
	}
}
