// Stand-in for Unity's Transform (UnityEngine): the object hierarchy with its world and local maths
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform Parent;
		internal List<Transform> Children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal Transform root { get { return Parent == null ? this : Parent.root; } }
		public int childCount { get { return Children.Count; } }
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException in this stub, unlike
		/// Unity, which throws a UnityException.
		/// </summary>
		public Transform GetChild( int index ) { return Children[index]; }

		public Vector3 position
		{
			get { return Parent == null ? localPosition : Parent.TransformPoint( localPosition ); }
			set { localPosition = Parent == null ? value : Parent.InverseTransformPoint( value ); }
		}

		public Quaternion rotation
		{
			get { return Parent == null ? localRotation : Parent.rotation * localRotation; }
			set { localRotation = Parent == null ? value : Quaternion.Inverse( Parent.rotation ) * value; }
		}

		internal Vector3 lossyScale
		{
			get { return Parent == null ? localScale : Vector3.Scale( Parent.lossyScale, localScale ); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation( value, Vector3.up ); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Transform parent
		{
			get { return Parent; }
			set { SetParent( value ); }
		}

		// Keeps the world position, rotation and scale, as Unity does
		public void SetParent( Transform newParent )
		{
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			if ( Parent != null )
			{
				Parent.Children.Remove( this );
			}
			Parent = newParent;
			if ( Parent != null )
			{
				Parent.Children.Add( this );
			}
			position = worldPos;
			rotation = worldRot;
			Vector3 parentScale = Parent == null ? Vector3.one : Parent.lossyScale;
			localScale = new Vector3( worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z );
		}

		internal void DetachRaw()
		{
			if ( Parent != null )
			{
				Parent.Children.Remove( this );
				Parent = null;
			}
		}

		internal void AttachRaw( Transform newParent )
		{
			Parent = newParent;
			newParent.Children.Add( this );
		}

		public Vector3 TransformPoint( Vector3 point )
		{
			Vector3 local = localPosition + localRotation * Vector3.Scale( localScale, point );
			return Parent == null ? local : Parent.TransformPoint( local );
		}

		internal Vector3 InverseTransformPoint( Vector3 point )
		{
			if ( Parent != null )
			{
				point = Parent.InverseTransformPoint( point );
			}
			Vector3 v = Quaternion.Inverse( localRotation ) * ( point - localPosition );
			return new Vector3( v.x / localScale.x, v.y / localScale.y, v.z / localScale.z );
		}

		public Vector3 TransformDirection( Vector3 direction ) { return rotation * direction; }
		internal Vector3 InverseTransformDirection( Vector3 direction ) { return Quaternion.Inverse( rotation ) * direction; }

		public void Rotate( Vector3 eulers ) { localRotation = localRotation * Quaternion.Euler( eulers ); }
		public void Rotate( float x, float y, float z ) { Rotate( new Vector3( x, y, z ) ); }
		public void Translate( Vector3 translation ) { position = position + TransformDirection( translation ); }

		// Finds a child by name, or by a "a/b" path
		public Transform Find( string path )
		{
			Transform current = this;
			foreach ( string part in path.Split( '/' ) )
			{
				Transform next = null;
				foreach ( Transform child in current.Children )
				{
					if ( child.name == part && !child.Destroyed )
					{
						next = child;
						break;
					}
				}
				if ( next == null )
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public Transform FindChild( string path ) { return Find( path ); }

		public IEnumerator GetEnumerator() { return Children.ToArray().GetEnumerator(); }
	}
}
