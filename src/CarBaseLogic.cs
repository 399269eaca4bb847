using UnityEngine;

/// <summary>
/// A car in the race.
/// </summary>
[System.Serializable]
public class CarBaseLogic : MonoBehaviour
{
    public bool disconnected;

    /// <summary>
    /// The car's player has left the game.
    /// </summary>
    public void Disconnected()
    {
        disconnected = true;
        Debug.Log(name + " disconnected");
    }
}
