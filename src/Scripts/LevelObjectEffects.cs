/*
 * Swaps this object's mesh material for a theme-adjusted fog material, and returns whether the
 * swap happened.
 */
using UnityEngine;

public class LevelObjectEffects : MonoBehaviour {

	public FogDefinition FogEffect;

    public bool ApplyEffect(ThemeDefinition theme)
    {
        bool effected = false;
        MeshRenderer meshcomp = GetComponent<MeshRenderer>();
        // A mesh renderer, a fog definition and its base fog material must all exist, or nothing
        // changes.
        if (meshcomp != null && FogEffect != null && FogEffect.FogMaterial)
        {
            // ApplyFog runs before the instance is read and assigned below.
            FogEffect.ApplyFog(theme);
            meshcomp.sharedMaterial = FogEffect.FogMaterialInstance;
            effected = true;            
        }

        return effected;
    }
}
