// Stand-in for the iOS 3D Touch device plug-in (ForceTouchPlugin): no native touches unless the host says the device has them
using System.Collections.Generic;
using UnityEngine;

public enum ForceTouchState { Unsupported, Native }

public struct NativeTouch
{
	public int id;
	public Vector2 pos;
	public Vector2 delta;
	public TouchPhase phase;
	public float force;
}

public static class ForceTouchPlugin
{
	static bool Tracking;
	static List<NativeTouch> Touches = new List<NativeTouch>();

	static ForceTouchPlugin() { EngineHost.OnReset += () => { DeviceHasNativeTouch = false; Tracking = false; Touches.Clear(); }; }

	// Host side: the device has 3D touch, and the touches it gives for the next frame
	public static bool DeviceHasNativeTouch { get; set; }
	public static void SetNativeTouches( params NativeTouch[] touches ) { Touches = new List<NativeTouch>( touches ); }

	public static float GetScaleFactor() { return 1f; }
	public static bool SupportsTouchRadius() { return false; }
	public static ForceTouchState GetForceTouchState() { return DeviceHasNativeTouch ? ForceTouchState.Native : ForceTouchState.Unsupported; }
	public static void StartTracking() { Tracking = DeviceHasNativeTouch; }
	public static bool IsTracking() { return Tracking; }

	public static List<NativeTouch> GetNativeTouches()
	{
		List<NativeTouch> frame = Touches;
		Touches = new List<NativeTouch>();
		return frame;
	}
}
