using System.Collections;
using UnityEngine;

/// <summary>
/// The race's own logic on the "GameLogic" object.
/// </summary>
[System.Serializable]
public class Base_GameLogic_NEW : MonoBehaviour
{
    public static Base_GameLogic_NEW instance;
    public float countdownSeconds = 3f;
    public bool raceStarted;

    void Awake()
    {
        instance = this;
    }

    public void QuitToMain()
    {
        Application.LoadLevel("Track_Empty");
    }

    /// <summary>
    /// Starts the race once the countdown, less the message's network lag, has run.
    /// </summary>
    public IEnumerator startMPRaceCountdown(double lag)
    {
        yield return new WaitForSeconds(Mathf.Max(0f, countdownSeconds - (float)lag));
        raceStarted = true;
        Debug.Log("Race started");
    }
}
