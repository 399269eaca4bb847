using UnityEngine;

/// <summary>
/// Shows its object only in the game modes it belongs to.
/// </summary>
[System.Serializable]
public class ResultsModeEnabler : MonoBehaviour
{
    public bool quickRace;
    public bool career;
    public bool multiplayer;

    public void SetQuickRace() { gameObject.SetActive(quickRace); }
    public void SetCareer() { gameObject.SetActive(career); }
    public void SetMultiplayer() { gameObject.SetActive(multiplayer); }
    public void SetNone() { gameObject.SetActive(false); }
    public void SetAll() { gameObject.SetActive(true); }
}
