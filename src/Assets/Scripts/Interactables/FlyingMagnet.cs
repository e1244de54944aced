/*
 * Flies a magnet that carries the player into a level and, later, picks the player up and carries
 * them out. DropOffWithFlyingMagnet and ExitWithFlyingMagnet place the magnet 40 units from the
 * player and choose a target point, then Update runs a state machine. Each frame it eases the
 * magnet toward that state's target with SmoothDamp and reacts once HasReachedTarget reports
 * arrival. Timers hold the magnet in place between stages. Arrival and departure are reported to
 * PlayerScript and, at the end of an exit, to the game master.
 */
using UnityEngine;

public class FlyingMagnet : MonoBehaviour {

	/// <summary>
	/// Every start and end point is placed this many units from the player, along the direction
	/// toward the matching marker transform.
	/// </summary>
	const float kDropoffDist = 40.0f;

	enum MagnetState
	{
		Invalid,
		
		DropOffStart,
		DropOffEnd,
		Idle,

		WaitExitStart,
		ExitStart,
		ExitEnd,
	}

	/// <summary>
	/// Invalid means Update does nothing; both sequences end by returning here.
	/// </summary>
	private MagnetState State;

	public float AttachTime = 2;
	public float DropOffTime = 0.5f;
	public float ExitWaitTime = 1.0f;

	public float SmoothTime = 0.3f;
	public float DistCheck = 0.005f;

	/// <summary>
	/// SmoothDamp's running velocity, carried from frame to frame and shared by every moving state.
	/// </summary>
	private Vector3 Velocity = Vector3.zero;

	/// <summary>
	/// In drop-off, true means the player is still carried and arrival has not yet been handled; in
	/// exit, true means the magnet has reached the player and the attach timer is running.
	/// </summary>
	private bool HasPickedUp;
	private bool ChargingDown;

	public bool ExitOnly;

	public Transform AttachObj;
	public Transform DropStart;
	public Transform DropFinish;
	public Transform ExitStart;
	public Transform ExitFinish;

	public float ChargeDownDist = 5;
	
	private PlayerScript Player;

	public Animator Anim;
	
	private float Timer;

	private Vector3 DropStartPos;
	private Vector3 DropFinishPos;
	private Vector3 DropFinishPosTarget;
	private Vector3 ExitStartPos;
	private Vector3 ExitFinishPos;
	private Vector3 ExitFinishPosTarget;

	private Vector3 PlayerStartPos;

	/// <summary>
	/// Squared DistCheck, so arrival tests avoid a square root; with the default 0.005 it is
	/// 0.000025.
	/// </summary>
	private float DistCheckSq;

	private AudioSource OneShotSFX;
	public AudioClip SFXDropingOff;

