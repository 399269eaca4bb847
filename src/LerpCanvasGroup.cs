/*
 * Each frame moves the group's alpha toward 0 or 1 at speed units per second, so with speed 4 a
 * full fade takes a quarter of a second.
 */
using UnityEngine;

/// <summary>
/// Fades its CanvasGroup in or out.
/// </summary>
[System.Serializable]
[RequireComponent(typeof(CanvasGroup))]
public class LerpCanvasGroup : MonoBehaviour
{
    public float speed = 4f;
    private CanvasGroup group;
    private float target = 1f;

    void Awake()
    {
        group = GetComponent<CanvasGroup>();
    }

    public void SetVisible(bool visible)
    {
        target = visible ? 1f : 0f;
    }

    public void SetVisibleInstant(bool visible)
    {
        SetVisible(visible);
        // Skips the fade.
        group.alpha = target;
    }

    void Update()
    {
        group.alpha = Mathf.MoveTowards(group.alpha, target, speed * Time.deltaTime);
    }
}
