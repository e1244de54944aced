/*
 * Passes a ripple request on to the assigned HUDFinger's own StartRipple.
 */
using UnityEngine;

public class HUDRipple : MonoBehaviour {

    public HUDFinger TheFinger;

    public void StartRipple()
    {
        TheFinger.StartRipple();
    }
}
