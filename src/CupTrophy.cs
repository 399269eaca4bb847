using UnityEngine;

/// <summary>
/// Shows the trophy for a podium position (1 to 3) and none for any other.
/// </summary>
[System.Serializable]
public class CupTrophy : MonoBehaviour
{
    public GameObject[] trophies;

    public void Display(int position)
    {
        for (int i = 0; i < trophies.Length; i++)
            trophies[i].SetActive(i == position - 1);
    }
}
