/*
 * Turns pointer drags into rotation of a level object (dial, lever, pulley or pump) and reports
 * how far it has turned to its ActionLevelObjects. StartMove begins an interaction, MoveObject
 * converts each pointer position into an angular velocity in degrees per frame, and StopMove lets
 * the object coast. Update adds the velocity to CurrAngle, clamps it to the range set by
 * MaxRotation, and damps it. Once slow, it eases to the nearest SnapRotation multiple and tells
 * GameManager it has stopped. The angle is normalised to a progress value that drives the action
 * objects, rope scaling for pulleys and stroke counting for pumps.
 */
using UnityEngine;

public class InteractLevelObject : MonoBehaviour 
{
	public enum MovableType
	{
		Dragable,
		Rotatable,
		Lever,
		Pulley,
		Pump,
	};

	public MovableType	MoveType;

	public Transform	RotateObject;
	/// <summary>
	/// Each entry receives the normalised angle every moving frame. A non-looping entry at its
	/// limit blocks further turning.
	/// </summary>
	public ActionLevelObject[] ActionObjects;
	public Transform	HandlePosition;
	public Transform	TouchCentre;		//if you need to touch a different object than rotate

	// MovableType.Pulley variables
	public Transform	Rope1;
	public Transform	Rope2;

	// MovableType.Pump variables
	public bool			PumpReturn;
	/// <summary>
	/// Completed pump strokes, increased each time a stroke reaches MaxRotation. Added into the
	/// normalised angle so progress accumulates across strokes.
	/// </summary>
	public int			PumpCount;

	/// <summary>
	/// Used directly as the rotation axis in AngleAxis. Its first positive component also picks
	/// which Euler angle seeds StartAngle and which drag axis a lever reads.
	/// </summary>
	public Vector3 AllowMove;

	/// <summary>
	/// Zero means unlimited turning. A positive value limits the angle to 0..MaxRotation and a
	/// negative value to MaxRotation..0.
	/// </summary>
	public float MaxRotation;
	public float TouchedDist = 30.0f;
	public float SnapRotation = 90.0f;
	public float ScreenToWorldFactor = 1.0f;
	public float SFXSingleAngAmount = 15.0f;
	public float SFXTurnLoopMinSpeed = 5.0f;
	public float DragDistRange = 60.0f;
	public float DragVelocityMult = 0.015f;
	public float SettlingSpeed = 10;
	public float MinRopeLength = 1.0f;
	public float MaxRopeLength = 3.0f;

	public AudioClip SFXStartClip;
	public AudioClip SFXTurnSingleClip;
	public float SFXHandleTurnLoopSpeed;
	public AudioClip SFXTurnLoopClip;
	public AudioClip SFXEndClip;
	public FadingAudio SFXTurnHandle;

	public GameObject TutorialHUD;
	public bool HideHUDOnComplete;
	public bool HideHUDOnInteract;

	/// <summary>
	/// Angle in degrees along AllowMove, never wrapped, so several full turns keep adding up.
	/// </summary>
	private float CurrAngle;
	private float NormaliseAng;
	/// <summary>
	/// Seeded from the object's Euler angle in Start. StartMove overwrites it with the grab offset
	/// when TouchCentre is set, and it is also the settle target of a returning pump.
	/// </summary>
	private float StartAngle;
	private float TargetAngle;
	private float LastTargetAngle;
	private float AngVelocityDamping = 0.8f;

	private float SettlingVelocity = 1.0f;
	public float MaxAngVelocity = 5.0f;

	private Vector3 LastPosition;
	private Vector3 TouchedCentre;
	private Vector3 Velocity;
	private Vector3 LastDiff = Vector3.zero;

	/// <summary>
	/// Degrees added to CurrAngle per frame. It is set directly by the move methods, clamped, then
	/// multiplied by AngVelocityDamping (0.8) each frame while coasting.
	/// </summary>
	private float AngVelocity;
	private float LastVelocity;
	private float PrevVelocity;

	private float LastSingleTurnSFXAngle;
	private AudioSource StartEndSFX;
	private AudioSource SingleTurnSFX;
	private AudioSource LoopSFX;

	private int		CurrentQuadrant;
	private bool	StartingTouch;
	private Vector3	LastDirectionNorm;

	private bool IsMoving;
	private bool IsSettling;

	private bool HasCompleted;

