using System;
using System.Collections;
using System.Collections.Generic;
using Stores;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Buys and restores products through the billing store.
/// </summary>
[System.Serializable]
public class PurchaseHandler : MonoBehaviour
{
    public static PurchaseHandler Instance;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Calls back with an empty string once the product is paid for, else with the error.
    /// </summary>
    public void PurchaseProduct(string productId, Action<string> callback)
    {
        StartCoroutine(Purchase(productId, callback));
    }

    private IEnumerator Purchase(string productId, Action<string> callback)
    {
        StoreOperation purchase = BillingStore.InitiatePurchase(productId);
        yield return purchase;
        callback(purchase.failureReason == null ? string.Empty : "Purchase Failed: " + purchase.failureReason);
    }

    public void RestorePurchases(Action<bool> callback)
    {
        StartCoroutine(Restore(callback));
    }

    private IEnumerator Restore(Action<bool> callback)
    {
        StoreOperation restore = BillingStore.RestoreTransactions();
        yield return restore;
        // The store hands each owned product back to the game.
        if (restore.failureReason == null)
            foreach (string productId in GetDurablePurchases())
                StoreState.ApplyProduct(ProductList.GetProduct(productId), true);
        callback(restore.failureReason == null);
    }

    /// <summary>
    /// The ids of the durable products the store reports owned.
    /// </summary>
    public List<string> GetDurablePurchases()
    {
        return new List<string>(BillingStore.ownedProducts);
    }
}
