/*
 * Tests the store screen, the effect of each product on the saved user, restoring, and the local
 * user data and its merge rules. Purchases and restores run through BillingStore and finish after
 * a simulated delay, so tests advance Host before checking the feedback text. Setting
 * UserAssistant.CurrentUser to null forces the next read to load from saved data, which is how the
 * tests prove a change was saved. PlayerDataTests builds LocalUser values directly and checks
 * Merge and Result.Translate.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANTAVAN.DataStore.Core;
using LANTAVAN.DataStore.Core.Local;
using LANTAVAN.DataStore.Public;
using Stores;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests : SceneTest
{
    /// <summary>
    /// The track picker is loaded first and set as exitState so Back has a screen to return to.
    /// </summary>
    StoreState Open()
    {
        StateMachine.LoadSpawnedState(typeof(QuickRaceTrackState));
        StoreState.exitState = typeof(QuickRaceTrackState);
        StateMachine.LoadSpawnedState(typeof(StoreState));
        return (StoreState)StateMachine.currentState;
    }

    static ProductBtn Slide(StoreState store, Product product)
    {
        // Single throws unless exactly one button sells the product.
        return store.GetComponentsInChildren<ProductBtn>().Single(b => b.GetData().type == product);
    }

    [Fact]
    public void UnpaidPurchaseShowsTheErrorAndChangesNothing()
    {
        StoreState store = Open();
        Assert.Equal(10, store.GetComponentsInChildren<ProductBtn>().Length);
        Assert.Equal("$0", store.careerCash.text);

        store.Purchase(Slide(store, Product.Career30k));
        // A second purchase started while the first is processing leaves the group locked. Only
        // one failure is expected in analytics.
        store.Purchase(Slide(store, Product.Career60k));
        Assert.Equal("Processing...", store.feedbackText.text);
        Assert.False(store.group.interactable);
        Host.Run(1.5f);

        // After 1.5 s an unpaid product fails with PaymentDeclined, shown in the error colour, and
        // the store unlocks.
        Assert.Equal("Purchase Failed: PaymentDeclined", store.feedbackText.text);
        Assert.Equal(store.errorColour, store.feedbackText.color);
        Assert.True(store.group.interactable);
        Assert.Equal(1, Host.Log.Count(l => l == "Analytics: Purchasing:PurchaseFailed"));
        Assert.Equal(0, GameStateAssistant.CareerCash);
        // Nothing is saved on failure: no LocalUser.dat exists.
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "LocalUser.dat")));
    }

    [Fact]
    public void PaidPurchaseIsAppliedAndSaved()
    {
        StoreState store = Open();
        // Marks "career30k" as paid, so this purchase succeeds.
        BillingStore.RecordPaidProduct("career30k");
        store.Purchase(Slide(store, Product.Career30k));
        Host.Run(1.5f);

        Assert.Equal("Purchase Success!", store.feedbackText.text);
        Assert.Equal(store.successColour, store.feedbackText.color);
        Assert.Equal("$30000", store.careerCash.text);
        Assert.True(Logged("Analytics: Purchasing:Products:Career30k") && Logged("Analytics: Purchasing:PurchaseSucceeded"));
        // Reloading from saved data still gives 30000, so the cash was saved.
        UserAssistant.CurrentUser = null;
        Assert.Equal(30000, GameStateAssistant.CareerCash);
    }

    [Fact]
    public void ProductsUnlockWhatTheyName()
    {
        // DoubleWinnings sets the multiplier to 2. UnlockCars sets its flag and adds the Racer and
        // SuperCar unlock keys.
        StoreState.ApplyProduct(Product.DoubleWinnings, false);
        StoreState.ApplyProduct(Product.UnlockCars, false);
        LocalUser user = UserAssistant.CurrentUser;
        Assert.Equal(2f, user.WinningsMultiplier);
        Assert.Equal(1, user.UnlockCars);
        Assert.Equal(new[] { "Racer_unlocked", "SuperCar_unlocked" }, user.CarUnlocks.Keys.OrderBy(k => k));

        // AllAccess grants 1,500,000 cash, unlocks every quick-race track and sets both the tracks
        // and all-things flags. The track unlocks are expected to survive Restart.
        StoreState.ApplyProduct(Product.AllAccess, false);
        Assert.Equal(1500000, user.CareerCash);
        Assert.All(GameManager.quickraceTrackLocked, Assert.False);
        Assert.Equal(1, user.UnlockQuickRace);
        Assert.Equal(1, user.AllTheThings);

        Restart();
        Assert.All(GameManager.quickraceTrackLocked, Assert.False);
    }

    [Fact]
    public void RestoringGrantsNoCashAndNoProductEvent()
    {
        // With the restore flag true, Career1m grants no cash, UnlockTracks still applies, and no
        // product analytics event is logged.
        StoreState.ApplyProduct(Product.Career1m, true);
        StoreState.ApplyProduct(Product.UnlockTracks, true);
        Assert.Equal(0, GameStateAssistant.CareerCash);
        Assert.Equal(1, UserAssistant.CurrentUser.UnlockQuickRace);
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Analytics: Purchasing:Products:"));
    }

    [Fact]
    public void RestoreWithNoneAndWithDurableReceipts()
    {
        StoreState store = Open();
        // With no receipts, restore shows "No Products To Restore".
        store.PurchaseSpecial(SpecialProductType.Restore);
        Assert.Equal("No Products To Restore", store.feedbackText.text);
        Assert.True(Logged("Analytics: Purchasing:Restored:None"));

        // A durable receipt restores the car unlock after reload, while cash stays 0.
        BillingStore.RecordReceipt("unlockcars");
        store.PurchaseSpecial(SpecialProductType.Restore);
        Assert.Equal("Products Restored", store.feedbackText.text);
        UserAssistant.CurrentUser = null;
        Assert.Equal(1, UserAssistant.CurrentUser.UnlockCars);
        Assert.Equal(0, UserAssistant.CurrentUser.CareerCash);

        BillingStore.RecordReceipt("doublewinnings");
        // The iOS restore finishes after a delay, so the test runs 1.5 s before checking.
        store.RestorePurchasesIOS();
        Host.Run(1.5f);
        Assert.Equal("Products Restored", store.feedbackText.text);
        Assert.Equal(2f, UserAssistant.CurrentUser.WinningsMultiplier);
    }

    [Fact]
    public void BackReturnsToTheScreenItCameFromOrTheSpecialAd()
    {
        StoreState store = Open();
        store.Back();
        Host.Run(0.5f);
        Assert.IsType<QuickRaceTrackState>(StateMachine.currentState);

        store = Open();
        // A special ad exit of 2 sends Back to the "CareerAd_2" ad state instead of exitState, and
        // is reset to -1 after use.
        StoreState.specialAdExit = 2;
        store.Back();
        Host.Run(0.5f);
        Assert.IsType<ExtendedAdState>(StateMachine.currentState);
        Assert.Equal("CareerAd_2(Clone)", StateMachine.currentState.name);
        Assert.Equal(-1, StoreState.specialAdExit);
    }

    [Fact]
    public void ProductIdsGoBothWays()
    {
        // Every Product maps to an id that maps back to the same Product.
        foreach (Product product in System.Enum.GetValues(typeof(Product)))
            Assert.Equal(product, ProductList.GetProduct(ProductList.GetProductId(product)));
    }
}

public class PlayerDataTests : SceneTest
{
    public PlayerDataTests() : base(false) { }

    /// <summary>
    /// Only name, cash, car unlocks and championship progress vary. The other arguments are empty
    /// or zero.
    /// </summary>
    static LocalUser User(int cash, Dictionary<string, int> cars, Dictionary<int, List<int>> progress)
    {
        return new LocalUser("P", cash, 1f, 0, cars, new Dictionary<string, int>(), 0, 0, progress, new Dictionary<string, int>());
    }

    [Fact]
    public void SavedUserIsReadBackOnAFreshStart()
    {
        // The true argument saves. Reloading reads back 1234, and a freshly loaded user is not
        // marked changed.
        GameStateAssistant.UpdateCareerCash(1234, true);
        UserAssistant.CurrentUser = null;
        Assert.Equal(1234, GameStateAssistant.CareerCash);
        Assert.False(UserAssistant.CurrentUser.IsChanged);
    }

    [Fact]
    public void MergeKeepsTheLargerValuesAndLongerLists()
    {
        LocalUser mine = User(100, new Dictionary<string, int> { { "a", 1 }, { "b", 5 } }, new Dictionary<int, List<int>> { { 1, new List<int> { 1 } } });
        LocalUser other = User(50, new Dictionary<string, int> { { "b", 7 }, { "c", 2 } }, new Dictionary<int, List<int>> { { 1, new List<int> { 1, 2 } } });
        // Cash keeps the larger value, 100. Car unlocks are unioned, with the shared key "b"
        // taking the larger 7. Progress for key 1 takes the longer list [1, 2].
        mine.Merge(other);

        Assert.Equal(100, mine.CareerCash);
        Assert.Equal(new Dictionary<string, int> { { "a", 1 }, { "b", 7 }, { "c", 2 } }, mine.CarUnlocks);
        Assert.Equal(new List<int> { 1, 2 }, mine.ChampionshipProgress[1]);
    }

    [Fact]
    public void TranslateCopiesTheStatusAndDropsThePayload()
    {
        // Translate copies success, status code and error. Its payload is not carried over: the
        // typed result's 7 becomes 0 after it translates from an untyped result.
        var typed = new Result<int>(false, 7, "404", "missing");
        var plain = new Result();
        plain.Translate(typed);
        Assert.Equal((false, "404", "missing"), (plain.isSuccessful, plain.statusCode, plain.error));

        typed.Translate(new Result(true, "200"));
        Assert.Equal((true, 0, "200"), (typed.isSuccessful, typed.payload, typed.statusCode));
    }
}