	private float Direction = 1;

	/// <summary>
	/// Setting IsMoving makes the next Update apply the angle, clamp it and push progress to the
	/// action objects.
	/// </summary>
	public void ForceAngle(float angle)
	{
		CurrAngle = angle;
		IsMoving = true;
	}

	public bool Moving()
	{
		if(IsMoving)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Puts the HUD at the handle with the handle's local rotation, then turns it -90 degrees about
	/// z.
	/// </summary>
	public void AttachSelectionHUD(GameObject selectionHUD)
	{
		if(HandlePosition != null)
		{
			selectionHUD.transform.SetParent(HandlePosition);
			selectionHUD.transform.localPosition = Vector3.zero;
			selectionHUD.transform.localRotation = HandlePosition.localRotation;
			selectionHUD.transform.Rotate(0, 0, -90);
		}
	}

	void Awake()
	{
		CurrAngle = 0;

		// Three separate sources let the start/end, click and loop sounds overlap without cutting
		// each other off.
		StartEndSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
		SingleTurnSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
		LoopSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);

		LoopSFX.clip = SFXTurnLoopClip;
		LoopSFX.loop = true;
	}

	// Use this for initialization
	void Start () {
		if(GameManager.instance)
		{
			GameManager.instance.RegisterInteractableObject(this);
		}

		PumpReturn = false;
		LastSingleTurnSFXAngle = 0;

		Vector3 Ang = RotateObject.localRotation.eulerAngles;
		
		if(AllowMove.x > 0)
		{
			StartAngle = Ang.x;
		}
		else if(AllowMove.y > 0)
		{
			StartAngle = Ang.y;
		}
		else if(AllowMove.z > 0)
		{
			StartAngle = Ang.z;
		}

		if(Rope1)
		{
			// The rope limits come from the scene's rope scales, replacing the Inspector values:
			// Rope1 starts long and Rope2 short.
			MaxRopeLength = Rope1.transform.localScale.y;
		}

		if(Rope2)
		{
			MinRopeLength = Rope2.transform.localScale.y;
		}
	}

	/// <summary>
	/// Scales by deltaTime, so vel is in degrees per second. A zero position passed to StartMove
	/// gives a grab angle of 0.
	/// </summary>
	public void PushObjectWithVelocity(float vel)
	{
		if(!IsMoving)
		{
			StartMove(Vector3.zero);
		}

		AngVelocity = vel * Time.deltaTime;
		IsSettling = false;
	}

	/// <summary>
	/// Dragable has no case here, so only LastPosition is updated for it.
	/// </summary>
	public void MoveObject(Vector3 position)
	{
		switch(MoveType)
		{
			case MovableType.Rotatable:
				RotateWithPosition(position);
				break;

			case MovableType.Lever:
			case MovableType.Pulley:
			case MovableType.Pump:
				LeverWithPosition(position);
				break;
		}

		LastPosition = position;
	}

	/// <summary>
	/// IsMoving stays true so Update lets the object coast and settle; Settle later clears it.
	/// </summary>
	public void StopMove()
	{
		IsMoving = true;
		IsSettling = false;

		if(SFXEndClip)
		{
			StartEndSFX.PlayOneShot(SFXEndClip);
		}
	}

	void Settle()
	{
		IsSettling = false;
		IsMoving = false;

		// GameManager.instance is used without a check here, unlike in Start.
		GameManager.instance.InteractingObjectStoppedMoving(this.transform.gameObject);
	}

