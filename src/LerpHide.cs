/*
 * shown runs from 1, at the position recorded in Awake, to 0, at that position plus hiddenOffset,
 * and each frame moves at speed units per second.
 */
using UnityEngine;

/// <summary>
/// Slides a pane between its shown position and one offset by hiddenOffset.
/// </summary>
[System.Serializable]
public class LerpHide : MonoBehaviour
{
    public Vector2 hiddenOffset = new Vector2(0, -600);
    public float speed = 6f;
    private Vector2 shownPosition;
    private float shown = 1f;
    private float target = 1f;

    void Awake()
    {
        // The transform must be a RectTransform, or this cast throws.
        shownPosition = ((RectTransform)transform).anchoredPosition;
    }

    public void Show(bool show)
    {
        Show(show, false);
    }

    public void Show(bool show, bool instant)
    {
        target = show ? 1f : 0f;
        if (instant) shown = target;
        Apply();
    }

    void Update()
    {
        // At shown 0.5 with the default offset, the pane sits 300 units below its shown position.
        shown = Mathf.MoveTowards(shown, target, speed * Time.deltaTime);
        Apply();
    }

    private void Apply()
    {
        ((RectTransform)transform).anchoredPosition = shownPosition + hiddenOffset * (1f - shown);
    }
}
