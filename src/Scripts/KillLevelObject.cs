using UnityEngine;

public class KillLevelObject : MonoBehaviour {

    public KillLevelObject()
    {
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            PlayerScript player = other.gameObject.GetComponent<PlayerScript>();
            if (player)
            {
                player.KillPlayer();
            }
        }
    }
}
