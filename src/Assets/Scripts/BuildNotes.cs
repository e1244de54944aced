using UnityEngine;

public class BuildNotes : MonoBehaviour
{
    [Multiline(20)]
    public string Notes;

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
