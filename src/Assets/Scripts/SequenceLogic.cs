/*
 * Provides the steps of a scripted scene that other code triggers one at a time: playing
 * animations and audio, parenting the player, switching the main camera between named perspective
 * shots and the orthographic game view, fading the vignette, toggling meshes, and ending the
 * level. Start records the camera's local position and the vignette's scale, and ResetCamera
 * restores both when it goes back to the game camera. ToggleMeshes is read in pairs, with the even
 * entry shown at first and the odd entry hidden, and ToggleMeshOnOff tracks which side of every
 * pair is on. Ending the level passes control to GameManager for timing and to GameMaster for
 * results and loading.
 */
using UnityEngine;

public class SequenceLogic : MonoBehaviour {

	public Animation[] 		AnimObjects;
	public AnimationClip[] 	AnimClips;
	public AudioSource[] 	AudioSources;
	public PlayerScript		PlayerCharacter;
	public PlayerScript		PlayerCharacterInverted;

	public Transform		PlayerAttach;
	public Animator			PlayerIntroCharacter;

	public VignetteController Vignette;

	public GameObject		Background;
	public GameObject		TutorialHUDSpin;
	public GameObject[]		HideMeshes;
	public GameObject[]		ToggleMeshes;

	public float			SmallVignetteScale = 1.0f;

	private Vector3 		InitialCamPos;
	private Vector3 		InitialVignetteScale;

	private bool			ToggleMeshOnOff;


	// Use this for initialization
	void Start () {
		InitialCamPos = Camera.main.transform.localPosition;

        if(TutorialHUDSpin)
        {
            TutorialHUDSpin.SetActive(false);
        }

		if(Vignette)
		{
			InitialVignetteScale = Vignette.transform.localScale;
		}

		// Each step covers one pair. The even entry is shown and the odd one hidden, which is the
		// state ToggleMeshOnOff being true describes.
		for(int i =0; i < ToggleMeshes.Length; i+=2)
		{
			ToggleMeshOnOff = true;
			ToggleMeshes[i+0].SetActive(true);
			ToggleMeshes[i+1].SetActive(false);
		}
	}

	public void PlayAnims() {
		if(AnimObjects.Length>0)
		{
			int count = 0;
			// AnimClips is parallel to AnimObjects: the animation at position i plays the clip at
			// position i by name.
			foreach( Animation anim in AnimObjects)
			{
				anim.Play(AnimClips[count].name);
				Debug.Log("Play clip " + AnimClips[count].name);
				count++;
			}
		}
	}

	/// <summary>
	/// When AnimObjects is empty, the clip at index is played on this object's own Animation
	/// component.
	/// </summary>
	public void PlayAnim(int index) {
		if(AnimObjects.Length>0)
		{
			Animation anim = AnimObjects[index];
			if(anim)
			{
		  		anim.Play(AnimClips[index].name);
				Debug.Log("Play clip " + AnimClips[index].name);
			}	
		}
		else
		{
			Animation anim = gameObject.GetComponent<Animation>();
			if(anim)
			{
		  		anim.Play(AnimClips[index].name);
				Debug.Log("Play clip " + AnimClips[index].name);
			}
		}
	}

	public void PlayAudio(int index) {
		// Indices at or past the end of AudioSources are ignored.
		if(AudioSources.Length>index)
		{
			AudioSources[index].Play();
		}
	}

	public void StopAudio(int index) {
		if(AudioSources.Length>index)
		{
			AudioSources[index].Stop();
		}
	}

	/// <summary>
	/// Parents the player to PlayerAttach, or to this object when PlayerAttach is not set, so the
	/// player moves with the sequence.
	/// </summary>
	public void AttachPlayer() {

		if(PlayerCharacter!=null)
		{
			if(PlayerAttach!=null)
			{
				PlayerCharacter.transform.parent = PlayerAttach;
			}
			else
			{
				PlayerCharacter.transform.parent = transform;
			}
		}
		if(PlayerIntroCharacter!=null)
		{
			if(PlayerAttach!=null)
			{
				PlayerIntroCharacter.transform.parent = PlayerAttach;
			}
			else
			{
				PlayerIntroCharacter.transform.parent = transform;
			}
		}
	}

	public void EnablePlayer() {
		if(PlayerCharacter!=null)
		{
			PlayerCharacter.gameObject.SetActive(true);
			PlayerCharacter.StartPlayer();
		}
	}

	public void DisablePlayer() {
		if(PlayerCharacter!=null)
		{
			PlayerCharacter.TogglePaused();
		}
	}

	public void LoadNextLevel() {
		GameMaster.instance.LoadNextLevel();
	}

	public void FadeToBlack() {
		if(Vignette)
		{
			Vignette.FadeToBlack();
		}
	}

	public void FadeFromBlack() {
		if( Vignette )
		{
			Vignette.FadeFromBlack();
		}
	}

