// Stand-in for Unity's audio (UnityEngine: AudioClip, AudioSource, AudioListener; UnityEngine.Audio: AudioMixer, AudioMixerGroup): playing state kept, nothing heard
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public AudioClip( string name ) { this.name = name; }
	}

	public class AudioSource : Behaviour
	{
		bool Playing;
		bool Paused;

		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool ignoreListenerPause;
		public Audio.AudioMixerGroup outputAudioMixerGroup;

		public bool isPlaying { get { return Playing && !Paused; } }

		public void Play() { Playing = true; Paused = false; }
		/// <summary>
		/// This ignores the delay and starts now, unlike Unity.
		/// </summary>
		public void PlayDelayed( float delay ) { Play(); }
		/// <summary>
		/// isPlaying then stays true until Stop, not just until the clip ends as in Unity.
		/// </summary>
		public void PlayOneShot( AudioClip oneShot ) { if ( oneShot != null ) Play(); }
		public void Stop() { Playing = false; Paused = false; }
		public void Pause() { Paused = true; }
		public void UnPause() { Paused = false; }
	}

	public static class AudioListener
	{
		public static bool pause { get; set; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		Dictionary<string, float> Values = new Dictionary<string, float>();

		public bool SetFloat( string name, float value ) { Values[name] = value; return true; }

		// False for a name never set
		public bool GetFloat( string name, out float value ) { return Values.TryGetValue( name, out value ); }
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixerGroup( string name ) { this.name = name; }
	}
}
