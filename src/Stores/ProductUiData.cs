/*
 * ProductItem pairs a Product with its shop title, and a ProductUiData asset lists these pairs in
 * display order.
 */
using UnityEngine;

namespace Stores
{
    [System.Serializable]
    public class ProductItem
    {
        public Product type;
        public string title;

        public ProductItem(Product type, string title)
        {
            this.type = type;
            this.title = title;
        }
    }

    /// <summary>
    /// The store's products in the order they are shown.
    /// </summary>
    public class ProductUiData : ScriptableObject
    {
        /// <summary>
        /// These values only seed a newly created asset. Once an asset loads, its saved list, as
        /// edited in the Inspector, replaces them.
        /// </summary>
        public ProductItem[] products = {
            new ProductItem(Product.DoubleWinnings, "Double Winnings"),
            new ProductItem(Product.UnlockCars, "Unlock All Cars"),
            new ProductItem(Product.UnlockTracks, "Unlock All Tracks"),
            new ProductItem(Product.Career30k, "$30,000 Career Cash"),
            new ProductItem(Product.Career60k, "$60,000 Career Cash"),
            new ProductItem(Product.Career100k, "$100,000 Career Cash"),
            new ProductItem(Product.Career200k, "$200,000 Career Cash"),
            new ProductItem(Product.Career500k, "$500,000 Career Cash"),
            new ProductItem(Product.Career1m, "$1,000,000 Career Cash"),
            new ProductItem(Product.AllAccess, "All Access")
        };
    }
}
