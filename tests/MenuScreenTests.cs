/*
 * Tests for the quick-race track picker and the results screen. They drive the screens through the
 * same public methods the menu buttons use, then check texts, sprites, game-mode fields and the
 * loaded level. Each Open loads its state through StateMachine and returns currentState, so it
 * must run before any field is read. Host.Frame and Host.Run advance simulated time so that fades,
 * lerps and scene loads finish before the asserts. Where an earlier step has loaded another level,
 * Start() is called before the next Open.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class QuickRaceTrackTests : SceneTest
{
    /// <summary>
    /// Runs one 0.02 s frame after loading so the screen has done its per-frame setup before a test
    /// reads its texts.
    /// </summary>
    QuickRaceTrackState Open()
    {
        StateMachine.LoadSpawnedState(typeof(QuickRaceTrackState));
        Host.Frame(0.02f);
        return (QuickRaceTrackState)StateMachine.currentState;
    }

    /// <summary>
    /// Passing true includes inactive images. Results come in hierarchy order, so index n of the
    /// returned sprite names belongs to track index n.
    /// </summary>
    static string[] Pips(QuickRaceTrackState screen)
    {
        return screen.GetComponentsInChildren<Image>(true).Where(i => i.name.StartsWith("pip")).Select(i => i.sprite.name).ToArray();
    }

    [Fact]
    public void SelectingAnUnlockedTrackStartsItsQuickRace()
    {
        QuickRaceTrackState screen = Open();
        Assert.Equal("Track 1", screen.trackNameTxt.text);
        Assert.Equal("Day", screen.timeTxt.text);
        Assert.Equal("--:--.-", screen.trackRecordTxt.text);
        // Ten pips: index 0 is selected and unlocked, three more are unlocked and six are locked.
        // Only the first four indexes can be raced.
        Assert.Equal(new[] { "pipUnlockedSelected" }.Concat(Enumerable.Repeat("pipUnlocked", 3)).Concat(Enumerable.Repeat("pipLocked", 6)), Pips(screen));

        // Two steps move from index 0 to 2. Day and night share a track number, so index 2 shows
        // "Track 2". Selecting it is expected to store race_Track 3 (index + 1) and load level
        // "Track2".
        screen.Right();
        screen.Right();
        Assert.Equal("Track 2", screen.trackNameTxt.text);
        screen.Select();
        Assert.True(screen.fadeIntoLoadObject.activeSelf);
        // Two seconds let the fade object finish and the level load complete.
        Host.Run(2f);

        Assert.Equal(gameMode.quickRace, GameManager.game_Mode);
        Assert.Equal(3, GameManager.race_Track);
        Assert.Equal("Track2", Application.loadedLevelName);
    }

    [Fact]
    public void TrackChoiceWrapsBothWaysAndNightFollowsOddIndexes()
    {
        QuickRaceTrackState screen = Open();
        // Left from index 0 wraps to the last index, 9. With two indexes per track, 9 is Track 5,
        // and because it is odd it shows Night and the night sprite.
        screen.Left();
        Assert.Equal(9, MenuLogic.Instance.GetCurrentQRTrackIndex());
        Assert.Equal("Track 5", screen.trackNameTxt.text);
        Assert.Equal("Night", screen.timeTxt.text);
        Assert.Equal(screen.nightSprite, screen.timeOfDayImg.sprite);
        // Right from 9 wraps back to 0. The reflection image follows the main time-of-day image
        // with the day sprite.
        screen.Right();
        Assert.Equal(0, MenuLogic.Instance.GetCurrentQRTrackIndex());
        Assert.Equal(screen.daySprite, screen.timeOfDayReflImg.sprite);
    }

    [Fact]
    public void LockedTrackShowsTheLockAndHidesStart()
    {
        QuickRaceTrackState screen = Open();
        // Four steps reach index 4, the first locked one in the pip pattern. One second lets the
        // lock and start lerps settle.
        for (int i = 0; i < 4; i++) screen.Right();
        Host.Run(1f);

        Assert.Equal("pipLockedSelected", Pips(screen)[4]);
        // Alpha 1 means the lock panel has fully faded in.
        Assert.Equal(1f, screen.lockLerp.GetComponent<CanvasGroup>().alpha);
        Assert.NotEqual(Vector2.zero.x, ((RectTransform)screen.startLerp.transform).anchoredPosition.y);
    }

    [Fact]
    public void MenuGoesToCarSelectAndTheLaunchFlagOpensTrackSelect()
    {
        Open().Menu();
        Host.Run(1f);
        Assert.IsType<QuickRaceCarState>(StateMachine.currentState);

        // Host.Reset and Start rebuild the menu from scratch. With the launch flag set, startup
        // goes straight to track select and must clear the flag so the next start opens the normal
        // menu.
        Host.Reset();
        GameManager.mainMenu_LaunchAtQuickRaceTrackSelect = true;
        Start();
        Assert.IsType<QuickRaceTrackState>(StateMachine.currentState);
        Assert.False(GameManager.mainMenu_LaunchAtQuickRaceTrackSelect);
    }
}

public class ResultsTests : SceneTest
{
    /// <summary>
    /// No frame is run here; the tests call the Display methods directly on the fresh state.
    /// </summary>
    ResultsState Open()
    {
        StateMachine.LoadSpawnedState(typeof(ResultsState));
        return (ResultsState)StateMachine.currentState;
    }

    [Fact]
    public void QuickRaceResultsShowPositionTrackCashRecordsAndRows()
    {
        ResultsState results = Open();
        results.SetQuickRace();
        // Trophies are indexed from zero, so position 2 lights trophies[1] and leaves the
        // first-place trophy off.
        results.DisplayTrophy(2);
        results.DisplayTrack("Track_2", false, true);
        results.DisplayCash(1000, 250, 1250);
        // Each bool flags a new record. The flagged lap record is drawn in selectedColor and the
        // unflagged track record in normalColor.
        results.DisplayRecords("0:31.2", true, "1:45.0", false);
        // The row index is zero-based and shown one-based as the place. The final true marks this
        // row's driver for the highlight colour checked below.
        results.DisplayResult(0, "Alice", "Buggy", "0:31.2", "1:45.0", true);
        results.DisplayResult(1, "Bob", "Truck", "0:32.0", "1:47.5", false);

        Assert.Equal("2nd", results.positionText.text);
        Assert.True(results.trophy.trophies[1].activeSelf);
        Assert.False(results.trophy.trophies[0].activeSelf);
        Assert.Equal(results.timeSprites[1], results.timeImage.sprite);
        Assert.True(results.reverseObject.activeSelf);
        // Cash amounts are shown with a "$" prefix and no thousands separator.
        Assert.Equal(new[] { "$1000", "$250", "$1250" }, new[] { results.careerPrizeText.text, results.careerPickupsText.text, results.careerTotalText.text });
        Assert.Equal(results.selectedColor, results.lapRecordText.color);
        Assert.Equal(results.normalColor, results.trackRecordText.color);
        var rows = results.GetComponentsInChildren<ResultsSlide>();
        Assert.Equal(new[] { "1 Alice", "2 Bob" }, rows.Select(r => r.placeText.text + " " + r.driverText.text));
        Assert.Equal(results.slideBase.highlightColor, rows[0].driverText.color);
    }

    [Fact]
    public void PositionSuffixes()
    {
        ResultsState results = Open();
        // The same positionText is overwritten for each pair of position and expected text.
        foreach (var (position, text) in new[] { (1, "1st"), (2, "2nd"), (3, "3rd"), (4, "4th"), (11, "11th"), (22, "22th") })
        {
            results.DisplayPosition(position);
            Assert.Equal(text, results.positionText.text);
        }
    }

    [Fact]
    public void FewerFinishersHideTheRowsLeftFromMore()
    {
        ResultsState results = Open();
        // Three rows are filled first. SpawnSlides(2) then leaves the third row under the results
        // as an inactive child. The default active-only search sees two rows, while the
        // include-inactive search still finds three.
        for (int i = 0; i < 3; i++) results.DisplayResult(i, "P" + i, "Car", "0:30.0", "1:40.0", false);
        results.SpawnSlides(2);
        results.DisplayResult(0, "A", "Car", "0:30.0", "1:40.0", false);
        results.DisplayResult(1, "B", "Car", "0:30.0", "1:40.0", false);

        Assert.Equal(new[] { "A", "B" }, results.GetComponentsInChildren<ResultsSlide>().Select(r => r.driverText.text));
        Assert.Equal(3, results.GetComponentsInChildren<ResultsSlide>(true).Length);
    }

    [Fact]
    public void ButtonsLoadTheMenuOrRaceAndShowTheLeaderboard()
    {
        // New race loads the empty level and sets the flag that the track-select launch path reads
        // on the next start.
        Open().TapQuickRaceNewRace();
        Host.Run(1.5f);
        Assert.Equal("Track_Empty", Application.loadedLevelName);
        Assert.True(GameManager.mainMenu_LaunchAtQuickRaceTrackSelect);

        Start();
        // race_Track 6 is index 5 in the picker's numbering: the odd index of the third track.
        // Race again therefore loads "Track3_Night".
        GameManager.race_Track = 6;
        Open().TapQuickRaceRaceAgain();
        Host.Run(1.5f);
        Assert.Equal("Track3_Night", Application.loadedLevelName);

        Start();
        Open().TapCareerContinue();
        Host.Run(1.5f);
        Assert.True(GameManager.mainMenu_LaunchAtCareerCupSelect);

        Start();
        Open().TapMultiplayerMenu();
        Host.Run(1.5f);
        Assert.Equal("Track_Empty", Application.loadedLevelName);

        Start();
        ResultsState results = Open();
        // The leaderboard is requested once for each loaded level. Only "Track3_Night" produces a
        // report; "Track6" adds none, so one entry is expected.
        Host.LoadScene("Track3_Night");
        results.TapLeaderboard();
        Host.LoadScene("Track6");
        results.TapLeaderboard();
        Assert.Equal(new[] { "leaderboard screen CgkIo_2zlbUEEAIQBw" }, GooglePlayGames.PlayGamesPlatform.Instance.Reports.Where(r => r.StartsWith("leaderboard")));
    }

    [Fact]
    public void RemovedMultiplayerButtonsComeBackAfterReset()
    {
        ResultsState results = Open();
        // Both methods are static, so the removal outlives this instance and only takes effect
        // when SetMultiplayer runs. It leaves every listed button non-interactable and the first
        // at alpha 0. ResetMpButtons restores them for the next SetMultiplayer.
        ResultsState.RemoveMPReplayButton();
        results.SetMultiplayer();
        Assert.All(results.mpRemoveButtons, b => Assert.False(b.interactable));
        Assert.Equal(0f, results.mpRemoveButtons[0].alpha);

        ResultsState.ResetMpButtons();
        results.SetMultiplayer();
        Assert.All(results.mpRemoveButtons, b => Assert.True(b.interactable && b.alpha == 1f));
    }
}
