using UnityEngine;

public class LiveTiles : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdateTile(int score)
    {
    }
}