	// Update is called once per frame
	void Update () {

		if(IsMoving)
		{
			bool Rotating = true;

			if(Rotating)
			{
				float PreviousAngle = CurrAngle;
				// Example: MaxAngVelocity 5 at 60 fps gives 5 × 90 / 60 = 7.5 degrees per frame at
				// most.
				float MaxVelAngle = MaxAngVelocity * 90.0f * Time.deltaTime;

				if(AngVelocity > MaxVelAngle)
				{
					AngVelocity = MaxVelAngle;
				}
				else if(AngVelocity < -MaxVelAngle)
				{
					AngVelocity = -MaxVelAngle;
				}

				CurrAngle += AngVelocity;

				//play sound of handle turning
				float TurnSpeed = Mathf.Abs((AngVelocity + PrevVelocity) * 0.5f);

				if(TurnSpeed > 0 && SFXTurnHandle)
				{
					SFXTurnHandle.PlaySound();
				}
				else if(SFXTurnHandle)
				{
					SFXTurnHandle.StopSound();
				}

				if(TurnSpeed > SFXTurnLoopMinSpeed)
				{
					LoopSFX.UnPause();
				}
				else
				{
					LoopSFX.Pause();

					// Below the loop speed, a click plays for every SFXSingleAngAmount degrees
					// turned since the last click.
					float Angle = Mathf.Abs(CurrAngle - LastSingleTurnSFXAngle);

					if(Angle >= SFXSingleAngAmount)
					{
						SingleTurnSFX.PlayOneShot(SFXTurnSingleClip);
						LastSingleTurnSFXAngle = CurrAngle;
					}
				}

				// The new pump phase is applied after the action update below, so the frame that
				// reaches MaxRotation still reports full progress before returning starts.
				bool NewPumpReturn = PumpReturn;

				if(MaxRotation != 0)
				{
					if(MaxRotation > 0)
					{
						if(CurrAngle < 0)
						{
							if(PumpReturn)
							{
								NewPumpReturn = false;
							}

							CurrAngle = 0;
						}
						else if(CurrAngle >= MaxRotation)
						{
							CurrAngle = MaxRotation;
							NewPumpReturn = true;
						}
					}
					else
					{
						if(CurrAngle > 0)
						{
							CurrAngle = 0;

							if(PumpReturn)
							{
								NewPumpReturn = false;
							}
						}
						else if(CurrAngle <= MaxRotation)
						{
							CurrAngle = MaxRotation;
							NewPumpReturn = true;
						}
					}
				}

				AngVelocity *= AngVelocityDamping;

				if(IsSettling)
				{
					RotateObject.localRotation = Quaternion.AngleAxis(CurrAngle, AllowMove);

					float SettlePointOffset;

					if(MoveType == MovableType.Pump && PumpReturn)
					{
						SettlePointOffset = StartAngle - CurrAngle;
					}
					else
					{
						// Rounds to the nearest snap multiple. Example: angle 50 with snap 90
						// gives floor(95 / 90) × 90 = 90, an offset of 40. At SettlingSpeed 10 and
						// 60 fps that is about 6.7 degrees this frame.
						float SettlePoint = Mathf.Floor((CurrAngle + (SnapRotation * 0.5f)) / SnapRotation) * SnapRotation;
						SettlePointOffset = SettlePoint - CurrAngle;
					}

					SettlePointOffset *= SettlingSpeed * Time.deltaTime;

					AngVelocity = SettlePointOffset;

					//if they are very close then just force it
					if(Mathf.Abs(AngVelocity) < 0.1f)
					{
						CurrAngle = Mathf.Floor((CurrAngle + (SnapRotation * 0.5f)) / SnapRotation) * SnapRotation;
						RotateObject.localRotation = Quaternion.AngleAxis(CurrAngle, AllowMove);
						Settle();

						// After snapping, a pump that is not returning is put straight back into
						// settling, so it keeps holding its snap point.
						if(MoveType == MovableType.Pump && !PumpReturn)
						{
							IsMoving = true;
							IsSettling = true;
						}
					}
				}
				else
				{
					RotateObject.localRotation = Quaternion.AngleAxis(CurrAngle, AllowMove);

					if(Mathf.Abs(AngVelocity) < SettlingVelocity)
					{
						IsSettling = true;
					}
				}				
				float NormaliseMult = 1.0f;

				if(MaxRotation != 0)
				{
					// Scales one limited sweep to 1. Example: MaxRotation 90 gives 4, so angle 45
					// maps to 45 / 360 × 4 = 0.5. For -90 the multiplier is -4, so -45 also maps
					// to 0.5.
					NormaliseMult = 360.0f / Mathf.Abs(MaxRotation);

					if(MaxRotation < 0)
					{
						NormaliseMult = -NormaliseMult;
					}
				}

				bool ShouldUpdateActions = true;

				//dont update actions if a pump is returning
				if(MoveType == MovableType.Pump && PumpReturn)
				{
					ShouldUpdateActions = false;
				}

				if(ShouldUpdateActions && ActionObjects.Length > 0)
				{
					CalcNormalisedAngle(NormaliseMult);

					if(MoveType != MovableType.Pump)
					{
						foreach(ActionLevelObject ActionObj in ActionObjects)
						{
							if(!ActionObj.Loops && ActionObj.ReachedLimit(NormaliseAng))
							{
								// Restoring the previous angle holds the object at the last angle
								// accepted before the limit. The rotation already applied this
								// frame is corrected on the next frame.
								CurrAngle = PreviousAngle;

								//hide tutorial HUD
								if(TutorialHUD && HideHUDOnComplete)
								{
									TutorialHUD.SetActive(false);
								}

								if(ActionObj.FrontendHandler == null)
								{
									HasCompleted = true;
								}
							}
						}
					}

					foreach(ActionLevelObject ActionObj in ActionObjects)
					{
						ActionObj.SetProgress(NormaliseAng);
					}
				}

				//update pulleys
				if(MoveType == MovableType.Pulley)
				{
					// Example: MaxRotation 90, ropes 3 and 1, multiplier 4 give 90 / 2 / 4 = 11.25
					// degrees of velocity per unit of travel.
					float RopeMult = Mathf.Abs(MaxRotation) / (MaxRopeLength - MinRopeLength) / NormaliseMult;

					CalcNormalisedAngle(NormaliseMult);

					// Ropes and the object move only strictly inside the range, so they stop once
					// progress reaches 0 or 1.
					if(NormaliseAng > 0 && NormaliseAng < 1)
					{
						//the offset used to move stuff

						float MoveOffset = AngVelocity / RopeMult;

						//move the object
						transform.Translate(new Vector3(0, -MoveOffset, 0));

						// Rope lengths are set from progress, not accumulated. At 0.5 with lengths
						// 3 and 1 both ropes are 2, and their sum stays the same.
						float RopeOffset = NormaliseAng * (MaxRopeLength - MinRopeLength);

						if(Rope1)
						{
							Vector3 Size = Rope1.transform.localScale;
							Rope1.transform.Translate(new Vector3(0, MoveOffset * 0.5f, 0));
							Rope1.transform.localScale = new Vector3(Size.x, MaxRopeLength - RopeOffset, Size.z);
						}

						if(Rope2)
						{
							Vector3 Size = Rope2.transform.localScale;
							Rope2.transform.Translate(new Vector3(0, -MoveOffset * 0.5f, 0));
							Rope2.transform.localScale = new Vector3(Size.x, MinRopeLength + RopeOffset, Size.z);
						}

					}
				}
								
				//if the pump state has changed then if its changed from returning to calculating then increment the number of pumps
				if(PumpReturn != NewPumpReturn)
				{
					PumpReturn = NewPumpReturn;

					if(PumpReturn)
					{
						PumpCount++;
					}
				}

				if(HasCompleted)
				{
					LoopSFX.Stop();
					if(SFXTurnHandle)
					{
						SFXTurnHandle.StopSound();
					}
				}

				PrevVelocity = AngVelocity;
			}
		}
		else
		{
			//stop sound
			LoopSFX.Pause();
			if(SFXTurnHandle)
			{
				SFXTurnHandle.StopSound();
			}
		}
	}

