/*
 * Runs one level's scene: it moves the camera, times and scores the level, tracks which
 * interactable objects are moving or acting, and fades out before loading the next level. Awake
 * publishes the static instance and caches the input, vignette and starting camera direction.
 * Camera moves are coroutines that smooth the transform toward TargetCameraPos, and every new move
 * cancels the one before it. Update advances the level timer and the pending level load;
 * CaptureLevelTimer then stops the timer and turns the time into points. Characters read
 * ShouldStopAllCharacters, which depends on the current interacting object and action object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameManager : MonoBehaviour {

	public GameObject 		LevelObj;
	public bool 			StopCharacters;
	public Transform 		FlyingMagnet;
	public float 			CameraDist = 15.0f;
	public GameObject 		SelectionHUD;
	public InteractLevelObject DefaultInteractObject;
	public float 			PressForce = 1.0f;
	public bool				AllowCogChange = true;

	private GameObject 		CurrentInteractingObj;
	private ActionLevelObject CurrentActionObj;
	private List<InteractLevelObject> InteractableObjects = new List<InteractLevelObject>();
	private Transform 		CurrentCameraTarget;
	public VignetteController Vignette;
	public float			CurrentVignettePower = 1.5f;

	private Vector3			CamVel = Vector3.zero;
	private float 			CameraTransitionDuration = 2.5f;
	private float 			QueueLoadNextLevelTimer;
	private float   		LevelTimer;
	private bool   			LevelTimerOn;

	public float  			LevelCompleteTime;
	public float  			PreviousCompleteTime;
	public int    			AwardPoints;

	private LevelInput 		InputController;
	private Vector3 		StartCameraDir;
	private Vector3			TargetCameraPos;

	private AudioSource 	EditorMusic;

	private int 			SelectedInteractableIndex;

	//public static property
	public static GameManager instance { get; private set; }

	/// <summary>
	/// Selects obj by its index in InteractableObjects. If obj was registered more than once, the
	/// last match wins; if it was never registered, the selection is left unchanged.
	/// </summary>
	public void ForceCogChange(InteractLevelObject obj)
	{
		for(int i = 0; i < InteractableObjects.Count; i++)
		{
			if( InteractableObjects[i] == obj)
			{
				SelectedInteractableIndex = i;
			}
		}
	}

	/// <summary>
	/// Runs for three times CameraTransitionDuration and uses the same value as the SmoothDamp
	/// smooth time. For example, a duration of 2.5 gives 7.5 seconds of easing, which lets the
	/// camera settle close to the target before the loop ends.
	/// </summary>
	IEnumerator CameraTransition()
	{
		float t = 0.0f;
		while(t < CameraTransitionDuration*3.0f)
		{
			t+=Time.deltaTime;
            transform.position = Vector3.SmoothDamp(transform.position,TargetCameraPos, ref CamVel, CameraTransitionDuration);
            yield return 0;
		}
	}

	void Update() 
	{
		//Checking Exit Level
		if(QueueLoadNextLevelTimer>0.0f && GameMaster.instance)
		{
			// The countdown only runs while a GameMaster exists, so without one a queued load
			// stays pending. Resetting to zero once it goes negative stops the outer check, so
			// LoadNextLevel is called only once.
			QueueLoadNextLevelTimer -= Time.deltaTime;
			if(QueueLoadNextLevelTimer<0.0f)
			{
				GameMaster.instance.LoadNextLevel();
				QueueLoadNextLevelTimer = 0.0f;
			}
		}

		//Count Time
		if(LevelTimerOn)
		{
			LevelTimer+=Time.deltaTime;
			if(GameMaster.instance)
			{
				// Reports the running time to GameMaster every frame, so any display it drives
				// stays current.
				GameMaster.instance.UpdateLevelTime(LevelTimer);
			}
		}


	}

	public void ResetInput() {
		if(InputController) {
			InputController.ResetPressed();
		}
	}

	public void StartLevelTimer() {
		LevelTimer = 0.0f;
		LevelTimerOn = true;
	}

	/// <summary>
	/// Passing true stops the timer and false resumes it. LevelTimer keeps its value either way;
	/// only StartLevelTimer resets it.
	/// </summary>
	public void PauseLevelTimer(bool OnOff) {
		LevelTimerOn = !OnOff;
	}

	public void CaptureLevelTimer() {
		LevelCompleteTime = LevelTimer;
		LevelTimerOn = false;

		// Scoring is skipped for level index 0.
		if(GameMaster.instance && GameMaster.instance.GetCurrentLevelIndex()>0)
		{
			// Saves the new time and gets back the previous complete time, which points are then
			// scored against.
			PreviousCompleteTime = GameMaster.instance.SaveCurrentLevelTime(LevelCompleteTime);
	
			// The upgrade level is read before and after the points are added. PendingUpgrade is
			// set only when adding these points raised it.
			int PrevUpgradeLevel = GameMaster.instance.GetCurrentUpgradeLevel();
	
			AwardPoints = GameMaster.instance.CalculatePoints(PreviousCompleteTime, LevelCompleteTime);
			SaveLoad.instance.AddPoints(AwardPoints);

			int CurUpgradeLevel = GameMaster.instance.GetCurrentUpgradeLevel();
			if(CurUpgradeLevel>PrevUpgradeLevel)
			{
				GameMaster.instance.PendingUpgrade = true;
			}
			else
			{
				GameMaster.instance.PendingUpgrade = false;
			}
		}
	}

	public void SetCameraTarget(Transform trans, float transDuration, bool force) {
	
		// Asking for the target the camera already follows does nothing unless force is set, so a
		// transition in progress is not restarted.
		if(CurrentCameraTarget!=trans || force)
		{
			CurrentCameraTarget = trans;
			CameraTransitionDuration = transDuration;
			// The camera sits CameraDist back along its starting view direction from the target.
			// For example, a direction of (0,0,1), the default 15 and a target at the origin give
			// (0,0,-15).
			TargetCameraPos = CurrentCameraTarget.position + (-StartCameraDir*CameraDist); 
			// Cancels any transition still running so two coroutines never pull on CamVel at once.
			StopAllCoroutines();
			StartCoroutine(CameraTransition());
		}
	}

	public void SetCameraOffset(Vector3 offset, float transDuration)
	{
		CameraTransitionDuration = transDuration;
	
		// The offset is relative to the camera's current position, not its target.
		// CurrentCameraTarget is not changed, so a later unforced SetCameraTarget with the same
		// target will not move the camera back.
		TargetCameraPos = transform.position + offset;
		StopAllCoroutines();
		StartCoroutine(CameraTransition());
	}

	void  Awake ()
	{
		//Static Instance
		instance = this;

		InputController = gameObject.GetComponent<LevelInput>();
		Vignette = gameObject.GetComponentInChildren<VignetteController>();
		if(Vignette)
		{
			Vignette.SetWash(0.0f);
		}
			
		// StartCameraDir must be set before SetCameraTarget is called, because the target position
		// is computed from it.
		StartCameraDir = transform.localRotation * Vector3.forward;
		if(CurrentCameraTarget!=null)
		{
			SetCameraTarget(CurrentCameraTarget, 1.0f, true);
		}

		LevelManager manager = LevelObj.GetComponent<LevelManager>();
		// Theme music is changed only when the level has a theme track and a GameMaster exists to
		// play it.
		if(manager && manager.Theme.ThemeMusic && GameMaster.instance)
		{
			if(manager.PlayThemeMusic)
				GameMaster.instance.PlayThemeMusic(manager.Theme.ThemeMusic);
			else
				GameMaster.instance.StopThemeMusic();
		}
	}

	void  Start ()
	{
		//Only show the selection hud if we are in Amazon TV
		if(SelectionHUD != null)
		{
			SelectionHUD.SetActive(GameMaster.IsAmazonTV());
		}

		// With no GameMaster in the scene, the level starts at once.
		if( GameMaster.instance== null )
			StartTheLevel();
	}

	public void  SetCurrentInteractingObject ( GameObject obj  ){
		CurrentInteractingObj  = obj;
	}

	/// <summary>
	/// Clears the object only when the one that stopped is still the current one, so a newer object
	/// is not cleared by an older one's stop.
	/// </summary>
	public void  InteractingObjectStoppedMoving ( GameObject obj  ){
		if(CurrentInteractingObj == obj)
		{
			SetCurrentInteractingObject(null);
		}
	}

	public InteractLevelObject  GetCurrentMovingObject (){
		if(CurrentInteractingObj)
		{
			InteractLevelObject interactObject  = CurrentInteractingObj.GetComponent<InteractLevelObject>();
			return interactObject;
		}
		return null;
	}

	public bool  IsInteracting () {
		if(CurrentInteractingObj)
		{
			InteractLevelObject interactObject  = CurrentInteractingObj.GetComponent<InteractLevelObject>();
			if(interactObject)
			{
				return interactObject.Moving();
			}
		}
		return false;
	}
	
	/// <summary>
	/// IgnorePressed skips the StopCharacters flag, but a moving interactable or an active action
	/// object still stops the characters.
	/// </summary>
	public bool	ShouldStopAllCharacters(bool IgnorePressed)  {
		
		if(IsInteracting())
			return true;
		
		if(!IgnorePressed && StopCharacters)
			return true;
		
		if(CurrentActionObj != null)
			return true;
		
		return false;
	}
	
	public bool AllowUnPauseOnForceTouch() {
		
		if(IsInteracting())
			return false;
		
		if(CurrentActionObj != null)
			return false;
		
		return true;
	}

	public void  SetCurrentActionObject ( ActionLevelObject obj  ){
		CurrentActionObj  = obj;
	}

	public bool DropOffWithFlyingMagnet(PlayerScript player) {
		if(FlyingMagnet)
		{
			FlyingMagnet magnet = FlyingMagnet.GetComponent<FlyingMagnet>();
			return magnet.DropOffWithFlyingMagnet(player);
		}
		return false;
	}
	
	public void ExitWithFlyingMagnet(PlayerScript player) {
		if(FlyingMagnet)
		{
			FlyingMagnet magnet = FlyingMagnet.GetComponent<FlyingMagnet>();
			magnet.ExitWithFlyingMagnet(player);
		}
	}

	public void FadeAndLoadNextLevel() {
		if(Vignette)
		{
			Vignette.FadeToBlack();
		}
		// Update loads the next level about one second later, after the fade has had time to run.
		QueueLoadNextLevelTimer = 1.0f;
	}

	public void StartTheLevel() {
		LevelManager manager = LevelObj.GetComponent<LevelManager>();
		manager.StartPlayers();
		if(Vignette)
		{
			Vignette.FadeFromWash();
		}
	}

	public void PlayMofit() {
		MotifPlayer motif = gameObject.GetComponent<MotifPlayer>();
		if(motif)
		{
			motif.ForcePlayMotif(2.0f);
		}
	}
	
	/// <summary>
	/// A duplicate registration is added again. The selection HUD is attached only to the first
	/// object ever registered, and only when the GameMaster platform check passes.
	/// </summary>
	public void RegisterInteractableObject(InteractLevelObject interactable)
	{
		InteractableObjects.Add(interactable);

		//Check for the default starting object
		if(DefaultInteractObject != null && DefaultInteractObject == interactable)
		{
			ForceCogChange(interactable);
		}

		//Attach the selection hud to the first registered object
		if(GameMaster.IsAmazonTV() && SelectionHUD!=null && InteractableObjects.Count == 1)
		{
			interactable.AttachSelectionHUD(SelectionHUD);
		}
	}
}
