/*
 * SetInfo fills the five text fields of one row. It gives all of them one colour: highlightColor
 * when highlight is true, and normalColor otherwise.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// One row of the results table.
/// </summary>
[System.Serializable]
public class ResultsSlide : MonoBehaviour
{
    public TextMeshProUGUI placeText;
    public TextMeshProUGUI driverText;
    public TextMeshProUGUI carText;
    public TextMeshProUGUI fastestLapText;
    public TextMeshProUGUI totalTimeText;
    public Color normalColor = Color.white;
    public Color highlightColor = new Color(1f, 0.8f, 0f);

    public void SetInfo(string place, string driver, string car, string fastestLap, string totalTime, bool highlight)
    {
        placeText.text = place;
        driverText.text = driver;
        carText.text = car;
        fastestLapText.text = fastestLap;
        totalTimeText.text = totalTime;
        // All five fields share this colour, so a highlighted row stands out as a whole.
        Color color = highlight ? highlightColor : normalColor;
        foreach (TextMeshProUGUI text in new[] { placeText, driverText, carText, fastestLapText, totalTimeText })
            text.color = color;
    }
}
