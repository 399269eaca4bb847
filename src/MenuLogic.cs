/*
 * Awake publishes this component as Instance for the static Beep, and Start consumes the
 * quick-race launch flag. The arrow buttons move a wrapping index over the quick-race tracks. That
 * index plus one is the track number written into GameManager when a race is set up; the race then
 * shows the loading screen and loads the level a second later. The online panels share the
 * facilitator's OnFeedbackMenu flag.
 */
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The main menu's logic ("/MenuLogic"): quick-race track choice and the online connection panels.
/// </summary>
[System.Serializable]
public class MenuLogic : MonoBehaviour
{
    public static MenuLogic Instance;
    public AudioSource beep;
    public GameObject mpErrorPanel;
    public TextMeshProUGUI mpErrorText;
    public GameObject mpFeedbackPanel;
    public TextMeshProUGUI mpFeedbackText;
    public int quickRaceLaps = 3;
    private int qrTrackIndex;
    private string[] feedbackItems = new string[4];

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        MMRGameCenterFacilitator.InitialiseGameService(() => Debug.Log("Game service initialised"));
        if (GameManager.mainMenu_LaunchAtQuickRaceTrackSelect)
        {
            // Cleared at once, so a later return to the menu does not jump to track selection
            // again.
            GameManager.mainMenu_LaunchAtQuickRaceTrackSelect = false;
            StateMachine.LoadSpawnedState(typeof(QuickRaceTrackState));
        }
    }

    public static void Beep()
    {
        // Does nothing when no menu is loaded.
        if (Instance != null) Instance.beep.Play();
    }

    public int GetCurrentQRTrackIndex()
    {
        return qrTrackIndex;
    }

    public void QuickRaceTrackSelectLeftArrow()
    {
        Beep();
        int count = GameManager.quickraceTrackLocked.Length;
        // Adding count before subtracting keeps the value from going negative: from 0 with ten
        // tracks this gives 9.
        qrTrackIndex = (qrTrackIndex + count - 1) % count;
    }

    public void QuickRaceTrackSelectRightArrow()
    {
        Beep();
        qrTrackIndex = (qrTrackIndex + 1) % GameManager.quickraceTrackLocked.Length;
    }

    public bool GetQRTrackLocked(int index)
    {
        return GameManager.quickraceTrackLocked[index];
    }

    /// <summary>
    /// The best lap saved for the current track, or dashes when none is.
    /// </summary>
    public string GetCurrentQRLapTime()
    {
        float lap = PlayerPrefs.GetFloat(GameManager.levelFileNameString(qrTrackIndex + 1) + "_BestLap", 0f);
        if (lap <= 0f) return "--:--.-";
        // A best lap of 75.5 seconds shows as "1:15.5".
        return (int)(lap / 60) + ":" + (lap % 60).ToString("00.0");
    }

    public void GoToQuickRaceCarSelect()
    {
        GameManager.race_Track = qrTrackIndex + 1;
    }

    public void StartQuickRace()
    {
        // A quick race has one player and quickRaceLaps laps.
        GameManager.initisaliseGameState(gameMode.quickRace, qrTrackIndex + 1, quickRaceLaps, 1);
        GameManager.fadeLoadingScreen(GameManager.race_Track);
        StartCoroutine(LoadRaceAfterFade());
    }

    private IEnumerator LoadRaceAfterFade()
    {
        // Gives the loading screen one second before the level load starts.
        yield return new WaitForSeconds(1f);
        Application.LoadLevel(GameManager.levelFileNameString(GameManager.race_Track));
    }

    public void ShowMPError(string error)
    {
        mpErrorText.text = error;
        mpErrorPanel.SetActive(true);
    }

    public void CloseMPErrorPanel()
    {
        mpErrorText.text = string.Empty;
        mpErrorPanel.SetActive(false);
    }

    /// <summary>
    /// Sets one line of the connection feedback panel: {index, text}.
    /// </summary>
    public void SetFeedbackMenuItem(string[] item)
    {
        // item[0] must parse to a number from 0 to 3.
        feedbackItems[int.Parse(item[0])] = item[1];
        // Lines not yet set join as empty lines, and Trim drops blank lines at either end.
        mpFeedbackText.text = string.Join("\n", feedbackItems).Trim();
    }

    public void ChooseMultiplayerFeedback()
    {
        mpFeedbackPanel.SetActive(true);
        MMRGameCenterFacilitator.Instance.OnFeedbackMenu = true;
    }

    public void CancelOnlineConnection()
    {
        mpFeedbackPanel.SetActive(false);
        MMRGameCenterFacilitator.Instance.OnFeedbackMenu = false;
        NetService.CloseSession();
    }

    /// <summary>
    /// Older clients lack the fourth car, so the lobby's car falls back to the first.
    /// </summary>
    public void switchFromSuperCar()
    {
        ConnectionGUI_NEW.MPMenu.switchFromSuperCar();
    }
}
