// Stand-in for Unity's uGUI components (Graphic, Image, CanvasGroup): they hold what the game sets.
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
    public class Image : Graphic
    {
        public Sprite sprite;
    }
}
