using UnityEngine;

public class ThemeDefinition : MonoBehaviour 
{
	public Texture2D TexturePage;						//The texture page to use, if assigned the the renderer will automatically set this 
	public Texture2D ConveyorTexture;					//The new conveyor texture to use if not null
	public Color TopColour = new Color( 203.0f / 255.0f, 197.0f / 255.0f, 192.0f / 255.0f );
	public Color LeftColour = new Color( 214.0f / 255.0f, 214.0f / 255.0f, 140.0f / 255.0f );	
	public Color RightColour = new Color( 181.0f / 255.0f, 150.0f / 255.0f, 150.0f / 255.0f );
	public Color AmbientColour = new Color( 33.0f / 255.0f , 24.0f / 255.0f , 24.0f / 255.0f );
	public Color InteractColour = new Color( 200.0f / 255.0f , 200.0f / 255.0f , 50.0f / 255.0f );	//Colour of an interactive thing
	public Color BackGradient1 = new Color( 203.0f / 255.0f, 197.0f / 255.0f, 192.0f / 255.0f );		//Colours to do the background gradient
	public Color BackGradient2 = new Color( 181.0f / 255.0f, 150.0f / 255.0f, 150.0f / 255.0f );
	public Color VignetteColour = new Color( 0, 0, 0 );
	public float VignettePower = 1.5f;
	public Color VignetteAddColor = new Color( 176 / 255.0f, 107 / 255.0f, 107 / 255.0f );
	public float VignetteAddPower = 0.9f;
	public float VignetteAddTopBottom = 1;
	public float VignetteYOffset = 0;
	public AudioClip ThemeMusic;
	public float BackgroundSaturation = 1f;
	public float BackgroundContrast = 1f;

	public ShaderDefinitions Shaders;				//The reference to all level shaders and materials

	public void UpdateTheme()
	{
		Shaders.UpdateConveyor();
		Shaders.UpdateDamage();
		Shaders.UpdateInteract();
	}

	public void ApplyThemeToShaders()
	{
		//Set all the true textures
		SetColoursOnMaterial( Shaders.TPageMat, true );
		SetColoursOnMaterial( Shaders.TPageLightmapMat, true );
		SetColoursOnMaterial( Shaders.TPageFogMat, true );
		SetColoursOnMaterial( Shaders.TPageFogLightmapMat, true );
		SetColoursOnMaterial( Shaders.TPageWhite, false );

		//Set the background
		if ( Shaders.BackGradient )
		{
			Shaders.BackGradient.SetColor( "_ColorTop", BackGradient1 );
			Shaders.BackGradient.SetColor( "_ColorBot", BackGradient2 );
		}

		//Set the boss colour settings
		foreach( Material testMat in Shaders.BossMaterials )
		{
			SetColoursOnMaterial( testMat, false );
		}

		//Set the spawner colour settings
		foreach ( Material testMat in Shaders.SetPieceMaterials )
		{
			SetColoursOnMaterial( testMat, false );
		}
		
		//Set the radial light
		SetColoursOnMaterial( Shaders.RadialLightMaterial, false );
		
		//Set the conveyor
		SetColoursOnMaterial( Shaders.ConveyorMaterial, false );
		
		//Set the interactive material to the interact colour
		SetColoursOnMaterial( Shaders.InteractiveMaterial, false );
		Shaders.InteractiveMaterial.SetColor( "_InteractColour", InteractColour );
		
		//Set the conveyor texture
		if ( ConveyorTexture )
		{
			Shaders.ConveyorMaterial.SetTexture( "_MainTex", ConveyorTexture );
		}
	
		SetColoursOnMaterial( Shaders.GaMaYoMaterial, false );
		
		//Adjust the shader vignette stuff
		Shaders.Vignette.SetColor( "_VignetteColour", VignetteColour );
		Shaders.Vignette.SetFloat( "_VignettePower", VignettePower );
		Shaders.Vignette.SetFloat( "_YOffset", VignetteYOffset );
		Shaders.Vignette.SetColor( "_AddTopGradient", VignetteAddColor );
		Shaders.Vignette.SetFloat( "_TopGradientPower", VignetteAddPower );
		Shaders.Vignette.SetFloat( "_AddTopBottom", VignetteAddTopBottom );
	
		//Set the background colour correction
		Shaders.BackgroundColourMaterial.SetFloat( "_Saturation", BackgroundSaturation );
		Shaders.BackgroundColourMaterial.SetFloat( "_Contrast", BackgroundContrast );

		//Adjust the minimap arrow colour
		Shaders.HUDArrowMaterial.SetColor( "_Colour", new Color( 1, 1, 1, 190.0f / 255.0f ) );
	
		//Sort out the main camera vignette power
		if ( GameManager.instance )
		{
			GameManager.instance.CurrentVignettePower = VignettePower;
			if ( GameManager.instance.Vignette )
			{
				GameManager.instance.Vignette.ForcedUpdate();
			}
		}
	}

	//Set the colours on a material
	public void SetColoursOnMaterial( Material mat, bool updateTexture )
	{
		if ( mat != null )
		{
			mat.SetColor( "_ColorTop", TopColour );
			mat.SetColor( "_ColorLeft", LeftColour );
			mat.SetColor( "_ColorRight", RightColour );
			mat.SetColor( "_Ambient", AmbientColour );
			if ( updateTexture )
			{
				mat.SetTexture( "_MainTex", TexturePage );
			}
		}
	}
}
