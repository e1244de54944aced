// Stand-in for Unity's animation components (UnityEngine: Animation, AnimationState, AnimationClip, Animator): states advance in time, no pose is sampled
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length = 1f;

		/// <summary>
		/// Unity's AnimationClip has no such constructor, and its length comes from its curves,
		/// which this stub does not hold.
		/// </summary>
		public AnimationClip( string name, float length )
		{
			this.name = name;
			this.length = length;
		}
	}

	public class AnimationState
	{
		internal bool Playing;

		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public float length { get { return clip.length; } }

		public float normalizedTime
		{
			get { return time / length; }
			set { time = value * length; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> States = new List<AnimationState>();

		public AnimationClip clip;
		public bool playAutomatically = true;

		public bool isPlaying { get { return States.Exists( s => s.Playing ); } }

		public void AddClip( AnimationClip clip, string newName )
		{
			States.Add( new AnimationState { clip = clip, name = newName } );
		}

		public AnimationState this[string name] { get { return States.Find( s => s.name == name ); } }

		public AnimationClip GetClip( string name )
		{
			AnimationState state = this[name];
			return state == null ? null : state.clip;
		}

		public bool Play() { return clip != null && Play( clip.name ); }

		// Plays from the state's current time, stopping the others
		public bool Play( string name )
		{
			AnimationState state = this[name];
			if ( state == null )
			{
				return false;
			}
			foreach ( AnimationState other in States )
			{
				other.Playing = false;
			}
			state.Playing = true;
			return true;
		}

		public bool IsPlaying( string name )
		{
			AnimationState state = this[name];
			return state != null && state.Playing;
		}

		public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }

		// Playing states move by speed and stop at either end, a forward play rewinding to the start; speed 0 holds them in place
		internal override void Tick( float deltaTime )
		{
			foreach ( AnimationState state in States )
			{
				if ( state.Playing && gameObject.activeInHierarchy )
				{
					state.time += state.speed * deltaTime;
					if ( state.time >= state.length && state.speed > 0 )
					{
						state.time = 0;
						state.Playing = false;
					}
					else if ( state.time <= 0 && state.speed < 0 )
					{
						state.time = 0;
						state.Playing = false;
					}
				}
			}
		}

		internal override void Cloned()
		{
			List<AnimationState> copies = new List<AnimationState>();
			foreach ( AnimationState state in States )
			{
				copies.Add( new AnimationState { clip = state.clip, name = state.name, time = state.time, speed = state.speed, Playing = state.Playing } );
			}
			States = copies;
		}
	}

	public class Animator : Behaviour
	{
		Dictionary<string, object> Parameters = new Dictionary<string, object>();

		public void SetFloat( string name, float value ) { Parameters[name] = value; }
		public void SetInteger( string name, int value ) { Parameters[name] = value; }
		public void SetBool( string name, bool value ) { Parameters[name] = value; }

		/// <summary>
		/// An unset name gives zero here with no warning, while Unity logs that the parameter does
		/// not exist.
		/// </summary>
		public float GetFloat( string name ) { object value; return Parameters.TryGetValue( name, out value ) ? (float)value : 0f; }
		public int GetInteger( string name ) { object value; return Parameters.TryGetValue( name, out value ) ? (int)value : 0; }
		public bool GetBool( string name ) { object value; return Parameters.TryGetValue( name, out value ) && (bool)value; }

		internal override void Cloned() { Parameters = new Dictionary<string, object>( Parameters ); }
	}
}
