using UnityEngine;

//Shared helpers for audio, scoring and time text

public class HelperFunctions
{
	public enum MixerGroup
	{
		AudioGroup_SFX,
		AudioGroup_Music
	}

	//Adds an audio source to the object, routed to the game's mixer group
	public static AudioSource CreateAudioSource( GameObject obj, MixerGroup group )
	{
		AudioSource source = obj.AddComponent<AudioSource>();
		if ( GameMaster.instance )
		{
			if ( group == MixerGroup.AudioGroup_Music )
			{
				source.outputAudioMixerGroup = GameMaster.instance.MixerMusicGroup;
			}
			else
			{
				source.outputAudioMixerGroup = GameMaster.instance.MixerSFXGroup;
			}
		}
		return source;
	}

	//Plays one of the clips, picked at random, as a one shot
	public static void PlayRandomSound( AudioSource source, AudioClip[] clips )
	{
		if ( clips.Length > 0 )
		{
			source.PlayOneShot( clips[ Random.Range( 0, clips.Length ) ] );
		}
	}

	//Full points for no time, falling to none at the max time
	public static int TimeToScore( float time, int maxTime, int maxPoints )
	{
		if ( time >= maxTime )
		{
			return 0;
		}
		return Mathf.FloorToInt( maxPoints * ( 1.0f - ( time / maxTime ) ) );
	}

	//Seconds as minutes:seconds
	public static string ComposeTimeString( float time )
	{
		int seconds = Mathf.FloorToInt( time );
		return ( seconds / 60 ) + ":" + ( seconds % 60 ).ToString( "00" );
	}
}
