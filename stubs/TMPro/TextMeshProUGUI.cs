// Stand-in for TextMesh Pro's TextMeshProUGUI: holds its text and colour; the text shows in the host's screen print.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic, UnityEngine.IScreenText
    {
        public string text = string.Empty;
        string UnityEngine.IScreenText.ScreenText { get { return text + (color == UnityEngine.Color.white ? string.Empty : " [" + color + "]"); } }
    }
}
