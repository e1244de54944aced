using UnityEngine;

public class TeleportLevelObject : MonoBehaviour {

    public enum TeleportType
    {
        Doorway,
        Chute,
    }

    public TeleportType Type;
    public GameObject TeleportTo;
    public float TeleportTime = 0.5f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


    public void DoTeleport(PlayerScript player)
    {
        if (player)
        {
            player.TeleportTo(TeleportTo, TeleportTime);
        }

    }
}
