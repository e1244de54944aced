/*
 * Every frame, writes one named shader property of AnimMaterial, taking Value or ColValue as Type
 * selects, so changes to those fields show up on the material.
 */
using UnityEngine;

public class MaterialAnimator : MonoBehaviour
{
    public enum ParamType
    {
        ParamFloat,
        ParamColour,
    };

    public Material AnimMaterial;
    public string Name;
    public float Value;
    public Color ColValue;
    public ParamType Type;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // With no material assigned, each frame does nothing.
        if (AnimMaterial)
        {
            // Any type other than ParamFloat is written as a colour.
            if (Type == ParamType.ParamFloat)
            {
                AnimMaterial.SetFloat(Name, Value);
            }
            else
            {
                AnimMaterial.SetColor(Name, ColValue);
            }
        }
    }
}
