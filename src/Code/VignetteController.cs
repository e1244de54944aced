/*
 * Drives two shader effects on this object's shared material: a fade to or from black through
 * _Fade, and a wash through _WashPower with a blended vignette power. The public fade methods set
 * a start value and arm a 0.75 second timer. Update then steps the fade using real time, so it
 * keeps running while time is scaled to zero. Black fades also drive the SFXOverride mixer
 * parameter. The material is fetched lazily, and each newly loaded level starts with
 * FadeFromBlack.
 */
using UnityEngine;
using UnityEngine.Audio;

public class VignetteController : MonoBehaviour 
{
	float FadeTime = 0;			//How long to do the fade
	float FadeTimer = 0;		//Timer to keep track
	bool FadeIn = false;		//To fade in or out
	bool WashFade;				//Fading into the wash
	bool WashIsOn;				//Whether the wash is on
	float FadeAmount = 0;		//Fade amount
	Material VignetteMat;		//The vignette material
	AudioMixer MasterMixer;		//Master mixer for audio groups
	const float kFadeTime = 0.75f;
	const float kVignetteWashPower = 0.8f;
	/// <summary>
	/// This is static, so every instance shares it. Each fade start resets it, so the first Update
	/// step measures only the time since that fade began.
	/// </summary>
	static float Lastframetime;

	void Start()
	{
		Lastframetime = Time.realtimeSinceStartup;

		if ( SaveLoad.instance )
		{
			MasterMixer = SaveLoad.instance.MasterMixer;
		}
	}

	/// <summary>
	/// ThemeDefinition calls this after writing its vignette values, so an active wash keeps the
	/// wash vignette power.
	/// </summary>
	public void ForcedUpdate()
	{
		if ( WashIsOn )
		{
			VignetteMat.SetFloat( "_VignettePower", kVignetteWashPower );
		}
	}

	public void SetWash( float amount )
	{
		if ( VignetteMat == null )
		{
			GetVignetteMat();
		}

		VignetteMat.SetFloat( "_WashPower", amount );

		// Any nonzero amount counts as on, which lets a later FadeFromWash run.
		if ( amount == 0 )
		{
			WashIsOn = false;
		}
		else
		{
			WashIsOn = true;
		}
	}

	public void FadeToWash()
	{
		Lastframetime = Time.realtimeSinceStartup;

		if ( VignetteMat == null )
		{
			GetVignetteMat();
		}
		
		VignetteMat.SetFloat( "_WashPower", 0 );

		FadeTime = kFadeTime;
		FadeTimer = FadeTime;
		FadeIn = true;
		WashFade = true;
		WashIsOn = true;
	}	
	
	public void FadeFromWash()
	{
		Lastframetime = Time.realtimeSinceStartup;

		// Without an active wash there is nothing to fade back, so the call is ignored.
		if ( WashIsOn )
		{
			if ( VignetteMat == null )
			{
				GetVignetteMat();
			}
			
			FadeTime = kFadeTime;
			FadeTimer = FadeTime;
			FadeIn = false;

			VignetteMat.SetFloat( "_WashPower", 1 );

			WashFade = true;
			WashIsOn = false;
		}
	}

	public void FadeToBlack()
	{
		Lastframetime = Time.realtimeSinceStartup;

		if ( VignetteMat == null )
		{
			GetVignetteMat();
		}
		
		VignetteMat.SetFloat( "_Fade", 1 );
		FadeTime = kFadeTime;
		FadeTimer = FadeTime;
		FadeIn = true;

		WashFade = false;
	}

	public void FadeFromBlack()
	{
		Lastframetime = Time.realtimeSinceStartup;

		if ( VignetteMat == null )
		{
			GetVignetteMat();
		}

		VignetteMat.SetFloat( "_Fade", 0 );
		FadeTime = kFadeTime;
		FadeTimer = FadeTime;
		FadeIn = false;

		WashFade = false;
	}

	void OnApplicationQuit()
	{
	}

	void GetVignetteMat()
	{
		MeshRenderer renderer = GetComponent<MeshRenderer>();
		VignetteMat = renderer.sharedMaterial;
	}

	void OnLevelWasLoaded()
	{
		FadeFromBlack();
	}

	void Update()
	{
		if ( FadeTimer > 0 )
		{
			// percent runs from 1 toward 0 as the timer drains. With FadeIn, FadeAmount follows it
			// from 1 to 0; otherwise it goes from 0 to 1. It is read before this frame's time is
			// subtracted, so the first frame applies the start value.
			float percent = FadeTimer / FadeTime;
			
			if ( FadeIn )
			{
				FadeAmount = percent;
			}
			else
			{
				FadeAmount = 1 - percent;
			}

			//Should be using realtime since we might be paused and we still want to fade
			float deltaTime = Time.realtimeSinceStartup - Lastframetime;
			Lastframetime = Time.realtimeSinceStartup;

			FadeTimer -= deltaTime;


			// The last real-time step usually overshoots zero, so the amount is snapped to the
			// exact end value.
			if ( FadeTimer <= 0 )
			{
				if ( FadeIn )
				{
					FadeAmount = 0;
				}
				else
				{
					FadeAmount = 1;
				}
			}
			
			if ( VignetteMat == null )
			{
				GetVignetteMat();
			}

			if ( WashFade )
			{
				float vpower = 1;
				if ( GameManager.instance )
				{
					vpower = GameManager.instance.CurrentVignettePower;
				}

				// For example, FadeToWash with CurrentVignettePower 1.5 starts with FadeAmount 1,
				// giving power 1.5 and wash 0. It ends with power 0.8 and wash 1.
				float finalpower = Mathf.Lerp( kVignetteWashPower, vpower, FadeAmount );

				VignetteMat.SetFloat( "_WashPower", 1 - FadeAmount );
				VignetteMat.SetFloat( "_VignettePower", finalpower );
			}
			else
			{
				VignetteMat.SetFloat( "_Fade", FadeAmount );
				if ( MasterMixer )
				{
					// This maps FadeAmount 0..1 to -40..0, so 0.5 gives -20. FadeToBlack therefore
					// takes the parameter from 0 down to -40.
					MasterMixer.SetFloat( "SFXOverride", -40 + ( FadeAmount * 40.0f ) );
				}
			}
		}
	}
}
