using UnityEngine;

//All the level shaders and materials that a theme colours and animates

public class ShaderDefinitions : MonoBehaviour 
{
	const float kConveyorScrollSpeed = 0.5f;
	const float kInteractPulseTime = 1.0f;

	public Material TPageMat;
	public Material TPageLightmapMat;
	public Material TPageFogMat;
	public Material TPageFogLightmapMat;
	public Material TPageWhite;
	public Material BackGradient;
	public Material RadialLightMaterial;
	public Material ConveyorMaterial;
	public Material InteractiveMaterial;
	public Material GaMaYoMaterial;
	public Material Vignette;
	public Material BackgroundColourMaterial;
	public Material HUDArrowMaterial;
	public Material[] BossMaterials;
	public Material[] SetPieceMaterials;

	float ConveyorOffset;
	float InteractTimer;

	//Scroll the conveyor texture with time
	public void UpdateConveyor()
	{
		ConveyorOffset += Time.deltaTime * kConveyorScrollSpeed;
		ConveyorOffset -= Mathf.Floor( ConveyorOffset );
		ConveyorMaterial.SetFloat( "_ScrollOffset", ConveyorOffset );
	}

	//Nothing in the levels gives a damage value to animate
	public void UpdateDamage()
	{
	}

	//Pulse the interactive highlight up and down
	public void UpdateInteract()
	{
		InteractTimer += Time.deltaTime / kInteractPulseTime;
		InteractTimer -= Mathf.Floor( InteractTimer );
		InteractiveMaterial.SetFloat( "_Pulse", 1.0f - Mathf.Abs( ( InteractTimer * 2.0f ) - 1.0f ) );
	}
}
