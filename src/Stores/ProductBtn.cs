using TMPro;
using UnityEngine;

namespace Stores
{
    /// <summary>
    /// One product's slide in the store; its buy button calls Buy.
    /// </summary>
    public class ProductBtn : MonoBehaviour
    {
        public TextMeshProUGUI titleText;
        private ProductItem data;
        private StoreState store;

        public void Init(ProductItem item, StoreState storeState)
        {
            data = item;
            store = storeState;
            name = item.type.ToString();
            titleText.text = item.title;
        }

        public ProductItem GetData()
        {
            return data;
        }

        public void Buy()
        {
            store.Purchase(this);
        }
    }
}
