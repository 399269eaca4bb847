namespace Stores
{
    /// <summary>
    /// The billing store's id of each product.
    /// </summary>
    public static class ProductList
    {
        public static string GetProductId(Product product)
        {
            return product.ToString().ToLowerInvariant();
        }

        public static Product GetProduct(string id)
        {
            return (Product)System.Enum.Parse(typeof(Product), id, true);
        }
    }
}
