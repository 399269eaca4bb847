/*
 * Runs the end-of-race results screen for quick race, career and multiplayer. A static instance,
 * set in OnEnter and cleared in OnExit, lets the static button helpers reach the live screen, and
 * exiting destroys its object. Mode enablers switch which parts are shown, and the Display methods
 * fill records, trophy, position, cash and a growable list of result rows. Each Tap handler first
 * disables the canvas group so a second tap can't fire. It then hides the panes and, after a
 * one-second wait, reloads the race or the empty scene, or it hands off to multiplayer code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class ResultsState : State
{
    /// <summary>
    /// Filled by FindEnablers; each Set* mode method forwards to every entry here.
    /// </summary>
    public ResultsModeEnabler[] modeEnablers;
    public CupTrophy trophy;
    public TextMeshProUGUI positionText;
    public ResultsSlide slideBase;
    public RectTransform slideParent;
    public TextMeshProUGUI lapRecordText;
    public TextMeshProUGUI trackRecordText;
    public TextMeshProUGUI trackNameText;
    public GameObject reverseObject;
    public Image timeImage;
    public Sprite[] timeSprites;
    public GameObject leaderboardButton;
    public TextMeshProUGUI careerPrizeText;
    public TextMeshProUGUI careerPickupsText;
    public TextMeshProUGUI careerTotalText;
    public GameObject doubleDisplay;
    public TextMeshProUGUI careerTrackNameText;
    public GameObject careerReverseObject;
    public Color normalColor;
    public Color selectedColor;
    public CanvasGroup group;
    public LerpHide[] paneLerps;
    [System.NonSerialized]
    private static ResultsState instance;
    /// <summary>
    /// Stays null until SpawnSlides first runs. Index i holds the row for place i + 1.
    /// </summary>
    private List<ResultsSlide> slides;
    public CanvasGroup[] mpRemoveButtons;
    [System.NonSerialized]
    private static bool _removeMpButtons;

    public static void RemoveMPReplayButton()
    {
        _removeMpButtons = true;
        // If no screen is open, this only records the flag and SetMultiplayer hides the buttons
        // later.
        SetMpButtons(false);
    }

    public static void ResetMpButtons()
    {
        // Only clears the flag. Buttons already hidden stay hidden until SetMultiplayer runs
        // again.
        _removeMpButtons = false;
    }

    private static void SetMpButtons(bool visible)
    {
        if (instance == null) return;
            
        for (int i = 0; i < instance.mpRemoveButtons.Length; i++)
        {
            // Hides through alpha and interactable rather than deactivating, so the buttons keep
            // their layout slots.
            instance.mpRemoveButtons[i].alpha = visible ? 1 : 0;
            instance.mpRemoveButtons[i].interactable = visible;
        }
    }
    
    public static ResultsState GetInstance()
    {
        if (instance == null)
        {
            // Falls back to a scene search when OnEnter hasn't run yet. This returns null if no
            // ResultsState exists.
            instance = FindObjectOfType(typeof(ResultsState)) as ResultsState;
            return instance;
        }
            
        return instance;
    }

    public override void OnEnter()
    {
        base.OnEnter();
        instance = this;
        group.interactable = true;
        // Outside multiplayer the panes animate in a frame later; in multiplayer they appear at
        // once.
        if (GameManager.game_Mode != gameMode.multiplayer)
            StartCoroutine(LerpInNextFrame());
        else
            LerpItems(true, true);
    }

    public virtual IEnumerator LerpInNextFrame()
    {
        // Panes snap hidden now, and the animated show waits one frame.
        LerpItems(false, true);
        yield return null;
        LerpItems(true);
    }

    public override void OnExit()
    {
        base.OnExit();
        instance = null;
        // The screen is not reused: leaving it destroys its object.
        Destroy(this.gameObject);
    }

    public virtual void LerpItems(bool show)
    {
        LerpItems(show, false);
    }

    public virtual void LerpItems(bool show, bool instant)
    {
        for (int i = 0; i < paneLerps.Length; i++)
            paneLerps[i].Show(show, instant);
    }

    /// <summary>
    /// Editor helper that collects enablers, including those on inactive children.
    /// </summary>
    [ContextMenu("Assign Child Enablers")]
    public virtual void FindEnablers()
    {
        modeEnablers = GetComponentsInChildren<ResultsModeEnabler>(true);
    }

    [ContextMenu("Set Quick Race")]
    public virtual void SetQuickRace()
    {
        for (int i = 0; i < modeEnablers.Length; i++)
            modeEnablers[i].SetQuickRace();
    }

    [ContextMenu("Set Career")]
    public virtual void SetCareer()
    {
        for (int i = 0; i < modeEnablers.Length; i++)
            modeEnablers[i].SetCareer();
    }

    [ContextMenu("Set Multiplayer")]
    public virtual void SetMultiplayer()
    {
        for (int i = 0; i < modeEnablers.Length; i++)
            modeEnablers[i].SetMultiplayer();

        // Button visibility is only touched in play mode, so the editor menu doesn't alter the
        // buttons.
        if(Application.isPlaying)
            SetMpButtons(!_removeMpButtons);
    }

    [ContextMenu("Set None")]
    public virtual void SetNone()
    {
        for (int i = 0; i < modeEnablers.Length; i++)
            modeEnablers[i].SetNone();
    }

    [ContextMenu("Set All")]
    public virtual void SetAll()
    {
        for (int i = 0; i < modeEnablers.Length; i++)
            modeEnablers[i].SetAll();
    }

    public virtual void TapQuickRaceMenu()
    {
        // Blocks further taps while the one-second transition runs, as in every Tap handler below.
        group.interactable = false;
        LerpItems(false);
        StartCoroutine(ToMenuAfter());
    }

    public virtual IEnumerator ToMenuAfter()
    {
        GameManager.fadeLoadingScreen(0);
        yield return new WaitForSeconds(1.0f);
        Application.LoadLevel("Track_Empty");
    }

    public virtual IEnumerator RestartAfter()
    {
        // Reloads the scene of the current track, so quick race and career share this restart
        // path.
        GameManager.fadeLoadingScreen(GameManager.race_Track);
        yield return new WaitForSeconds(1.0f);
        Application.LoadLevel(GameManager.levelFileNameString(GameManager.race_Track));
    }

    public virtual IEnumerator ToQuickRaceAfter()
    {
        // Flags the main menu to open at track select after the empty scene loads.
        GameManager.mainMenu_LaunchAtQuickRaceTrackSelect = true;
        GameManager.fadeLoadingScreen(0);
        yield return new WaitForSeconds(1.0f);
        Application.LoadLevel("Track_Empty");
    }

    public virtual void TapQuickRaceNewRace()
    {
        group.interactable = false;
        LerpItems(false);
        StartCoroutine(ToQuickRaceAfter());
    }

    public virtual void TapQuickRaceRaceAgain()
    {
        group.interactable = false;
        LerpItems(false);
        StartCoroutine(RestartAfter());
    }

    public virtual IEnumerator ToCareerAfter()
    {
        // Same as the quick-race route, but the menu opens at cup select instead.
        GameManager.mainMenu_LaunchAtCareerCupSelect = true;
        GameManager.fadeLoadingScreen(0);
        yield return new WaitForSeconds(1.0f);
        Application.LoadLevel("Track_Empty");
    }

    public virtual void TapCareerRaceAgain()
    {
        group.interactable = false;
        LerpItems(false);
        StartCoroutine(RestartAfter());
    }

    public virtual void TapCareerContinue()
    {
        group.interactable = false;
        LerpItems(false);
        StartCoroutine(ToCareerAfter());
    }

    public virtual void TapMultiplayerMenu()
    {
        group.interactable = false;

        // If the game mode is no longer multiplayer, this takes the error route: close the session
        // and reload the empty scene.
        if (GameManager.game_Mode != gameMode.multiplayer)
        {
            StartCoroutine(ToMenuMpError());
        }
        else
        {
            StateMachine.CloseState();
            GameManager.showLoadingScreen(0);
            // The session is closed only while connected, unlike the error route, which closes it
            // unconditionally.
            if (NetService.isConnected) NetService.CloseSession();
            Base_GameLogic_NEW.instance.QuitToMain();
        }
    }

    public virtual IEnumerator ToMenuMpError()
    {
        NetService.CloseSession();
        GameManager.showLoadingScreen(0);
        yield return new WaitForSeconds(1.0f);
        Application.LoadLevel("Track_Empty");
    }

    public virtual void TapMultiplayerRaceAgain()
    {
        group.interactable = false;
        StateMachine.CloseState();
        GlobalEventController.RestartMPRace();
    }

    public virtual void TapMultiplayerLobby()
    {
        
        group.interactable = false;

        if (GameManager.game_Mode != gameMode.multiplayer)
        {
            StartCoroutine(ToMenuMpError());
        }
        else
        {
            StateMachine.CloseState();
            GameManager.showLoadingScreen(0);
            GlobalEventController.MPBackToMenu();
        }
    }

    public virtual void DisplayRecords(string lapRecord, bool lapHighlight, string trackRecord, bool trackHighlight)
    {
        lapRecordText.text = lapRecord;
        trackRecordText.text = trackRecord;
        // Highlight picks selectedColor, for example to mark a record set this race.
        lapRecordText.color = lapHighlight ? selectedColor : normalColor;
        trackRecordText.color = trackHighlight ? selectedColor : normalColor;
    }

    public virtual void DisplayTrophy(int position)
    {
        trophy.Display(position);
        DisplayPosition(position);
    }

    public virtual void DisplayPosition(int position)
    {
        string text = null;

        switch (position)
        {
            case 1:
                text = "1st";
                break;
            case 2:
                text = "2nd";
                break;
            case 3:
                text = "3rd";
                break;
            default:
                // Places outside 1 to 3 get "th": 4 gives "4th".
                text = position + "th";
                break;
        }

        positionText.text = text;
    }

    public virtual void DisplayTrack(string trackName, bool dayTime, bool reverse)
    {
        trackNameText.text = trackName;
        // timeSprites needs at least two entries: 0 for day and 1 for night.
        timeImage.sprite = dayTime ? timeSprites[0] : timeSprites[1];
        reverseObject.SetActive(reverse);
    }

    public virtual void DisplayCareerTrack(string trackName, bool reverse)
    {
        careerTrackNameText.text = trackName;
        careerReverseObject.SetActive(reverse);
    }

    public virtual void DisplayCash(int prize, int pickups, int total)
    {
        // Amounts are shown as a plain integer after the dollar sign, so 1500 reads "$1500".
        careerPrizeText.text = "$" + prize;
        careerPickupsText.text = "$" + pickups;
        careerTotalText.text = "$" + total;
    }

    public virtual void DisplayDoubled(bool show)
    {
        doubleDisplay.SetActive(show);
    }

    public virtual void SpawnSlides(int amount)
    {
        SpawnSlides(amount, true);
    }

    public virtual void SpawnSlides(int amount, bool deactivate)
    {
        if (slides == null)
            slides = new List<ResultsSlide>(amount);
        
        // The loop runs to the larger of the request and the current count, so existing rows
        // beyond the request are also hidden. For example, with 3 rows and an amount of 5, it adds
        // two clones and then hides all five; with 5 rows and an amount of 2, it adds none and
        // hides all five.
        for (int i = 0; i < Mathf.Max(amount, slides.Count); i++)
        {
            if (slides.Count <= i)
            {
                if (i == 0)
                {
                    // Row 0 is the template itself, and the other rows are clones placed under
                    // slideParent.
                    slides.Add(slideBase);
                }
                else
                {
                    ResultsSlide newSlide = Instantiate(slideBase) as ResultsSlide;
                    newSlide.transform.SetParent(slideParent, false);
                    slides.Add(newSlide);
                }
            }

            if (deactivate)
            {
                slides[i].gameObject.SetActive(false);
            }
        }
    }

    public virtual void DisplayResult(int placeNum, string driverName, string carName, string fastestLap, string totalTime, bool isHighlight)
    {
        // placeNum is zero-based. If the row is missing, the list grows without hiding rows
        // already shown: placeNum 4 with 3 rows spawns 2 more.
        if (slides == null || placeNum >= slides.Count)
        {
            SpawnSlides(placeNum + 1, false);
        }

        slides[placeNum].gameObject.SetActive(true);
        // The shown place is one higher than the index, so placeNum 0 reads "1".
        slides[placeNum].SetInfo((placeNum + 1).ToString(), driverName, carName, fastestLap, totalTime, isHighlight);
    }

    public virtual void TapLeaderboard()
    {
        // The loaded scene's name is passed as the leaderboard id.
        GameCenterBinding.showLeaderboard(Application.loadedLevelName);
    }
}
