using UnityEngine;

/// <summary>
/// The in-race UI ("UI_InGame(Clone)").
/// </summary>
[System.Serializable]
public class GameUIHandler : MonoBehaviour
{
    /// <summary>
    /// Takes down the results list shown at the end of a race.
    /// </summary>
    public void endRaceResultsList()
    {
        StateMachine.CloseState();
    }
}
