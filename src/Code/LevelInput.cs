using UnityEngine;
using System.Collections.Generic;

//Deal with group level input for touches and mouse clicking

public class LevelInput : MonoBehaviour 
{
	const int LEFT_MOUSE = 0;
	InteractLevelObject InteractObject;
	bool PressedDown;

	bool HoldPressed;
	float HoldPressTimer;
	float PressForce = 1;
	float TurnPressTime = 0.5f;

	// Native iOS touches.
	public List<NativeTouch> Touches;
	public float NativeTouchScale = 1.0f;
	
	// Indicates if device supports touch radius.
	public bool SupportsTouchRadius;

	// Detect which version of touch is supported on the device.
	public ForceTouchState ForceTouchState;

	public void ResetPressed()
	{
		PressedDown = false;
	}

	void Awake()
	{
		NativeTouchScale = ForceTouchPlugin.GetScaleFactor();
		SupportsTouchRadius = ForceTouchPlugin.SupportsTouchRadius();
		// Initialize collection.
		Touches = new List<NativeTouch>();
	}

	void Start()
	{
		// Find ForceTouchState.
		ForceTouchState = ForceTouchPlugin.GetForceTouchState();
		
		// Start tracking native touches.
		if (ForceTouchState == ForceTouchState.Native)
		{
			ForceTouchPlugin.StartTracking();
		}
	}

	void UpdateNativeTouches()
	{
		// Remove any ended or cancelled touches.
		for (int i = Touches.Count - 1; i >= 0; i--)
		{
			// Touches already Ended last frame are dropped; every other touch is marked Ended
			// here, and only those the plugin reports again this frame get Moved or Stationary
			// back, so an unreported touch ends.
			if (Touches[i].phase == TouchPhase.Ended)
			{
				Touches.RemoveAt(i);
			}
			else
			{
				NativeTouch touch = Touches[i];
				touch.phase = TouchPhase.Ended;
				Touches[i] = touch;
			}
		}
	}

	void HandleNativeInput(NativeTouch touch)
	{
		// Try to find existing touch.
		for (int i = 0; i < Touches.Count; i++)
		{
			// A known id is updated in its existing slot, so it keeps its place in the list.
			if (Touches[i].id == touch.id)
			{
				// Check if touch has moved.
				if (touch.delta != Vector2.zero)
				{
					touch.phase = TouchPhase.Moved;
				}
				else
				{
					touch.phase = TouchPhase.Stationary;
				}
				Touches[i] = touch;
				return;
			}
		}

		// Did not find existing touch, set as began.
		touch.phase = TouchPhase.Began;
		Touches.Add(touch);
	}

	void Update()
	{
		// Input is ignored while GameMaster forbids it; with no GameMaster instance, input always
		// runs.
		if ( GameMaster.instance && !GameMaster.instance.IsAllowedInGameInput() )
		{
			return;
		}

		if ( ForceTouchPlugin.IsTracking() )
		{
			// Remove old touches.
			UpdateNativeTouches();
			
			// Handle new touches.
			List<NativeTouch> newTouches = ForceTouchPlugin.GetNativeTouches();
			for (int i = 0; i < newTouches.Count; i++)
			{
				HandleNativeInput(newTouches[i]);
			}

			//Simle touch event just on the first
			if ( Touches.Count > 0 )
			{
				// Only the first tracked touch drives pressing, dragging and release; other
				// fingers are ignored.
				NativeTouch t = Touches[0];
				if ( t.phase == TouchPhase.Began )
				{
					PressedDown = true;
					HandleHitObjectDown( t.pos );
				}
				else if ( t.phase == TouchPhase.Ended )
				{
					if ( InteractObject != null )
					{
						InteractObject.StopMove();
					}

					InteractObject = null;
					HandleHitObjectUp( t.pos );
					PressedDown = false;
				}
				else
				{
					if ( InteractObject != null )
					{
						InteractObject.MoveObject( t.pos );
					}
				}

				if ( PressedDown )
				{
					// Force is sampled only while pressed, so after release it keeps the last held
					// value.
					PressForce = t.force;
				}
			}
		}
		else
		{
			//Standard touch input
			if ( Input.touchCount > 0 )
			{
				Touch t = Input.GetTouch( 0 );
				if ( t.phase == TouchPhase.Began )
				{
					PressedDown = true;
					HandleHitObjectDown( t.position );
				}
				else if ( t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled )
				{
					if ( InteractObject != null )
					{
						InteractObject.StopMove();
					}

					InteractObject = null;
					HandleHitObjectUp( t.position );
					PressedDown = false;
				}
				else
				{
					if ( InteractObject != null )
					{
						InteractObject.MoveObject( t.position );
					}
				}
			}
		}

		if ( GameManager.instance )
		{
			// Characters stay stopped for as long as a press is held.
			GameManager.instance.StopCharacters = PressedDown;
			// PressForce is written only on the native path; standard touch leaves the GameManager
			// value unchanged.
			if ( ForceTouchPlugin.IsTracking() )
			{
				if ( PressedDown )
				{
					GameManager.instance.PressForce = PressForce;
				}
				else
				{
					GameManager.instance.PressForce = 0.0f;
				}
			}
		}
	}

	//Handle a mouse hit
	void HandleHitObjectDown( Vector3 pos )
	{
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay( pos );

		int mask = (1 << LayerMask.NameToLayer("Interactable"));
		if ( Physics.Raycast( ray, out hit, Mathf.Infinity, mask ) )
		{
			GameObject hitObject = hit.transform.gameObject;
			if ( hitObject != null )
			{
				//Try and find the interact component
				InteractLevelObject intObj = hitObject.GetComponent<InteractLevelObject>();
				if ( intObj != null )
				{
					//Only grab the first one
					if ( ( InteractObject == null ) || ( InteractObject != intObj ) )
					{
						InteractObject = intObj;
						InteractObject.StartMove( pos );
					}
				}
			}
		}
	}

	//Handle a mouse hit
	void HandleHitObjectUp( Vector3 pos )
	{
		//Do a small single press
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay( pos );

		int mask = (1 << LayerMask.NameToLayer("Interactable"));
		if ( Physics.Raycast( ray, out hit, Mathf.Infinity, mask ) )
		{
			// PlayerScript is looked up on the hit object's parent, so hits on root objects do
			// nothing.
			Transform parent = hit.transform.parent;
			if ( parent )
			{
				//Try and find the player on it
				PlayerScript script = parent.gameObject.GetComponent<PlayerScript>();
				if ( script != null )
				{
					script.TurnPlayer( true );
				}
			}
		}
	}
}
