// Stand-in for the EZ GUI SpriteText label component: holds its text for the host's screen print.
using UnityEngine;

public class SpriteText : MonoBehaviour, IScreenText
{
    public string text = string.Empty;
    string IScreenText.ScreenText { get { return text; } }
}
