/*
 * Drives an on-screen finger indicator: SetMode and FinishedHold set Animator bools, while
 * StartRipple arms a timer that Update spends growing the ripple mesh and fading its material.
 * Start must run before the first ripple so that the material is cached.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDFinger : MonoBehaviour
{

    public Transform RippleMesh;
    public Animator AnimComp;
    public float RippleTime = 2f;
    public float RippleScale = 2f;

    private float RippleTimer;
    private Material RippleShader;

    // Use this for initialization
    void Start()
    {
        RippleTimer = 0f;
        MeshRenderer mesh = RippleMesh.GetComponent<MeshRenderer>();
        RippleShader = mesh.sharedMaterial;
    }

    // Update is called once per frame
    void Update()
    {
        // Over RippleTime the ripple grows from 0 to RippleScale while alpha falls from 1. With
        // the defaults, 1.5 s left gives alpha 0.75 and scale 0.5.
        if (RippleTimer > 0f)
        {
            float alpha = RippleTimer / RippleTime;

            float scale = RippleScale * (1f - alpha);
            RippleMesh.localScale = new Vector3(scale, scale, scale);

            RippleTimer -= Time.deltaTime;
            if (RippleTimer <= 0f)
            {
                alpha = 0f;
            }
            RippleShader.SetColor("_Color", new Color(1f, 1f, 1f, alpha));
        }
    }

    public void SetMode(int mode)
    {
        AnimComp.SetBool("FinishedHold", false);
        if (mode == FingerMode.kTouchAndHold)
        {
            //hold down mode
            AnimComp.SetBool("HoldDown", true);
        }
        else if (mode == FingerMode.kMotion)
        {
            //default normal
            AnimComp.SetBool("HoldDown", false);
        }
    }

    public void FinishedHold()
    {
        AnimComp.SetBool("FinishedHold", true);
    }

    public void StartRipple()
    {
        RippleTimer = RippleTime;
    }
}