	void CalcNormalisedAngle(float normMult)
	{
		if(MoveType == MovableType.Pump)
		{
			// Example: MaxRotation 90, two strokes done and angle 45 give 225 degrees, or 2.5
			// after the ×4 multiplier. Each stroke adds 1.
			float PumpedAng = CurrAngle + (PumpCount * MaxRotation);
			NormaliseAng = (PumpedAng / 360.0f) * normMult;		//get value between 0 and 1 for current rotation
		}
		else
		{
			NormaliseAng = (CurrAngle / 360.0f) * normMult;		//get value between 0 and 1 for current rotation
		}
	}

	void LeverWithPosition(Vector3 position)
	{
		Vector3 ScreenPos = Camera.main.WorldToScreenPoint(transform.position);
		// Both points are offset by the same screen position, so the difference is simply the
		// pointer movement since the last call.
		Vector3 CurrentPos = new Vector3(position.x - ScreenPos.x, position.y - ScreenPos.y, 0);
		Vector3 LastPos = new Vector3(LastPosition.x - ScreenPos.x, LastPosition.y - ScreenPos.y, 0);

		 Velocity = (CurrentPos - LastPos);

		Velocity *= ScreenToWorldFactor;

		if(MoveType == MovableType.Pulley)
		{
			//pulleys moves the opposite way to the other levers
			if(AllowMove.x > 0)
			{
				// Pulleys read the other screen axis and invert it: a lever with x allowed follows
				// horizontal drag, while such a pulley follows vertical drag.
				AngVelocity = - Velocity.y;
			}
			else
			{
				AngVelocity = - Velocity.x;
			}
		}
		else
		{
			if(AllowMove.x > 0)
			{
				AngVelocity = Velocity.x;
			}
			else
			{
				AngVelocity = Velocity.y;
			}
		}		

		IsSettling = false;
	}

