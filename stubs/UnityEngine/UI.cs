// Stand-in for Unity's uGUI components (Graphic, Image, CanvasGroup): they hold what the game sets; an image shows its sprite in the host's screen print.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }
    public class Image : Graphic, IScreenText
    {
        public Sprite sprite;
        string IScreenText.ScreenText { get { return sprite ? "[" + sprite.name + "]" : string.Empty; } }
    }
}
