// Stand-in for Unity's object model (UnityEngine: Object, GameObject, Component, Behaviour, MonoBehaviour, coroutines)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string ObjectName = "";
		internal bool Destroyed;

		public virtual string name { get { return ObjectName; } set { ObjectName = value; } }

		public static implicit operator bool( Object obj ) { return !ReferenceEquals( obj, null ) && !obj.Destroyed; }

		public static bool operator ==( Object a, Object b )
		{
			bool aNull = !a, bNull = !b;
			if ( aNull || bNull )
			{
				return aNull && bNull;
			}
			return ReferenceEquals( a, b );
		}

		public static bool operator !=( Object a, Object b ) { return !( a == b ); }
		public override bool Equals( object other ) { return other is Object && this == (Object)other; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static Object Instantiate( Object original ) { return EngineHost.Clone( original ); }
		public static void Destroy( Object obj ) { EngineHost.QueueDestroy( obj ); }

		public static void DontDestroyOnLoad( Object obj )
		{
			GameObject go = obj as GameObject ?? ( obj as Component ).gameObject;
			go.transform.root.gameObject.KeepOnLoad = true;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> Components = new List<Component>();
		internal bool KeepOnLoad;
		bool ActiveSelf = true;

		public Transform transform { get; private set; }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool isStatic { get; set; }
		public bool activeSelf { get { return ActiveSelf; } }

		public bool activeInHierarchy
		{
			get { return ActiveSelf && !Destroyed && ( transform.parent == null || transform.parent.gameObject.activeInHierarchy ); }
		}

		public GameObject( string name )
		{
			this.name = name;
			transform = new Transform();
			transform.Attach( this );
			Components.Add( transform );
			EngineHost.Register( this );
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent( typeof( T ) ); }

		public Component AddComponent( Type type )
		{
			Component comp = (Component)Activator.CreateInstance( type, true );
			EngineHost.FillSerialisedDefaults( comp );
			comp.Attach( this );
			Components.Add( comp );
			EngineHost.Added( comp );
			return comp;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent( typeof( T ) ); }

		public Component GetComponent( Type type )
		{
			foreach ( Component comp in Components )
			{
				if ( type.IsInstanceOfType( comp ) && !comp.Destroyed )
				{
					return comp;
				}
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = GetComponentsInChildren<T>( false );
			return found.Length > 0 ? found[0] : default( T );
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>( false ); }

		public T[] GetComponentsInChildren<T>( bool includeInactive )
		{
			List<T> found = new List<T>();
			Collect( found, includeInactive );
			return found.ToArray();
		}

		void Collect<T>( List<T> found, bool includeInactive )
		{
			if ( !includeInactive && !activeInHierarchy )
			{
				return;
			}
			foreach ( Component comp in Components )
			{
				if ( comp is T && !comp.Destroyed )
				{
					found.Add( (T)(object)comp );
				}
			}
			foreach ( Transform child in transform )
			{
				child.gameObject.Collect( found, includeInactive );
			}
		}

		public void SetActive( bool value )
		{
			bool wasActive = activeInHierarchy;
			ActiveSelf = value;
			if ( !wasActive && activeInHierarchy )
			{
				EngineHost.Wake( this );
			}
		}

		// Calls the named method on every MonoBehaviour of this object, as a button or an animation event does
		public void SendMessage( string methodName, object value = null )
		{
			bool received = false;
			foreach ( Component comp in Components.ToArray() )
			{
				if ( comp is MonoBehaviour && !comp.Destroyed )
				{
					received |= EngineHost.Invoke( comp, methodName, value );
				}
			}
			// A message that no MonoBehaviour handles throws MissingMethodException in this stub,
			// unlike Unity, whose default SendMessage only logs an error.
			if ( !received )
			{
				throw new MissingMethodException( name, methodName );
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; private set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		internal void Attach( GameObject go ) { gameObject = go; }

		// Rebuilds state that is not plain fields after a clone
		internal virtual void Cloned() { }

		// Advances engine-side state once a frame, after Update and coroutines
		internal virtual void Tick( float deltaTime ) { }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent( Type type ) { return gameObject.GetComponent( type ); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
	}

	/// <summary>
	/// Behaviour has an empty body in this stub, with no enabled or isActiveAndEnabled, unlike
	/// Unity's Behaviour, which has both.
	/// </summary>
	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool Awoken;
		internal bool Started;

		public Coroutine StartCoroutine( IEnumerator routine ) { return EngineHost.StartCoroutine( this, routine ); }
		public void StopAllCoroutines() { EngineHost.StopCoroutines( this ); }
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour Owner;
		internal IEnumerator Routine;
		internal object Waiting;
		internal int YieldFrame;
		internal float ResumeTime;
	}

	public class WaitForSeconds
	{
		internal float Seconds;

		public WaitForSeconds( float seconds ) { Seconds = seconds; }
	}

	public sealed class ExecuteInEditMode : Attribute { }

	public sealed class MultilineAttribute : Attribute
	{
		public MultilineAttribute( int lines ) { }
	}
}
