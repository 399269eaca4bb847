/*
 * Drives the quick-race track picker: on entry it hides and re-shows the panes, bars and fill,
 * hides the load fade, then fills every widget from the track index held by MenuLogic. SetState is
 * the shared refresh that also builds the pip row on first use, and Left and Right call it after
 * MenuLogic changes the index. Menu hides the screen and switches to the car-select state after a
 * short delay, while Select fades in the load overlay and starts the race.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class QuickRaceTrackState : State
{
    public GameObject pip;
    private Image[] pips;
    public Sprite pipUnlocked;
    public Sprite pipUnlockedSelected;
    public Sprite pipLocked;
    public Sprite pipLockedSelected;
    public TMPro.TextMeshProUGUI trackNameTxt;
    public TMPro.TextMeshProUGUI timeTxt;
    public TMPro.TextMeshProUGUI trackRecordTxt;
    public Image trackImg;
    public Image miniMapImg;
    public Image miniMapReflImg;
    public Image timeOfDayImg;
    public Image timeOfDayReflImg;
    public Sprite daySprite;
    public Sprite nightSprite;
    public LerpHide[] paneLerps;
    public LerpHide startLerp;
    public LerpHide[] barLerps;
    public LerpCanvasGroup fillLerp;
    public LerpCanvasGroup lockLerp;
    public LerpCanvasGroup fadeIntoLoadGroup;
    public GameObject fadeIntoLoadObject;
    private bool spawnedPips;

    public override void OnEnter()
    {
        base.OnEnter();
        lockLerp.SetVisibleInstant(false);
        // The instant hide puts the panes in their hidden pose so the animated show on the next
        // line plays from there on every entry; the fill below uses the same pair.
        LerpItems(false, true);
        LerpItems(true);
        LerpFill(false, true);
        LerpFill(true);
        fadeIntoLoadGroup.SetVisibleInstant(false);
        fadeIntoLoadObject.SetActive(false);
        SetState();
    }

    public virtual void SetState()
    {
        // Pips are built once per instance, so later calls only restyle them.
        if(!spawnedPips) SpawnPips();

        int index = MenuLogic.Instance.GetCurrentQRTrackIndex();
        SyncPips(index);
        trackRecordTxt.text = MenuLogic.Instance.GetCurrentQRLapTime();
        startLerp.Show(!MenuLogic.Instance.GetQRTrackLocked(index));
        // The same index selects the art, the map number, the day or night look and the display
        // name, so these tables must line up per track.
        trackImg.sprite = Resources.Load("TrackArt/" + GameManager.TrackArt[index], typeof(Sprite)) as Sprite;
        int mapIndex = GameManager.mapIndexes[index];
        // Map numbers under 10 get a leading zero: 7 loads "MiniMap_Track_07", and 12 loads
        // "MiniMap_Track_12".
        var miniMapSprite = Resources.Load("MiniMaps/MiniMap_Track_" + (mapIndex >= 10 ? mapIndex + string.Empty : "0" + mapIndex), typeof(Sprite)) as Sprite;
        float pivot;

        if (miniMapSprite != null)
        {
            // Converts the sprite's pixel pivot into the 0-to-1 range that RectTransform.pivot
            // expects. For example, a pivot.y of 64 on a 256-pixel-high sprite gives 0.25, so both
            // map images anchor the same way as the sprite.
            pivot = miniMapSprite.pivot.y / miniMapSprite.rect.height;
            miniMapImg.sprite = miniMapSprite;
            miniMapImg.rectTransform.pivot = new Vector2(0.5f, pivot);
            miniMapReflImg.sprite = miniMapSprite;
            miniMapReflImg.rectTransform.pivot = new Vector2(0.5f, pivot);
        }
        else
        {
            miniMapImg.sprite = null;
            miniMapReflImg.sprite = null;
        }
        
        // Even indices are day tracks and odd ones are night tracks: index 4 is "Day" and index 5
        // is "Night".
        bool day = index % 2 == 0;
        Sprite timeSprite = day ? daySprite : nightSprite;
        timeOfDayImg.sprite = timeSprite;
        timeOfDayReflImg.sprite = timeSprite;
        // The display-name table is read one slot past the track index, and the time-of-day suffix
        // is stripped because the time is shown separately.
        string levelName = GameManager.levelDisplayName[index + 1];
        levelName = levelName.Replace(" (Day)", string.Empty);
        levelName = levelName.Replace(" (Night)", string.Empty);
        trackNameTxt.text = levelName;
        timeTxt.text = day ? "Day" : "Night";
        // Frees the track and map sprites that the loads above left unreferenced.
        Resources.UnloadUnusedAssets();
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

    public virtual void LerpFill(bool show)
    {
        LerpFill(show, false);
    }

    public virtual void LerpFill(bool show, bool instant)
    {
        for (int i = 0; i < barLerps.Length; i++)
            barLerps[i].Show(show, instant);
        
        if (instant)
            fillLerp.SetVisibleInstant(show);
        else
            fillLerp.SetVisible(show);
    }

    public virtual void SpawnPips()
    {
        spawnedPips = true;
        int length = GameManager.quickraceTrackLocked.Length;
        // The pip count follows the length of the lock table, one pip per quick-race track.
        pips = new Image[length];

        for (int i = 0; i < length; i++)
        {
            GameObject pipObj = null;

            if (i == 0)
            {
                // The scene's own pip is slot 0 and acts as the template. The clones are parented
                // beside it without keeping world position, so the parent's layout places them.
                pipObj = pip;
            }
            else
            {
                pipObj = Instantiate(pip) as GameObject;
                pipObj.transform.SetParent(pip.transform.parent, false);
            }
            
            pips[i] = pipObj.GetComponent(typeof(Image)) as Image;
        }
    }

    public virtual void SyncPips(int current)
    {
        for (int i = 0; i < pips.Length; i++)
        {
            bool locked = MenuLogic.Instance.GetQRTrackLocked(i);

            if (i == current)
            {
                // The lock overlay reflects only the selected track, so it can change once per
                // sync.
                lockLerp.SetVisible(locked);
                
                if(locked)
                    pips[i].sprite = pipLockedSelected;
                else
                    pips[i].sprite = pipUnlockedSelected;
            }
            else
            {
                if(locked)
                    pips[i].sprite = pipLocked;
                else
                    pips[i].sprite = pipUnlocked;
            }
        }
    }

    public virtual void Left()
    {
        MenuLogic.Instance.QuickRaceTrackSelectLeftArrow();
        SetState();
    }

    public virtual void Right()
    {
        MenuLogic.Instance.QuickRaceTrackSelectRightArrow();
        SetState();
    }

    public virtual void Menu()
    {
        MenuLogic.Beep();
        LerpItems(false);
        LerpFill(false);
        lockLerp.SetVisible(false);
        StartCoroutine(MenuWait());
    }

    public virtual IEnumerator MenuWait()
    {
        // The 0.22-second wait gives the hide animations started in Menu time to run before the
        // state switches.
        yield return new WaitForSeconds(0.22f);
        MenuLogic.Instance.GoToQuickRaceCarSelect();
        StateMachine.LoadSpawnedState(typeof(QuickRaceCarState));
    }

    public virtual void Select()
    {
        LerpItems(false);
        lockLerp.SetVisible(false);
        // The group is snapped invisible before its object is activated, so the fade always starts
        // from transparent.
        fadeIntoLoadGroup.SetVisibleInstant(false);
        fadeIntoLoadObject.SetActive(true);
        fadeIntoLoadGroup.SetVisible(true);
        MenuLogic.Instance.StartQuickRace();
    }
}
