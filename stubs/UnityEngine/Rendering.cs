// Stand-in for Unity's rendering and UI state (UnityEngine: Material, Renderer, Mesh, ParticleSystem, CanvasGroup; UnityEngine.UI; UnityEngine.EventSystems): values kept, nothing drawn
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object { }

	public class Texture2D : Texture { }

	public class Material : Object
	{
		Dictionary<string, float> Floats = new Dictionary<string, float>();
		Dictionary<string, Color> Colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();

		public Material( string name ) { this.name = name; }

		public Material( Material source )
		{
			name = source.name;
			Floats = new Dictionary<string, float>( source.Floats );
			Colors = new Dictionary<string, Color>( source.Colors );
			Textures = new Dictionary<string, Texture>( source.Textures );
		}

		public void SetFloat( string name, float value ) { Floats[name] = value; }
		public void SetColor( string name, Color value ) { Colors[name] = value; }
		public void SetTexture( string name, Texture value ) { Textures[name] = value; }

		public float GetFloat( string name ) { float value; return Floats.TryGetValue( name, out value ) ? value : 0f; }
		public Color GetColor( string name ) { Color value; return Colors.TryGetValue( name, out value ) ? value : new Color( 0, 0, 0, 0 ); }
		public Texture GetTexture( string name ) { Texture value; return Textures.TryGetValue( name, out value ) ? value : null; }
	}

	public class Renderer : Component
	{
		Material Shared;
		bool OwnCopy;

		public Material sharedMaterial
		{
			get { return Shared; }
			set { Shared = value; OwnCopy = false; }
		}

		// The renderer's own copy, made on first read
		public Material material
		{
			get
			{
				if ( !OwnCopy && Shared != null )
				{
					// The copy keeps the source name unchanged, where Unity appends " (Instance)"
					// to the name of an instanced material.
					Shared = new Material( Shared );
					OwnCopy = true;
				}
				return Shared;
			}
			set { Shared = value; OwnCopy = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class Mesh : Object
	{
		Dictionary<int, int[]> SubMeshes = new Dictionary<int, int[]>();

		public Vector3[] normals { get; set; } = new Vector3[0];

		public int[] GetTriangles( int submesh ) { int[] tris; return SubMeshes.TryGetValue( submesh, out tris ) ? (int[])tris.Clone() : new int[0]; }
		public void SetTriangles( int[] triangles, int submesh ) { SubMeshes[submesh] = (int[])triangles.Clone(); }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		/// <summary>
		/// Clear does nothing here, where Unity's ParticleSystem.Clear removes every live particle.
		/// </summary>
		public void Clear() { }
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1f;
		public bool interactable = true;
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
	}

	public class Image : Behaviour
	{
		public float fillAmount = 1f;
	}

	public class Slider : Behaviour
	{
		public float value;
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
		static EventSystem Current;

		public static EventSystem current { get { return Current ? Current : null; } }
		public GameObject currentSelectedGameObject { get; private set; }

		/// <summary>
		/// The last constructed instance becomes current, where Unity sets current as an
		/// EventSystem is enabled.
		/// </summary>
		public EventSystem() { Current = this; }

		public void SetSelectedGameObject( GameObject selected ) { currentSelectedGameObject = selected; }
	}
}
