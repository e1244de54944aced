using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIInfoController : MonoBehaviour
{
    public Text InfoText;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetMessage(string text)
    {
		InfoText.text = LanguageManager.Instance.GetTextValue (text);
    }
}
