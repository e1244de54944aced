// Stand-in for Unity's maths types (UnityEngine: Vector2, Vector3, Quaternion, Mathf, Color, Random)
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2( float x, float y ) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2( 0, 0 ); } }

		/// <summary>
		/// Both parts are compared exactly, unlike Unity, where Vector2 equality allows a tiny
		/// difference just as Vector3 equality does here.
		/// </summary>
		public static bool operator ==( Vector2 a, Vector2 b ) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=( Vector2 a, Vector2 b ) { return !( a == b ); }
		public static implicit operator Vector3( Vector2 v ) { return new Vector3( v.x, v.y, 0 ); }
		public static implicit operator Vector2( Vector3 v ) { return new Vector2( v.x, v.y ); }

		public override bool Equals( object other ) { return other is Vector2 && this == (Vector2)other; }
		public override int GetHashCode() { return HashCode.Combine( x, y ); }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }
		public Vector3( float x, float y ) { this.x = x; this.y = y; z = 0; }

		public static Vector3 zero { get { return new Vector3( 0, 0, 0 ); } }
		public static Vector3 one { get { return new Vector3( 1, 1, 1 ); } }
		public static Vector3 forward { get { return new Vector3( 0, 0, 1 ); } }
		public static Vector3 up { get { return new Vector3( 0, 1, 0 ); } }
		public static Vector3 right { get { return new Vector3( 1, 0, 0 ); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt( sqrMagnitude ); } }

		public Vector3 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1e-5f ? this * ( 1f / m ) : zero;
			}
		}

		public void Normalize() { this = normalized; }

		public static float Dot( Vector3 a, Vector3 b ) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		internal static Vector3 Cross( Vector3 a, Vector3 b ) { return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x ); }
		internal static Vector3 Scale( Vector3 a, Vector3 b ) { return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z ); }
		public static float Distance( Vector3 a, Vector3 b ) { return ( a - b ).magnitude; }
		public static float SqrMagnitude( Vector3 v ) { return v.sqrMagnitude; }

		public static float Angle( Vector3 from, Vector3 to )
		{
			float denominator = (float)Math.Sqrt( from.sqrMagnitude * to.sqrMagnitude );
			if ( denominator < 1e-15f )
			{
				return 0;
			}
			float dot = Mathf.Clamp( Dot( from, to ) / denominator, -1f, 1f );
			return (float)Math.Acos( dot ) * Mathf.Rad2Deg;
		}

		// Negative when the turn from one to the other goes the other way round the axis
		public static float SignedAngle( Vector3 from, Vector3 to, Vector3 axis )
		{
			return Dot( axis, Cross( from, to ) ) < 0 ? -Angle( from, to ) : Angle( from, to );
		}

		public static Vector3 Lerp( Vector3 a, Vector3 b, float t )
		{
			t = Mathf.Clamp01( t );
			return a + ( b - a ) * t;
		}

		public static Vector3 MoveTowards( Vector3 current, Vector3 target, float maxDistanceDelta )
		{
			Vector3 delta = target - current;
			float dist = delta.magnitude;
			if ( dist <= maxDistanceDelta || dist == 0 )
			{
				return target;
			}
			return current + delta * ( maxDistanceDelta / dist );
		}

		// Critically damped spring towards the target, stepped by Time.deltaTime
		public static Vector3 SmoothDamp( Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime )
		{
			float deltaTime = Time.deltaTime;
			smoothTime = Math.Max( 0.0001f, smoothTime );
			float omega = 2f / smoothTime;
			float x = omega * deltaTime;
			float decay = 1f / ( 1f + x + 0.48f * x * x + 0.235f * x * x * x );
			Vector3 change = current - target;
			Vector3 temp = ( currentVelocity + change * omega ) * deltaTime;
			currentVelocity = ( currentVelocity - temp * omega ) * decay;
			Vector3 output = target + ( change + temp ) * decay;
			// Never pass the target
			if ( Dot( target - current, output - target ) > 0 )
			{
				output = target;
				currentVelocity = deltaTime > 0 ? ( output - target ) * ( 1f / deltaTime ) : zero;
			}
			return output;
		}

		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator -( Vector3 a ) { return new Vector3( -a.x, -a.y, -a.z ); }
		public static Vector3 operator *( Vector3 a, float d ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static bool operator ==( Vector3 a, Vector3 b ) { return ( a - b ).sqrMagnitude < 1e-10f; }
		public static bool operator !=( Vector3 a, Vector3 b ) { return !( a == b ); }

		public override bool Equals( object other ) { return other is Vector3 && this == (Vector3)other; }
		public override int GetHashCode() { return HashCode.Combine( x, y, z ); }
		public override string ToString() { return "(" + x.ToString( "F1" ) + ", " + y.ToString( "F1" ) + ", " + z.ToString( "F1" ) + ")"; }
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion( 0, 0, 0, 1 ); } }

		public static Quaternion AngleAxis( float angle, Vector3 axis )
		{
			axis = axis.normalized;
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin( half );
			return new Quaternion( axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos( half ) );
		}

		// Unity turns around Z, then X, then Y
		public static Quaternion Euler( Vector3 euler )
		{
			return AngleAxis( euler.y, Vector3.up ) * AngleAxis( euler.x, Vector3.right ) * AngleAxis( euler.z, Vector3.forward );
		}

		public Vector3 eulerAngles
		{
			get
			{
				// Rotation matrix terms of R = Ry * Rx * Rz
				float r02 = 2 * ( x * z + w * y );
				float r12 = 2 * ( y * z - w * x );
				float r22 = 1 - 2 * ( x * x + y * y );
				float r10 = 2 * ( x * y + w * z );
				float r11 = 1 - 2 * ( x * x + z * z );
				float r00 = 1 - 2 * ( y * y + z * z );
				float r20 = 2 * ( x * z - w * y );
				float ex = (float)Math.Asin( Mathf.Clamp( -r12, -1f, 1f ) );
				float ey, ez;
				if ( Math.Abs( r12 ) < 0.99999f )
				{
					ey = (float)Math.Atan2( r02, r22 );
					ez = (float)Math.Atan2( r10, r11 );
				}
				else
				{
					ey = (float)Math.Atan2( -r20, r00 );
					ez = 0;
				}
				return new Vector3( Wrap( ex * Mathf.Rad2Deg ), Wrap( ey * Mathf.Rad2Deg ), Wrap( ez * Mathf.Rad2Deg ) );
			}
		}

		static float Wrap( float angle )
		{
			angle = angle % 360f;
			if ( angle < 0 )
			{
				angle += 360f;
			}
			// Keep values within rounding of a whole turn at zero
			return angle > 359.9995f ? 0f : angle;
		}

		internal static Quaternion Inverse( Quaternion q ) { return new Quaternion( -q.x, -q.y, -q.z, q.w ); }

		internal static float Dot( Quaternion a, Quaternion b ) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static float Angle( Quaternion a, Quaternion b )
		{
			float dot = Math.Min( Math.Abs( Dot( a, b ) ), 1f );
			return dot > 0.999999f ? 0f : (float)Math.Acos( dot ) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion RotateTowards( Quaternion from, Quaternion to, float maxDegreesDelta )
		{
			float angle = Angle( from, to );
			if ( angle == 0 )
			{
				return to;
			}
			return Slerp( from, to, Math.Min( 1f, maxDegreesDelta / angle ) );
		}

		static Quaternion Slerp( Quaternion a, Quaternion b, float t )
		{
			float dot = Dot( a, b );
			if ( dot < 0 )
			{
				b = new Quaternion( -b.x, -b.y, -b.z, -b.w );
				dot = -dot;
			}
			double theta = Math.Acos( Math.Min( dot, 1f ) );
			double sin = Math.Sin( theta );
			float wa = 1 - t, wb = t;
			if ( sin > 1e-6 )
			{
				wa = (float)( Math.Sin( ( 1 - t ) * theta ) / sin );
				wb = (float)( Math.Sin( t * theta ) / sin );
			}
			Quaternion q = new Quaternion( a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb );
			float m = (float)Math.Sqrt( Dot( q, q ) );
			return new Quaternion( q.x / m, q.y / m, q.z / m, q.w / m );
		}

		internal static Quaternion LookRotation( Vector3 forward, Vector3 up )
		{
			Vector3 f = forward.normalized;
			Vector3 r = Vector3.Cross( up, f );
			if ( r.sqrMagnitude < 1e-8f )
			{
				r = Vector3.Cross( Vector3.forward, f );
			}
			r = r.normalized;
			Vector3 u = Vector3.Cross( f, r );
			// Matrix with columns r, u, f to quaternion
			float trace = r.x + u.y + f.z;
			Quaternion q;
			if ( trace > 0 )
			{
				float s = (float)Math.Sqrt( trace + 1 ) * 2;
				q = new Quaternion( ( u.z - f.y ) / s, ( f.x - r.z ) / s, ( r.y - u.x ) / s, 0.25f * s );
			}
			else if ( r.x > u.y && r.x > f.z )
			{
				float s = (float)Math.Sqrt( 1 + r.x - u.y - f.z ) * 2;
				q = new Quaternion( 0.25f * s, ( u.x + r.y ) / s, ( f.x + r.z ) / s, ( u.z - f.y ) / s );
			}
			else if ( u.y > f.z )
			{
				float s = (float)Math.Sqrt( 1 + u.y - r.x - f.z ) * 2;
				q = new Quaternion( ( u.x + r.y ) / s, 0.25f * s, ( f.y + u.z ) / s, ( f.x - r.z ) / s );
			}
			else
			{
				float s = (float)Math.Sqrt( 1 + f.z - r.x - u.y ) * 2;
				q = new Quaternion( ( f.x + r.z ) / s, ( f.y + u.z ) / s, 0.25f * s, ( r.y - u.x ) / s );
			}
			return q;
		}

		public static Quaternion operator *( Quaternion a, Quaternion b )
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}

		public static Vector3 operator *( Quaternion q, Vector3 v )
		{
			Vector3 u = new Vector3( q.x, q.y, q.z );
			Vector3 t = Vector3.Cross( u, v ) * 2f;
			return v + t * q.w + Vector3.Cross( u, t );
		}

	}

	public struct Color
	{
		public float r, g, b, a;

		public Color( float r, float g, float b, float a ) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color( float r, float g, float b ) : this( r, g, b, 1f ) { }

		public static Color yellow { get { return new Color( 1f, 0.92156863f, 0.015686275f ); } }

	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		internal const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs( float f ) { return Math.Abs( f ); }
		public static float Floor( float f ) { return (float)Math.Floor( f ); }
		public static int FloorToInt( float f ) { return (int)Math.Floor( f ); }
		public static int CeilToInt( float f ) { return (int)Math.Ceiling( f ); }
		public static float Atan2( float y, float x ) { return (float)Math.Atan2( y, x ); }
		internal static float Clamp( float value, float min, float max ) { return value < min ? min : ( value > max ? max : value ); }
		internal static float Clamp01( float value ) { return Clamp( value, 0f, 1f ); }
		public static float Lerp( float a, float b, float t ) { return a + ( b - a ) * Clamp01( t ); }

		public static float DeltaAngle( float current, float target )
		{
			float delta = ( target - current ) % 360f;
			if ( delta < 0 )
			{
				delta += 360f;
			}
			if ( delta > 180f )
			{
				delta -= 360f;
			}
			return delta;
		}
	}

	public static class Random
	{
		static System.Random Generator = new System.Random();

		public static void InitState( int seed ) { Generator = new System.Random( seed ); }

		/// <summary>
		/// This never returns 1, since NextDouble excludes it; Unity's Random.value can return both
		/// 0 and 1.
		/// </summary>
		public static float value { get { return (float)Generator.NextDouble(); } }

		public static Vector3 insideUnitSphere
		{
			get
			{
				while ( true )
				{
					Vector3 v = new Vector3( Range( -1f, 1f ), Range( -1f, 1f ), Range( -1f, 1f ) );
					if ( v.sqrMagnitude <= 1f )
					{
						return v;
					}
				}
			}
		}

		// The maximum is excluded, as in Unity
		public static int Range( int min, int max ) { return max <= min ? min : Generator.Next( min, max ); }
		/// <summary>
		/// The maximum is never reached here, unlike Unity, where the float overload includes max.
		/// </summary>
		public static float Range( float min, float max ) { return min + (float)Generator.NextDouble() * ( max - min ); }
	}
}