	/// <summary>
	/// Returns false and changes nothing on an exit-only magnet. Example: with the player at the
	/// origin and DropStart at (0,10,0), the direction is (0,1,0), so the magnet and player start
	/// at (0,40,0) and descend to the origin.
	/// </summary>
	public bool DropOffWithFlyingMagnet(PlayerScript player)
	{
		if(!ExitOnly)
		{
			Player = player;
			// A save point overrides the landing spot and the facing, so a restarted level lands
			// the player back at the save.
			PlayerStartPos = player.transform.position;

			//if we have a save point then start from the save point
			if(GameMaster.instance && GameMaster.instance.HasSavePoint)
			{
				PlayerStartPos = GameMaster.instance.CurrentSavePos;
				this.transform.rotation = GameMaster.instance.CurrentSaveRot;
				Player.transform.rotation = transform.rotation;

				Debug.Log("Returning to save point");
			}

			Vector3 SaveStartOffset = DropStartPos - PlayerStartPos;
			// If the marker sits exactly on the start position, Unity's Normalize yields zero and
			// the magnet starts on the landing spot.
			SaveStartOffset.Normalize();

			transform.position = PlayerStartPos + (SaveStartOffset * kDropoffDist);
			Player.transform.position = transform.position;
			// The player is parented so it rides along while the magnet moves in DropOffStart.
			Player.transform.SetParent(AttachObj);

			Vector3 SaveEndOffset = DropFinishPos - PlayerStartPos;
			SaveEndOffset.Normalize();

			DropFinishPosTarget = PlayerStartPos + (SaveEndOffset * kDropoffDist);

			State = MagnetState.DropOffStart;

			Player.SetOnMagnet();

			HasPickedUp = true;

			if(DropStart)
			{
				OneShotSFX.clip = SFXDropingOff;
				OneShotSFX.Play();
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// Unlike drop-off, this runs for any magnet, and it activates an exit-only magnet that Awake
	/// hid. The magnet waits ExitWaitTime before moving, so it is placed off to the side first.
	/// </summary>
	public void ExitWithFlyingMagnet(PlayerScript player)
	{
		if(ExitOnly)
		{
			gameObject.SetActive(true);
		}

		Anim.SetInteger("AnimState", 0); 

		HasPickedUp = false;
		Player = player;

		State = MagnetState.WaitExitStart;
		Timer = ExitWaitTime;

		// Positions are measured from where the player is at this call, although ExitStart later
		// chases the player's live position.
		Vector3 PlayerPos = Player.transform.position;

		Vector3 StartDir = ExitStartPos - PlayerPos;
		StartDir.Normalize();
		transform.position = PlayerPos + (StartDir * kDropoffDist);

		Vector3 EndDir = ExitFinishPos - PlayerPos;
		EndDir.Normalize();
		ExitFinishPosTarget = PlayerPos + (EndDir * kDropoffDist);

		transform.rotation = player.transform.rotation;
	}

	// Use this for initialization
	void Awake () {
		// Marker positions are cached once here, so moving the markers afterwards has no effect.
		DistCheckSq = DistCheck * DistCheck;
		if(DropStart)
		{
			DropStartPos = DropStart.position;
		}

		if(DropFinish)
		{
			DropFinishPos = DropFinish.position;
		}

		if(ExitStart)
		{
			ExitStartPos = ExitStart.position;
		}

		if(ExitFinish)
		{
			ExitFinishPos = ExitFinish.position;
		}

		State = MagnetState.Invalid;

		if(ExitOnly)
		{
			gameObject.SetActive(false);
		}

		OneShotSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
	}
	
	// Update is called once per frame
	void Update () 
	{
		

		// Nothing runs until a player is supplied by one of the public entry points or SetPlayer.
		if(Player == null)
		{
			return;
		}

		if(State == MagnetState.Invalid)
		{
			return;
		}

		// The first switch picks a target for the moving states. WaitExitStart has no target, so
		// the magnet stays still during its countdown.
		bool CalculateMove = false;
		Vector3 CurrentPos = transform.position;
		Vector3 TargetPos = Vector3.zero;

		//setup which move to calculate
		switch(State)
		{
			case MagnetState.DropOffStart:

				CalculateMove = true;
				TargetPos = PlayerStartPos;
				break;

			case MagnetState.DropOffEnd:
				CalculateMove = true;
				TargetPos = DropFinishPosTarget;
				break;

			case MagnetState.ExitStart:
				CalculateMove = true;
				TargetPos = Player.transform.position;
				break;

			case MagnetState.ExitEnd:
				CalculateMove = true;
				TargetPos = ExitFinishPosTarget;
				break;
		}

		//smooth magnet towards target position
		bool ReachedTarget = false;

		if(CalculateMove)
		{
			transform.position = Vector3.SmoothDamp(CurrentPos, TargetPos, ref Velocity, SmoothTime);

			if(HasReachedTarget(transform.position, TargetPos))
			{
				ReachedTarget = true;
			}
		}

		//reaction to each state
		switch(State)
		{
			case MagnetState.DropOffStart:

				// The target stays PlayerStartPos after arrival, so ReachedTarget remains true and
				// the DropOffTime countdown below keeps running each frame.
				if(ReachedTarget)
				{
					if(HasPickedUp)
					{
						Anim.SetInteger("AnimState", 1);

						//tell player that they have arrived
						Player.MagnetDropOff();

						HasPickedUp = false;

						Timer = DropOffTime;
					}
					else
					{
						// The countdown only runs while Timer is positive, so the move to
						// DropOffEnd depends on DropOffTime being above zero.
						if(Timer > 0)
						{
							Timer -= Time.deltaTime;

							if(Timer <= 0)
							{
								Anim.SetInteger("AnimState", 0); 

								//player is off the magnet
								Player.MagnetDropped();

								State = MagnetState.DropOffEnd;
							}
						}
					}
				}

				break;

			case MagnetState.DropOffEnd:

				if(ReachedTarget)
				{
					State = MagnetState.Invalid;		//matched in script

					HasPickedUp = false;
				}

				break;

			case MagnetState.WaitExitStart:

				// The countdown only advances while Timer is positive; the next state is set only
				// when it crosses zero.
				if(Timer > 0)
				{
					Timer -= Time.deltaTime;

					if(Timer <= 0)
					{
						State = MagnetState.ExitStart;
						Timer = 0;
					}
				}

				break;

			case MagnetState.ExitStart:

				//get player to attach to magnet
				if(!HasPickedUp)
				{
					// The target is the player's current position, so the magnet follows a moving
					// player until it is within DistCheck.
					if(ReachedTarget)
					{
						Anim.SetInteger("AnimState", 1);
						HasPickedUp = true;
						Timer = AttachTime;

						//tell player that magnet has arrived
						Player.MagnetArrived();
					}
				}
				else
				{
					if(Timer > 0)
					{
						Timer -= Time.deltaTime;

						if(Timer <= 0)
						{
							// Parenting happens only after AttachTime, so the player is not
							// carried during the attach animation.
							Player.transform.SetParent(AttachObj);

							State = MagnetState.ExitEnd;
							ReachedTarget = false;

							Anim.SetInteger("AnimState", 0); 

							// Savable levels show the results screen here, while non-savable
							// levels load the next level when ExitEnd arrives, so a level gets one
							// of the two.
							if(GameMaster.instance && GameMaster.instance.IsCurrentLevelSavable())
							{
								GameMaster.instance.ShowResultsScreen();
							}
						}
					}
				}

				break;

			case MagnetState.ExitEnd:

				if(ReachedTarget)
				{
					//tell game master to go to next scene

					if(GameMaster.instance && !GameMaster.instance.IsCurrentLevelSavable())
					{
						GameManager.instance.FadeAndLoadNextLevel();
					}

					Debug.Log("Reached ExitEnd target");

					State = MagnetState.Invalid;		//matched in script

					HasPickedUp = false;
				}

				break;
		}
	}

	/// <summary>
	/// True when the distance is at most DistCheck, compared as squares.
	/// </summary>
	bool HasReachedTarget(Vector3 pos, Vector3 target)
	{
		Vector3 Offset = pos - target;
		
		float MagSq = Vector3.SqrMagnitude(Offset);
		
		if(MagSq <= DistCheckSq)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Only supplies the player and shows the object; State is left as it was, so nothing moves
	/// until a sequence starts.
	/// </summary>
	public void SetPlayer(PlayerScript player)
	{
		Player = player;

		gameObject.SetActive(true);
	}
}