	public void StartMove(Vector3 position)
	{
		// Once a non-looping action with no FrontendHandler hits its limit, every later
		// interaction is refused.
		if(HasCompleted)
		{
			return;
		}

		position.z = 0;

		LastPosition = position;

		IsMoving = true;
		IsSettling = false;

		//calculate target angle
		if(TouchCentre)
		{
			Vector3 screenpos = Camera.main.WorldToScreenPoint(TouchCentre.position);
			screenpos.z = 0;
			
			float TargetAngl = 0;

			if(position != Vector3.zero)
			{
				Vector3 Diff = new Vector3(position.x - screenpos.x, position.y - screenpos.y, 0);
				// Gives the clockwise screen angle from the right-hand side: a touch right of
				// centre gives 360, below gives 90, left gives 180 and above gives 270.
				TargetAngl = Mathf.Atan2(Diff.y, -Diff.x) * 180.0f / Mathf.PI + 180;
			}

			float WrappedAng = CurrAngle % 360;

			// Offsets the grab so the object keeps its current angle instead of jumping to the
			// touch angle.
			StartAngle = WrappedAng - TargetAngl;
			TouchedCentre = screenpos;
			StartingTouch = true;
		}

		if(TutorialHUD && HideHUDOnInteract)
		{
			TutorialHUD.SetActive(false);
		}

		//play sound

		if(SFXStartClip)
		{
			StartEndSFX.PlayOneShot(SFXStartClip);
		}

		if(SFXTurnLoopClip)
		{
			LoopSFX.Play();
		}

		if(SFXTurnHandle)
		{
			SFXTurnHandle.PlaySound();
		}

		// GameManager.instance is used here without a check.
		GameManager.instance.SetCurrentInteractingObject(this.transform.gameObject);
	}

	void RotateWithPosition(Vector3 position)
	{
		Vector3 screenpos;
		
		if(TouchCentre)
		{
			screenpos = TouchedCentre;
		}
		else
		{
			screenpos = Camera.main.WorldToScreenPoint(RotateObject.position);
		}
		Vector3 Diff = new Vector3(position.x - screenpos.x, position.y - screenpos.y, 0);

		float Ang = Mathf.Atan2(Diff.y, -Diff.x) * 180.0f / Mathf.PI + 180;
		// DeltaAngle returns the shortest signed difference in -180..180. Example: angle 10 and
		// target 30 give a velocity of 20, which Update clamps (7.5 at 60 fps with the default
		// limit).
		float DeltaAng = Mathf.DeltaAngle(CurrAngle, Ang + StartAngle);

		AngVelocity = DeltaAng;
		LastVelocity = AngVelocity;

		TargetAngle = Ang;

		IsSettling = false;
	}

	int GetQuadrant(Vector3 diff, bool clockwise)
	{
		int Quad = 0;

		if(clockwise)
		{
			if(diff.x > 0)
			{
				if(diff.y > 0)
				{
					Quad = 1;
				}
				else
				{
					Quad = 2;
				}
			}
			else 
			{
				if(diff.y > 0)
				{
					Quad = 4;
				}
				else
				{
					Quad = 3;
				}
			}
		}
		else
		{
			if(diff.x > 0)
			{
				if(diff.y > 0)
				{
					Quad = 3;
				}
				else
				{
					Quad = 4;
				}
			}
			else 
			{
				if(diff.y > 0)
				{
					Quad = 2;
				}
				else
				{
					Quad = 1;
				}
			}
		}

		return Quad;
	}

	bool HasDirectionFlipped(Vector3 diff, Vector3 lastDir)
	{
		if(diff.x != 0 && diff.y != 0)
		{
			float Dot = Vector3.Dot(diff.normalized, lastDir.normalized);
			Debug.Log("Dot:" + Dot);

			if(Dot < 0)
			{
				return true;
			}
		}

		return false;
	}
}
