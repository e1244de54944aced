// Stand-in for Unity's physics queries and cameras (UnityEngine: Physics, Ray, RaycastHit, LayerMask, Collider, BoxCollider, Camera)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray( Vector3 origin, Vector3 direction ) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		/// <summary>
		/// distance and collider are hidden from game code here, while Unity makes both public.
		/// </summary>
		internal float distance { get; set; }
		internal Collider collider { get; set; }
		public Transform transform { get { return collider.transform; } }
	}

	public static class LayerMask
	{
		static Dictionary<string, int> Layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
		};

		// Unity's built-in names keep their numbers; any other name gets its own user layer from 8 up
		public static int NameToLayer( string layerName )
		{
			int layer;
			// Unknown names get a new layer here, where Unity returns -1 for a name not set up in
			// the project. The first such name gets 8 and the next gets 9.
			if ( !Layers.TryGetValue( layerName, out layer ) )
			{
				layer = 8 + Layers.Count - 5;
				Layers[layerName] = layer;
			}
			return layer;
		}
	}

	public class Collider : Component
	{
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		// Distance along a unit ray to the box's surface, from outside the box
		internal bool Intersect( Vector3 origin, Vector3 direction, out float distance, out Vector3 normal )
		{
			Vector3 o = transform.InverseTransformPoint( origin ) - center;
			Vector3 d = transform.InverseTransformPoint( origin + direction ) - transform.InverseTransformPoint( origin );
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, half = { size.x * 0.5f, size.y * 0.5f, size.z * 0.5f };
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			bool inside = true;
			distance = 0;
			normal = Vector3.zero;
			for ( int i = 0; i < 3; i++ )
			{
				inside &= Math.Abs( os[i] ) < half[i];
				if ( Math.Abs( ds[i] ) < 1e-9f )
				{
					if ( Math.Abs( os[i] ) > half[i] )
					{
						return false;
					}
					continue;
				}
				float t1 = ( -half[i] - os[i] ) / ds[i], t2 = ( half[i] - os[i] ) / ds[i];
				if ( t1 > t2 )
				{
					float swap = t1; t1 = t2; t2 = swap;
				}
				if ( t1 > tmin )
				{
					tmin = t1;
					axis = i;
				}
				tmax = Math.Min( tmax, t2 );
			}
			if ( inside || axis < 0 || tmin > tmax || tmin < 0 )
			{
				return false;
			}
			float[] n = new float[3];
			n[axis] = ds[axis] > 0 ? -1 : 1;
			distance = tmin;
			normal = ( transform.rotation * new Vector3( n[0], n[1], n[2] ) ).normalized;
			return true;
		}

		internal void Bounds( out Vector3 min, out Vector3 max )
		{
			min = new Vector3( float.MaxValue, float.MaxValue, float.MaxValue );
			max = -min;
			for ( int i = 0; i < 8; i++ )
			{
				Vector3 corner = transform.TransformPoint( center + Vector3.Scale( size * 0.5f, new Vector3( ( i & 1 ) == 0 ? -1 : 1, ( i & 2 ) == 0 ? -1 : 1, ( i & 4 ) == 0 ? -1 : 1 ) ) );
				min = new Vector3( Math.Min( min.x, corner.x ), Math.Min( min.y, corner.y ), Math.Min( min.z, corner.z ) );
				max = new Vector3( Math.Max( max.x, corner.x ), Math.Max( max.y, corner.y ), Math.Max( max.z, corner.z ) );
			}
		}

		internal bool Overlaps( BoxCollider other )
		{
			Vector3 aMin, aMax, bMin, bMax;
			Bounds( out aMin, out aMax );
			other.Bounds( out bMin, out bMax );
			const float touch = 1e-4f;
			return aMin.x < bMax.x - touch && bMin.x < aMax.x - touch && aMin.y < bMax.y - touch && bMin.y < aMax.y - touch && aMin.z < bMax.z - touch && bMin.z < aMax.z - touch;
		}
	}

	public static class Physics
	{
		public static bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask )
		{
			return Raycast( ray.origin, ray.direction, out hitInfo, maxDistance, layerMask );
		}

		// The nearest box within the distance whose layer is in the mask
		public static bool Raycast( Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask )
		{
			direction = direction.normalized;
			hitInfo = new RaycastHit();
			bool found = false;
			float best = maxDistance;
			foreach ( BoxCollider box in EngineHost.All<BoxCollider>() )
			{
				float distance;
				Vector3 normal;
				if ( ( layerMask & ( 1 << box.gameObject.layer ) ) != 0 && box.Intersect( origin, direction, out distance, out normal ) && distance <= best )
				{
					best = distance;
					found = true;
					hitInfo = new RaycastHit { point = origin + direction * distance, normal = normal, distance = distance, collider = box };
				}
			}
			return found;
		}
	}

	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;

		// The first camera tagged MainCamera
		public static Camera main
		{
			get
			{
				foreach ( Camera cam in EngineHost.All<Camera>() )
				{
					if ( cam.tag == "MainCamera" )
					{
						return cam;
					}
				}
				return null;
			}
		}

		// Pixels per world unit at depth 1 (perspective) or at any depth (orthographic)
		float Scale { get { return orthographic ? Screen.height * 0.5f / orthographicSize : Screen.height * 0.5f / (float)Math.Tan( fieldOfView * 0.5f * Mathf.Deg2Rad ); } }

		public Vector3 WorldToScreenPoint( Vector3 position )
		{
			Vector3 local = transform.InverseTransformDirection( position - transform.position );
			float scale = orthographic ? Scale : Scale / local.z;
			return new Vector3( Screen.width * 0.5f + local.x * scale, Screen.height * 0.5f + local.y * scale, local.z );
		}

		public Ray ScreenPointToRay( Vector3 position )
		{
			float x = ( position.x - Screen.width * 0.5f ) / Scale, y = ( position.y - Screen.height * 0.5f ) / Scale;
			if ( orthographic )
			{
				return new Ray( transform.position + transform.TransformDirection( new Vector3( x, y, 0 ) ), transform.forward );
			}
			return new Ray( transform.position, transform.TransformDirection( new Vector3( x, y, 1 ) ) );
		}
	}
}
