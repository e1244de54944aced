/*
 * Loads the scene named in SubLevelToLoad whenever LoadSubLevel is called.
 */
using UnityEngine;

public class LoadSubLevelObject : MonoBehaviour
{

    public string SubLevelToLoad;

    public void LoadSubLevel()
    {
        // An empty name means no scene is set, so nothing loads.
        if (SubLevelToLoad.Length > 0)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(SubLevelToLoad);
        }

    }
}