	/// <summary>
	/// Parents the main camera to the named child shot and switches to perspective. The field of
	/// view is 53 unless one of the named shots below overrides it.
	/// </summary>
	public void ChangeCamera(string camName) {
		Debug.Log("ChangeCamera called " + camName);
		Transform trans = transform.FindChild(camName);
		if(trans)
		{
			Camera cam = Camera.main;
			cam.transform.parent = trans;
			float fov = 53.0f;
		
			//Overrides
			//short turn
			if(camName=="Cam_Shot_03_171_253")
			{
				fov = 43.0f;
			}
			//short intro
			else if(camName=="Cam_Shot_04_254_371") {
				// This shot also hides HideMeshes[0].
				HideMesh(0);
				fov = 40.0f;
			} 
			//urban intro
			else if(camName=="Cam_Override/Cam") {
				fov = 45.0f;
			}
			//urban turn
			else if(camName=="Cam_Shot_03_171_371") {
				fov = 40.0f;
			}

			SetPerspectiveCamera(true, fov, cam);
		}
	}

	/// <summary>
	/// Only snaps the camera to the named child; projection and field of view are left as they are.
	/// </summary>
	public void SetCamera(string camName) {
		Debug.Log("SetCamera called " + camName);
		Transform trans = transform.Find(camName);
		if(trans)
		{
			Camera cam = Camera.main;
			cam.transform.parent = trans;
			cam.transform.localPosition = Vector3.zero;
			cam.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, -90.0f, 0.0f));
		}
		else
		{
			Debug.Log("Camera Object not found" );
		}
	}

	public void ResetCamera() {
		Camera cam = Camera.main;
		ShowTutorialHUDSpin();
		// Returns the camera to the GameManager object. The 60 below has no effect, because the
		// orthographic branch never reads fov.
		cam.transform.parent = GameManager.instance.transform;

		if(PlayerIntroCharacter!=null)
		{
			PlayerIntroCharacter.SetBool("IsSleeping", true);
		}

		SetPerspectiveCamera(false, 60.0f, cam);
	}

	public void ToggleMesh() {
		for(int i =0; i < ToggleMeshes.Length; i+=2)
		{
			if(ToggleMeshOnOff)
			{
				ToggleMeshes[i+0].SetActive(false);
				ToggleMeshes[i+1].SetActive(true);
			}
			else
			{
				ToggleMeshes[i+0].SetActive(true);
				ToggleMeshes[i+1].SetActive(false);
			}
		}

		// Flips after the loop, so each call swaps every pair to the other side.
		ToggleMeshOnOff = !ToggleMeshOnOff;
	}

	private void SetPerspectiveCamera(bool OnOff, float fov, Camera cam)
	{
		if(OnOff)
		{
			cam.orthographic = false;
			cam.transform.localPosition = Vector3.zero;
			cam.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, -90.0f, 0.0f));
			cam.fieldOfView = fov;

			if(Vignette)
			{
				// The vignette is stretched to fit the perspective shot. For example, a
				// SmallVignetteScale of 0.5 gives (0.55, 0.9, 0.5).
				Vector3 VignetteLandscapeScale = new Vector3(1.1f, 1.8f, 1.0f);
				Vignette.transform.localScale = VignetteLandscapeScale * SmallVignetteScale;
			}

			if(Background) {
				Background.SetActive(false);
			}
		}
		else
		{
			cam.orthographic = true;
			// Restores the values recorded in Start and resets the rotation to identity.
			cam.transform.localPosition = InitialCamPos;
			cam.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));

			if(Vignette)
			{
				Vignette.transform.localScale = InitialVignetteScale;
			}

			if(Background) {
				Background.SetActive(true);
		    }
		}
	}

	public void TriggerEndSequenceLogic() {
		PlayerCharacter.PlayerExistingLevelWithoutMagnet();
		PlayerCharacterInverted.PlayerExistingLevelWithoutMagnet();

		if(GameMaster.instance)
		{
			// Stops the timer and scores the level through GameManager; this only happens when a
			// GameMaster exists.
			GameManager.instance.CaptureLevelTimer();
		}
	}


	public void EndSequenceResults() {
		// Results are shown only for levels GameMaster reports as savable.
		if(GameMaster.instance && GameMaster.instance.IsCurrentLevelSavable()){
			GameMaster.instance.ShowResultsScreen();
		}
	}

	public void AllowInGameInput() {
		if(GameMaster.instance) {
			GameMaster.instance.SetInGameMovement(true);
		}
	}

	public void DisallowInGameInput() {
		if(GameMaster.instance) {
			GameMaster.instance.SetInGameMovement(false);
		}
	}

	public void ShowTutorialHUDSpin() {
		if(TutorialHUDSpin) {
			TutorialHUDSpin.SetActive(true);
		}
	}

	private void ShowMesh(int index) {
		if(HideMeshes.Length>index)
		{
			HideMeshes[index].SetActive(true);
		}
	}

	private void HideMesh(int index) {
		if(HideMeshes.Length>index)
		{
			HideMeshes[index].SetActive(false);
		}
	}
}
