using System;
using Purchasing;

namespace Network
{
    /// <summary>
    /// Buys in-app products through the store service. The receipt it returns is registered with
    /// the data server by the caller.
    /// </summary>
    public static class IAPController
    {
        public class Item
        {
            public string ProductId;
            public string Receipt;
        }

        /// <summary>
        /// Calls back with the bought item, or null when the purchase did not go through.
        /// </summary>
        public static void Buy(string productId, Action<Item> onBought)
        {
            StoreService.Purchase(productId, receipt =>
                onBought(receipt == null ? null : new Item { ProductId = productId, Receipt = receipt }));
        }
    }
}
