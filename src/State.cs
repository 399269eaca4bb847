using UnityEngine;

/// <summary>
/// A menu screen. Only one is current at a time; StateMachine enters and exits them.
/// </summary>
[System.Serializable]
public class State : MonoBehaviour
{
    public virtual void OnEnter()
    {
        gameObject.SetActive(true);
    }

    public virtual void OnExit()
    {
        gameObject.SetActive(false);
    }
}
