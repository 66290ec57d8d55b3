// Stand-in for Prime31's Google in-app billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo): there
// is no Play Store and no payment; billing is supported, the store lists every product asked for, owns none and refuses
// every purchase as unpaid. Only the host (a test) can mark a product paid, with GoogleIAB.MarkPaidForTest; the game never
// calls it. Events are raised at once.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class GooglePurchase
	{
		public string productId;
	}

	public class GoogleSkuInfo
	{
		public string productId;
	}

	// The plugin's event hub: the callers add and remove their handlers, GoogleIAB raises them
	public static class GoogleIABManager
	{
		public static Action billingSupportedEvent;
		public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static Action<GooglePurchase> purchaseSucceededEvent;
		public static Action<string> purchaseFailedEvent;
	}

	public static class GoogleIAB
	{
		static HashSet<string> paid = new HashSet<string>();	// products the host marked paid

		public static void init(string publicKey)
		{
			Console.WriteLine("[iab] billing supported");
			GoogleIABManager.billingSupportedEvent?.Invoke();
		}

		public static void queryInventory(string[] skus)
		{
			List<GooglePurchase> purchases = new List<GooglePurchase>();
			List<GoogleSkuInfo> skuInfos = new List<GoogleSkuInfo>();
			foreach (string sku in skus)
			{
				skuInfos.Add(new GoogleSkuInfo { productId = sku });
				if (paid.Contains(sku))
				{
					purchases.Add(new GooglePurchase { productId = sku });
				}
			}

			Console.WriteLine("[iab] inventory: " + skuInfos.Count + " listed, " + purchases.Count + " owned");
			GoogleIABManager.queryInventorySucceededEvent?.Invoke(purchases, skuInfos);
		}

		public static void purchaseProduct(string sku)
		{
			if (paid.Contains(sku))
			{
				Console.WriteLine("[iab] purchased " + sku);
				GoogleIABManager.purchaseSucceededEvent?.Invoke(new GooglePurchase { productId = sku });
			}
			else
			{
				Console.WriteLine("[iab] purchase of " + sku + " refused: not paid");
				GoogleIABManager.purchaseFailedEvent?.Invoke("Purchase of " + sku + " refused: not paid");
			}
		}

		// Host/test only: from now on the store treats the product as paid for
		public static void MarkPaidForTest(string sku)
		{
			paid.Add(sku);
		}
	}
}
