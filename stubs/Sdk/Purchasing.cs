// Stand-in for the in-app purchase store service: nothing is ever paid here, so a purchase fails unless a test sets the receipt.
using System;

namespace Purchasing
{
    public static class StoreService
    {
        // A test's own receipt for the next purchase; null means unpaid.
        public static string TestReceipt;

        /// <summary>
        /// Calls back with the purchase receipt, or null when the purchase did not go through.
        /// </summary>
        public static void Purchase(string productId, Action<string> onReceipt)
        {
            string receipt = TestReceipt;
            TestReceipt = null;
            onReceipt(receipt);
        }
    }
}
