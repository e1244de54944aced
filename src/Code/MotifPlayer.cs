/*
 * Plays a randomly picked motif clip through an audio source on the music mixer group at random
 * intervals. Awake sets the first delay, Update counts it down each frame, and every expiry plays
 * a clip and draws a new delay.
 */
using UnityEngine;

public class MotifPlayer : MonoBehaviour 
{
	public AudioClip[] SFXMofits;

	AudioSource SFXPlayer;	
	float Timer;
	public float TimeBetweenMofits = 12;
	public float RandomTimeBetweenMofits = 10;
	public float Volume = 0.65f;

	// Use this for initialization
	void Awake () 
	{
		Timer = GetRandomTime();

		SFXPlayer = HelperFunctions.CreateAudioSource( gameObject, HelperFunctions.MixerGroup.AudioGroup_Music );
		SFXPlayer.volume = Volume;
	}

	float GetRandomTime()
	{
		// With the defaults 12 and 10, the delay falls between 12 and 22 seconds.
		return TimeBetweenMofits + ( Random.value * RandomTimeBetweenMofits );
	}

	// Update is called once per frame
	void Update () 
	{
		Timer -= Time.deltaTime;
		if ( Timer <= 0 )
		{
			ForcePlayMotif( Volume );
			Timer = GetRandomTime();
		}
	}

	public void ForcePlayMotif( float vol )
	{
		int index = Random.Range( 0, SFXMofits.Length );
		SFXPlayer.clip = SFXMofits[ index ];
		SFXPlayer.volume = vol;
		SFXPlayer.Play();
	}
}
