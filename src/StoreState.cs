/*
 * Runs the in-app store screen: it builds one product button per entry in the data asset, starts
 * purchases through PurchaseHandler, and applies bought or restored products to the saved game
 * state. A purchase blocks input through isProcessing and the canvas group until PurchaseComplete
 * runs, which grants the product remembered in buyBtn and refreshes every button. Restores pass
 * each product through ApplyProduct with restoring set, then OnPurchasesRestored shows feedback
 * and saves once. Leaving the screen waits for the hide lerps, then opens either a career ad state
 * or the state held in exitState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Stores;
using LANTAVAN.DataStore.Core;
using LANTAVAN.DataStore.Public;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using UnityEngine.Purchasing;

[System.Serializable]
public class StoreState : State
{
    public ProductUiData data;
    public ProductBtn baseSlide;
    public Transform slideParent;
    public CanvasGroup group;
    public TextMeshProUGUI feedbackText;
    public Color successColour;
    public Color errorColour;
    [System.NonSerialized]
    public static System.Type exitState;

    private bool isProcessing;
    private List<ProductBtn> slides;
    private ProductBtn buyBtn;
    public TextMeshProUGUI careerCash;
    public LerpHide[] paneLerps;
    public LerpCanvasGroup bgLerp;
    public LerpCanvasGroup midLerp;
    [System.NonSerialized]
    public static int specialAdExit = -1;

    public override void OnEnter()
    {
        // Panels are filled before base.OnEnter.
        SetupPanels();
        base.OnEnter();
        // The panes are snapped hidden here and LerpInAfter shows them one frame later, so they
        // animate in rather than appear already visible.
        LerpItems(false, true);
        StartCoroutine(LerpInAfter());
    }

    public virtual IEnumerator LerpInAfter()
    {
        yield return null;
        LerpItems(true);
    }

    public virtual void SetupPanels()
    {
        feedbackText.text = string.Empty;
        SetPanelStates();
    }

    /// <summary>
    /// Buttons grow to match data.products but are never removed, and slide 0 is baseSlide itself.
    /// Init runs on every button each call, so this also refreshes button states after a purchase
    /// or restore.
    /// </summary>
    public virtual void SetPanelStates()
    {
        if (slides == null)
            slides = new List<ProductBtn>(data.products.Length);
        
        for (int i = 0; i < data.products.Length; i++)
        {
            if (slides.Count <= i)
            {
                if (i == 0)
                {
                    slides.Add(baseSlide);
                }
                else
                {
                    ProductBtn newSlide = GameObject.Instantiate(baseSlide) as ProductBtn;
                    newSlide.transform.SetParent(slideParent, false);
                    slides.Add(newSlide);
                }
            }

            slides[i].Init(data.products[i], this);
        }
        
        // Career cash is re-read here, so cash packs and restores show the new balance once this
        // runs.
        careerCash.text = "$" + GameStateAssistant.CareerCash;
    }

    public virtual void LerpItems(bool show)
    {
        LerpItems(show, false);
    }

    public virtual void LerpItems(bool show, bool instant)
    {
        for (int i = 0; i < paneLerps.Length; i++)
            paneLerps[i].Show(show, instant);
        
        if (instant)
        {
            bgLerp.SetVisibleInstant(show);
            midLerp.SetVisibleInstant(show);
        }
        else
        {
            bgLerp.SetVisible(show);
            midLerp.SetVisible(show);
        }
    }

    public virtual void Purchase(ProductBtn btn)
    {
        // Only one purchase can run at a time. buyBtn is kept so the result can be applied to the
        // right product when the callback arrives.
        if (isProcessing) return;
        buyBtn = btn;
        isProcessing = true;
        group.interactable = false;
        feedbackText.text = "Processing...";
        feedbackText.color = Color.white;

        // Without a PurchaseHandler, the editor simulates a successful purchase after two seconds,
        // and any other platform reports a failure straight away with an error message.
        if (PurchaseHandler.Instance != null)
            PurchaseHandler.Instance.PurchaseProduct(ProductList.GetProductId(btn.GetData().type), PurchaseComplete);
        else
        {
            if (Application.isEditor)
                StartCoroutine(FakePurchase());
            else
                PurchaseComplete("Product Initialisation Failed");
        }
    }

    public virtual IEnumerator FakePurchase()
    {
        yield return new WaitForSeconds(2.0f);
        PurchaseComplete(string.Empty);
    }

    public virtual void PurchaseComplete(string error)
    {
        // The error is read for its length, so callers must pass an empty string, not null, on
        // success.
        if (error.Length == 0)
        {
            feedbackText.color = successColour;
            feedbackText.text = "Purchase Success!";
            StartCoroutine(ResetFeedbackAfterDelay());
            ApplyProduct(buyBtn.GetData().type, false);
            SetPanelStates();
            AnalyticsMediator.FireEvent("Purchasing:PurchaseSucceeded");
        }
        else
        {
            feedbackText.color = errorColour;
            feedbackText.text = error;
            AnalyticsMediator.FireEvent("Purchasing:PurchaseFailed");
        }
        
        // Input is re-enabled on both success and failure, so another purchase can start.
        isProcessing = false;
        group.interactable = true;
    }

    public virtual IEnumerator ResetFeedbackAfterDelay()
    {
        yield return new WaitForSeconds(3.0f);
        feedbackText.text = string.Empty;
    }

    public static void ApplyProduct(Product product, bool restoring)
    {
        Debug.Log("applying product : product");

        // A restore fires no product analytics event, grants no cash and skips the save here.
        // OnPurchasesRestored saves once at the end.
        if(!restoring)
            AnalyticsMediator.FireEvent("Purchasing:Products:" + product);
        
        switch (product)
        {
            case Product.DoubleWinnings:
                DoubleWinnings(true);
                break;
            case Product.UnlockCars:
                UnlockCars(true);
                break;
            case Product.UnlockTracks:
                UnlockTracks(true);
                break;
            case Product.Career30k:
                // Cash packs are consumable, so a restore never grants them again.
                if(!restoring) AddCash(30000);
                break;
            case Product.Career60k:
                if(!restoring) AddCash(60000);
                break;
            case Product.Career100k:
                if(!restoring) AddCash(100000);
                break;
            case Product.Career200k:
                if(!restoring) AddCash(200000);
                break;
            case Product.Career500k:
                if(!restoring) AddCash(500000);
                break;
            case Product.Career1m:
                if(!restoring) AddCash(1000000);
                break;
            // All access grants 1.5 million cash plus every unlock. Its sub-steps pass false for
            // save and rely on the final save here.
            case Product.AllAccess:
                if(!restoring) AddCash(1500000);
                DoubleWinnings(false);
                UnlockCars(false);
                UnlockTracks(false);
                GameStateAssistant.UnlockAllTheThings(true);
                break;
        }

        if(!restoring) UserAssistant.Save(null);
    }

    private static void AddCash(int amount)
    {
        GameStateAssistant.UpdateCareerCash(amount, false);
    }

    private static void DoubleWinnings(bool save)
    {
        GameStateAssistant.SetWinningsMultiplier(2, save);
    }

    private static void UnlockCars(bool save)
    {
        for (int i = 0; i < GameManager.carDisplayName.Length; i++)
        {
            // Only cars with a price above zero are unlocked. Free cars are left as they are.
            if(GameManager.carPurchasePrice[i] > 0)
                GameStateAssistant.UnlockCar(GameManager.carDisplayName[i] + "_unlocked", false);
        }

        GameStateAssistant.UnlockCars(save);
    }

    private static void UnlockTracks(bool save)
    {
        for (int i = 0; i < GameManager.quickraceTrackLocked.Length; i++)
            GameManager.quickraceTrackLocked[i] = false;
        
        GameStateAssistant.UnlockQuickRace(save);
    }

    public virtual void PurchaseSpecial(SpecialProductType type)
    {
        // The Restore case goes through the Android path, which reads durable purchases directly,
        // while RestorePurchasesIOS waits for a PurchaseHandler callback instead.
        switch (type)
        {
            case SpecialProductType.Gift:
                Debug.Log("TODO Friend Gifting");
                break;
            case SpecialProductType.Restore:
                RestorePurchasesAndroid();
                break;
            default:
                Debug.LogError("Trying to use special purchase of unknown type, shouldn't happen.");
                break;
        }
    }

    public virtual void RestorePurchasesIOS()
    {
        // OnPurchasesRestored(bool) is passed as the callback, so the feedback, button refresh and
        // save happen only when PurchaseHandler reports back.
        PurchaseHandler.Instance.RestorePurchases(OnPurchasesRestored);
    }

    public virtual void RestorePurchasesAndroid()
    {
        // Restore reapplies every durable purchase that PurchaseHandler reports. An empty list
        // still counts as a successful restore, with its own message.
        var purchases = PurchaseHandler.Instance.GetDurablePurchases();

        if (purchases.Count == 0)
        {
            AnalyticsMediator.FireEvent("Purchasing:Restored:None");
            OnPurchasesRestored(true, "No Products To Restore");
        }
        else
        {
            for (int i = 0; i < purchases.Count; i++)
            {
                // Each stored purchase id is mapped back to a Product value before it is
                // reapplied.
                var product = ProductList.GetProduct(purchases[i]);
                ApplyProduct(product, true);
            }

            // ApplyProduct skipped its own save for every restored product, so the save in
            // OnPurchasesRestored covers the whole batch.
            OnPurchasesRestored(true);
        }
    }

    public virtual void OnPurchasesRestored(bool succeeded)
    {
        OnPurchasesRestored(succeeded, string.Empty);
    }
    
    public virtual void OnPurchasesRestored(bool succeeded, string text)
    {
        AnalyticsMediator.FireEvent("Purchasing:Restored:" + (succeeded ? "Successfully" : "Unsuccessfully"));
        // Custom text takes priority. Otherwise the message follows the success flag.
        feedbackText.text = string.IsNullOrEmpty(text) ? (succeeded ? "Products Restored" : "Restore Failed") : text;
        // A successful restore shows white text rather than successColour, and a failed one uses
        // errorColour.
        feedbackText.color = succeeded ? Color.white : errorColour;
        // The message is cleared three seconds later by ResetFeedbackAfterDelay.
        StartCoroutine(ResetFeedbackAfterDelay());
        // Buttons are refreshed so restored unlocks show at once.
        SetPanelStates();
        if(succeeded) UserAssistant.Save(null);
    }

    public virtual void Back()
    {
        MenuLogic.Beep();
        LerpItems(false);
        // BackAfter waits 0.22 seconds, so the hide lerps started here can play before the next
        // state loads.
        StartCoroutine(BackAfter());
    }

    public virtual IEnumerator BackAfter()
    {
        yield return new WaitForSeconds(0.22f);

        // The special ad exit takes priority over exitState and is used only once.
        if (specialAdExit >= 0)
        {
            StateMachine.LoadStateResource(typeof(ExtendedAdState), "CareerAd_" + specialAdExit);
            specialAdExit = -1;
        }
        else
        {
            StateMachine.LoadSpawnedState(exitState);
        }
    }
}
