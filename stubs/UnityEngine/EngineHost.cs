// Stand-in for the Unity engine's player loop and scene manager (UnityEngine, UnityEngine.SceneManagement), with the host's controls
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	// The host's side of the engine: scenes, frames, input and reset
	public static class EngineHost
	{
		/// <summary>
		/// Every frame lasts exactly this long, so each Step sets deltaTime to this times
		/// timeScale; Unity instead measures the real length of each frame.
		/// </summary>
		public const float FrameTime = 1f / 60f;

		static List<GameObject> Objects = new List<GameObject>();
		static List<Component> Components = new List<Component>();
		static List<Coroutine> Routines = new List<Coroutine>();
		static List<Object> PendingDestroy = new List<Object>();
		static List<KeyValuePair<string, Action>> Scenes = new List<KeyValuePair<string, Action>>();
		static List<GameObject> Built;
		static HashSet<(BoxCollider, BoxCollider)> Overlaps = new HashSet<(BoxCollider, BoxCollider)>();
		static Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
		static int PendingScene = -1;
		static Touch? Finger;
		internal static int Frame;
		internal static int ActiveScene = -1;
		internal static List<Touch> FrameTouches = new List<Touch>();
		internal static HashSet<KeyCode> FrameKeys = new HashSet<KeyCode>();
		internal static event Action OnReset;

		// Registers a scene in build order: its index is the order of registration
		public static void RegisterScene( string name, Action build ) { Scenes.Add( new KeyValuePair<string, Action>( name, build ) ); }

		// Builds objects the way a scene holds them: Awake once the whole set is there
		public static void Build( Action build )
		{
			List<GameObject> outer = Built;
			Built = new List<GameObject>();
			build();
			List<GameObject> made = Built;
			Built = outer;
			if ( Built == null )
			{
				foreach ( GameObject go in made )
				{
					Wake( go );
				}
			}
			else
			{
				Built.AddRange( made );
			}
		}

		// The first live object of that name, active ones first
		public static GameObject Find( string name )
		{
			GameObject found = Objects.Find( go => go.name == name && go.activeInHierarchy );
			return found ?? Objects.Find( go => go.name == name );
		}

		// Where PlayerPrefs are saved and read back from
		public static string PlayerPrefsPath
		{
			get { return PlayerPrefs.Path; }
			set { PlayerPrefs.Path = value; }
		}

		// The application quits: OnApplicationQuit on every live MonoBehaviour, then PlayerPrefs are saved
		public static void Quit()
		{
			foreach ( MonoBehaviour mb in Live() )
			{
				Invoke( mb, "OnApplicationQuit", null );
			}
			PlayerPrefs.Save();
		}

		// One finger: down, drag and up, held between frames
		public static void TouchDown( Vector2 position ) { Finger = new Touch { position = position, phase = TouchPhase.Began }; }
		public static void TouchMove( Vector2 position ) { Finger = new Touch { position = position, phase = TouchPhase.Moved }; }
		public static void TouchUp() { if ( Finger.HasValue ) Finger = new Touch { position = Finger.Value.position, phase = TouchPhase.Ended }; }
		public static void PressKey( KeyCode key ) { FrameKeys.Add( key ); }

		public static void Run( float seconds )
		{
			int frames = (int)Math.Round( seconds / FrameTime );
			for ( int i = 0; i < frames; i++ )
			{
				Step();
			}
		}

		public static void Step()
		{
			if ( PendingScene >= 0 )
			{
				LoadPending();
			}
			Frame++;
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			// realtimeSinceStartup grows by the fixed frame length on each Step, not by wall-clock
			// time as in Unity, though like Unity it ignores timeScale.
			Time.realtimeSinceStartup += FrameTime;
			FrameTouches.Clear();
			if ( Finger.HasValue )
			{
				FrameTouches.Add( Finger.Value );
				Finger = Finger.Value.phase == TouchPhase.Ended ? (Touch?)null : new Touch { position = Finger.Value.position, phase = TouchPhase.Stationary };
			}

			List<MonoBehaviour> live = Live();
			foreach ( MonoBehaviour mb in live )
			{
				if ( !mb.Started && Runs( mb ) )
				{
					mb.Started = true;
					Invoke( mb, "Start", null );
				}
			}
			foreach ( MonoBehaviour mb in live )
			{
				if ( mb.Started && Runs( mb ) )
				{
					Invoke( mb, "Update", null );
				}
			}
			RunCoroutines();
			foreach ( Component comp in Components.ToArray() )
			{
				if ( !comp.Destroyed )
				{
					comp.Tick( Time.deltaTime );
				}
			}
			// Only BoxCollider pairs with a trigger on either side get OnTriggerEnter, once when
			// they begin to overlap, and no Rigidbody is needed; Unity also needs a Rigidbody on
			// one side and sends OnTriggerStay and OnTriggerExit, which this stub never calls.
			CheckTriggers();
			FrameKeys.Clear();
			DestroyPending();
		}

		// Clears every object, scene, input, time and saved preference held in memory
		public static void Reset()
		{
			foreach ( GameObject go in Objects.ToArray() )
			{
				MarkDestroyed( go );
			}
			Objects.Clear();
			Components.Clear();
			Routines.Clear();
			PendingDestroy.Clear();
			Scenes.Clear();
			Overlaps.Clear();
			Built = null;
			PendingScene = -1;
			ActiveScene = -1;
			Frame = 0;
			Finger = null;
			FrameTouches.Clear();
			FrameKeys.Clear();
			Time.timeScale = 1f;
			Time.deltaTime = 0f;
			Time.time = 0f;
			Time.realtimeSinceStartup = 0f;
			AudioListener.pause = false;
			if ( OnReset != null )
			{
				OnReset();
			}
		}

		internal static void Load( int index ) { PendingScene = index; }

		internal static int SceneIndex( string name )
		{
			for ( int i = 0; i < Scenes.Count; i++ )
			{
				if ( Scenes[i].Key == name )
				{
					return i;
				}
			}
			// An unknown scene name throws here, at the LoadScene call; Unity instead logs an
			// error and loads nothing.
			throw new ArgumentException( "Scene '" + name + "' is not in the build" );
		}

		internal static string SceneName( int index ) { return index >= 0 ? Scenes[index].Key : ""; }

		static void LoadPending()
		{
			int index = PendingScene;
			PendingScene = -1;
			foreach ( GameObject go in Objects.ToArray() )
			{
				if ( go.transform.parent == null && !go.KeepOnLoad && !go.Destroyed )
				{
					DestroyNow( go );
				}
			}
			ActiveScene = index;
			Build( Scenes[index].Value );
			foreach ( MonoBehaviour mb in Live() )
			{
				if ( Runs( mb ) )
				{
					Invoke( mb, "OnLevelWasLoaded", index );
				}
			}
		}

		static List<MonoBehaviour> Live()
		{
			List<MonoBehaviour> live = new List<MonoBehaviour>();
			foreach ( Component comp in Components )
			{
				if ( comp is MonoBehaviour && !comp.Destroyed )
				{
					live.Add( (MonoBehaviour)comp );
				}
			}
			return live;
		}

		static bool Runs( MonoBehaviour mb ) { return !mb.Destroyed && mb.Awoken && mb.gameObject.activeInHierarchy; }

		internal static void Register( GameObject go )
		{
			Objects.Add( go );
			if ( Built != null )
			{
				Built.Add( go );
			}
		}

		internal static void Added( Component comp )
		{
			Components.Add( comp );
			if ( Built != null )
			{
				if ( !Built.Contains( comp.gameObject ) )
				{
					Built.Add( comp.gameObject );
				}
			}
			else if ( comp is MonoBehaviour && comp.gameObject.activeInHierarchy )
			{
				Awake( (MonoBehaviour)comp );
			}
		}

		internal static void Wake( GameObject go )
		{
			if ( Built != null || !go.activeInHierarchy )
			{
				return;
			}
			foreach ( Component comp in go.Components.ToArray() )
			{
				if ( comp is MonoBehaviour )
				{
					Awake( (MonoBehaviour)comp );
				}
			}
			foreach ( Transform child in go.transform )
			{
				Wake( child.gameObject );
			}
		}

		static void Awake( MonoBehaviour mb )
		{
			if ( !mb.Awoken && !mb.Destroyed )
			{
				mb.Awoken = true;
				Invoke( mb, "Awake", null );
			}
		}

		// Calls a message method found by reflection; with or without its one parameter
		internal static bool Invoke( Component target, string name, object arg )
		{
			MethodInfo method = FindMethod( target.GetType(), name );
			if ( method == null )
			{
				return false;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] args = null;
			if ( parameters.Length > 0 )
			{
				Type wanted = parameters[0].ParameterType;
				args = new object[] { arg is string && wanted != typeof( string ) ? Convert.ChangeType( arg, wanted, System.Globalization.CultureInfo.InvariantCulture ) : arg };
			}
			object result;
			try
			{
				result = method.Invoke( target, args );
			}
			catch ( TargetInvocationException e )
			{
				// An exception thrown by a message method escapes Step with its own stack trace,
				// whereas Unity logs it and carries on with the frame.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture( e.InnerException ).Throw();
				throw;
			}
			if ( result is IEnumerator && target is MonoBehaviour )
			{
				StartCoroutine( (MonoBehaviour)target, (IEnumerator)result );
			}
			return true;
		}

		static MethodInfo FindMethod( Type type, string name )
		{
			MethodInfo method;
			if ( !Methods.TryGetValue( ( type, name ), out method ) )
			{
				for ( Type t = type; t != null && method == null; t = t.BaseType )
				{
					foreach ( MethodInfo m in t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
					{
						if ( m.Name == name && m.GetParameters().Length <= 1 )
						{
							method = m;
							break;
						}
					}
				}
				Methods[( type, name )] = method;
			}
			return method;
		}

		internal static Coroutine StartCoroutine( MonoBehaviour owner, IEnumerator routine )
		{
			Coroutine co = new Coroutine { Owner = owner, Routine = routine };
			if ( Advance( co ) )
			{
				Routines.Add( co );
			}
			return co;
		}

		internal static void StopCoroutines( MonoBehaviour owner )
		{
			Routines.RemoveAll( co => co.Owner == owner );
		}

		static bool Advance( Coroutine co )
		{
			if ( !co.Routine.MoveNext() )
			{
				return false;
			}
			co.Waiting = co.Routine.Current;
			co.YieldFrame = Frame;
			if ( co.Waiting is WaitForSeconds )
			{
				co.ResumeTime = Time.time + ( (WaitForSeconds)co.Waiting ).Seconds;
			}
			return true;
		}

		static void RunCoroutines()
		{
			foreach ( Coroutine co in Routines.ToArray() )
			{
				bool ready;
				if ( co.Owner.Destroyed || !Routines.Contains( co ) )
				{
					Routines.Remove( co );
					continue;
				}
				if ( co.Waiting is WaitForSeconds )
				{
					ready = Time.time >= co.ResumeTime - 1e-5f;
				}
				else if ( co.Waiting is WWW )
				{
					ready = ( (WWW)co.Waiting ).isDone;
				}
				else
				{
					ready = Frame > co.YieldFrame;
				}
				if ( ready && !Advance( co ) )
				{
					Routines.Remove( co );
				}
			}
		}

		static void CheckTriggers()
		{
			List<BoxCollider> boxes = All<BoxCollider>();
			HashSet<(BoxCollider, BoxCollider)> now = new HashSet<(BoxCollider, BoxCollider)>();
			for ( int i = 0; i < boxes.Count; i++ )
			{
				for ( int j = i + 1; j < boxes.Count; j++ )
				{
					BoxCollider a = boxes[i], b = boxes[j];
					if ( ( a.isTrigger || b.isTrigger ) && a.gameObject != b.gameObject && a.Overlaps( b ) )
					{
						now.Add( ( a, b ) );
						if ( !Overlaps.Contains( ( a, b ) ) )
						{
							SendTrigger( a, b );
							SendTrigger( b, a );
						}
					}
				}
			}
			Overlaps = now;
		}

		static void SendTrigger( Collider to, Collider other )
		{
			foreach ( Component comp in to.gameObject.Components.ToArray() )
			{
				if ( comp is MonoBehaviour && Runs( (MonoBehaviour)comp ) && !other.Destroyed )
				{
					Invoke( comp, "OnTriggerEnter", other );
				}
			}
		}

		internal static List<T> All<T>() where T : Component
		{
			List<T> found = new List<T>();
			foreach ( Component comp in Components )
			{
				if ( comp is T && !comp.Destroyed && comp.gameObject.activeInHierarchy )
				{
					found.Add( (T)comp );
				}
			}
			return found;
		}

		internal static void QueueDestroy( Object obj ) { PendingDestroy.Add( obj ); }

		static void DestroyPending()
		{
			foreach ( Object obj in PendingDestroy.ToArray() )
			{
				if ( obj is GameObject )
				{
					DestroyNow( (GameObject)obj );
				}
				else if ( obj is Component )
				{
					Component comp = (Component)obj;
					comp.Destroyed = true;
					comp.gameObject.Components.Remove( comp );
					Components.Remove( comp );
				}
				else if ( obj )
				{
					obj.Destroyed = true;
				}
			}
			PendingDestroy.Clear();
		}

		static void DestroyNow( GameObject go )
		{
			go.transform.DetachRaw();
			MarkDestroyed( go );
		}

		static void MarkDestroyed( GameObject go )
		{
			go.Destroyed = true;
			Objects.Remove( go );
			foreach ( Component comp in go.Components )
			{
				comp.Destroyed = true;
				Components.Remove( comp );
			}
			foreach ( Transform child in go.transform.Children )
			{
				MarkDestroyed( child.gameObject );
			}
		}

		// Unity deserialises a scene's arrays as empty and its strings as ""
		internal static void FillSerialisedDefaults( Component comp )
		{
			foreach ( FieldInfo field in SerialisedFields( comp.GetType() ) )
			{
				if ( field.GetValue( comp ) != null )
				{
					continue;
				}
				if ( field.FieldType.IsArray )
				{
					field.SetValue( comp, Array.CreateInstance( field.FieldType.GetElementType(), 0 ) );
				}
				else if ( field.FieldType == typeof( string ) )
				{
					field.SetValue( comp, "" );
				}
			}
		}

		static IEnumerable<FieldInfo> SerialisedFields( Type type )
		{
			bool engineType = type.Assembly == typeof( EngineHost ).Assembly;
			for ( Type t = type; t != typeof( Component ) && t != typeof( Behaviour ) && t != typeof( MonoBehaviour ); t = t.BaseType )
			{
				foreach ( FieldInfo field in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
				{
					// Outside the engine's own types, only public, writable fields not marked
					// NonSerialized count; unlike Unity, a private field marked SerializeField is
					// not treated as serialised here, so Clone leaves it at its constructor
					// default on the copy.
					if ( engineType || ( field.IsPublic && !field.IsDefined( typeof( NonSerializedAttribute ) ) && !field.IsInitOnly ) )
					{
						yield return field;
					}
				}
			}
		}

		// A deep copy of the original's hierarchy, its references inside that hierarchy pointing at the copy
		internal static Object Clone( Object original )
		{
			GameObject source = original as GameObject ?? ( (Component)original ).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>( ReferenceEqualityComparer.Instance );
			List<GameObject> outer = Built;
			Built = null;
			GameObject copy = CopyObjects( source, null, map );
			foreach ( KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>( map ) )
			{
				Component from = pair.Key as Component;
				if ( from != null && !( from is Transform ) )
				{
					Component to = (Component)pair.Value;
					foreach ( FieldInfo field in SerialisedFields( from.GetType() ) )
					{
						field.SetValue( to, Remap( field.GetValue( from ), map ) );
					}
					to.Cloned();
				}
			}
			copy.transform.localPosition = source.transform.position;
			copy.transform.localRotation = source.transform.rotation;
			copy.name = source.name + "(Clone)";
			Built = outer;
			if ( Built != null )
			{
				Built.Add( copy );
			}
			Wake( copy );
			return map[original];
		}

		static GameObject CopyObjects( GameObject source, Transform parent, Dictionary<Object, Object> map )
		{
			GameObject copy = new GameObject( source.name );
			copy.SetActive( source.activeSelf );
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			if ( parent != null )
			{
				copy.transform.AttachRaw( parent );
			}
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach ( Component comp in source.Components )
			{
				if ( !( comp is Transform ) && !comp.Destroyed )
				{
					Component made = (Component)Activator.CreateInstance( comp.GetType(), true );
					made.Attach( copy );
					copy.Components.Add( made );
					Components.Add( made );
					map[comp] = made;
				}
			}
			foreach ( Transform child in source.transform.Children )
			{
				CopyObjects( child.gameObject, copy.transform, map );
			}
			return copy;
		}

		static object Remap( object value, Dictionary<Object, Object> map )
		{
			if ( value is Object )
			{
				Object mapped;
				return map.TryGetValue( (Object)value, out mapped ) ? mapped : value;
			}
			if ( value is Array )
			{
				Array array = (Array)( (Array)value ).Clone();
				for ( int i = 0; i < array.Length; i++ )
				{
					array.SetValue( Remap( array.GetValue( i ), map ), i );
				}
				return array;
			}
			if ( value is IList && value.GetType().IsGenericType )
			{
				IList list = (IList)Activator.CreateInstance( value.GetType() );
				foreach ( object item in (IList)value )
				{
					list.Add( Remap( item, map ) );
				}
				return list;
			}
			return value;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		internal static float time { get; set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public static class Screen
	{
		/// <summary>
		/// The screen size is always 1280 by 720 here, unlike Unity, which reports the real window
		/// size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public static class Debug
	{
		public static void Log( object message ) { Console.WriteLine( message ); }
		public static void LogWarning( object message ) { Console.WriteLine( "Warning: " + message ); }
		/// <summary>
		/// Nothing is drawn, unlike Unity, which shows the line in the Scene view.
		/// </summary>
		public static void DrawLine( Vector3 start, Vector3 end, Color color ) { }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	/// <summary>
	/// Only position and phase exist here; Unity's Touch also carries fingerId, deltaPosition and
	/// more.
	/// </summary>
	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>
	/// Only these two keys exist here, unlike Unity's full set of key codes.
	/// </summary>
	public enum KeyCode { Escape, Menu }

	public static class Input
	{
		/// <summary>
		/// At most one touch is reported, since the host feeds a single finger; Unity reports every
		/// finger on the screen.
		/// </summary>
		public static int touchCount { get { return EngineHost.FrameTouches.Count; } }
		public static Touch GetTouch( int index ) { return EngineHost.FrameTouches[index]; }
		public static bool GetKeyDown( KeyCode key ) { return EngineHost.FrameKeys.Contains( key ); }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get { return EngineHost.SceneName( buildIndex ); } }
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		// Takes effect at the start of the next frame
		public static void LoadScene( string sceneName ) { EngineHost.Load( EngineHost.SceneIndex( sceneName ) ); }
		public static void LoadScene( int sceneBuildIndex ) { EngineHost.Load( sceneBuildIndex ); }
		public static Scene GetActiveScene() { return new Scene { buildIndex = EngineHost.ActiveScene }; }
	}
}
