/*
 * Turns the frontend clock's progress into a chosen entry of GameMaster's SavableLevels, and Play
 * starts that entry's build index. Start gives GameMaster the canvas group when both exist.
 */
using UnityEngine;

public class FrontendHandler : MonoBehaviour
{
    public CanvasGroup TheCanvasGroup;

    private int SelectedLevel = 0;

    // Use this for initialization
    void Start()
    {
        if (TheCanvasGroup && GameMaster.instance)
        {
            GameMaster.instance.SetFrontendGroup(TheCanvasGroup);
        }
    }

    // The clock's share of all the levels picks the savable level
    public void SetClockProgress(float value)
    {
        // A value of 1 gives kNumLevels, past the last entry, and the check below pulls it back to
        // the last one.
        SelectedLevel = Mathf.FloorToInt(value * (float)GameMaster.CommonDefs.kNumLevels);
        if (SelectedLevel >= GameMaster.instance.SavableLevels.Length)
        {
            SelectedLevel = GameMaster.instance.SavableLevels.Length - 1;
        }
    }

    public void Play()
    {
        UIAudioManager.PlayUIAudio(UIAudioManager.UISound.Begin);
        SaveLoad.instance.StartedGame();
        GameMaster.instance.StartGame(GameMaster.instance.SavableLevels[SelectedLevel].Index);
    }
}
