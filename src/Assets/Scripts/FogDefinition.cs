/*
 * Clones the fog material once per component and writes this object's height, the fog depth, the
 * fog colour and a theme's colours and texture into that copy; repeated ApplyFog calls reuse the
 * copy and refresh its values.
 */
using UnityEngine;

public class FogDefinition : MonoBehaviour {

	public Material FogMaterial;
	public Color FogColour = new Color(0.5f, 0.5f, 0.5f);

	public Transform FogBottom;

	[System.NonSerialized]
	public Material FogMaterialInstance;

	static int FogIndex = 0;
	
	public void ApplyFog(ThemeDefinition theme)
	{
		//clone the material to create a new instance
		if(FogMaterialInstance == null && FogMaterial != null)
		{
			FogMaterialInstance = new Material(FogMaterial);

			FogIndex ++;
		}

		if(FogMaterialInstance != null)
		{
			FogMaterialInstance.name = "TP_FOG_" + FogIndex;

			FogMaterialInstance.SetFloat("_FogTop", transform.position.y);
			// Depth is the drop from this object to FogBottom, e.g. heights 10 and 4 give 6.
			FogMaterialInstance.SetFloat("_FogDist", transform.position.y - FogBottom.position.y);
			FogMaterialInstance.SetColor("_ColorFog", FogColour);

			FogMaterialInstance.SetColor("_ColorTop", theme.TopColour);
			FogMaterialInstance.SetColor("_ColorLeft", theme.LeftColour);
			FogMaterialInstance.SetColor("_ColorRight", theme.RightColour);
			FogMaterialInstance.SetColor("_Ambient", theme.AmbientColour);
			
			FogMaterialInstance.SetTexture("_MainTex", theme.TexturePage);
		}
	}
}
