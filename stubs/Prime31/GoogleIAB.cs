// Stand-in for Prime31's Google in-app billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo): there
// is no Play Store and no payment; billing is supported, the store lists every product asked for, owns none and refuses
// every purchase as unpaid. Only the host (a test) can mark a product paid, with GoogleIAB.MarkPaidForTest; the game never
// calls it. The store answers half a second (real time) after each call, as the plugin's messages from Java would arrive.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	/// <summary>
	/// This class holds only productId; the real one also carries the order id and purchase token.
	/// </summary>
	public class GooglePurchase
	{
		public string productId;
	}

	public class GoogleSkuInfo
	{
		public string productId;
	}

	// The plugin's manager object: the callers add and remove their handlers; it raises the store's answers
	public class GoogleIABManager : MonoBehaviour
	{
		public static Action billingSupportedEvent;
		public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static Action<GooglePurchase> purchaseSucceededEvent;
		public static Action<string> purchaseFailedEvent;

		const float answerTime = 0.5f;

		static GoogleIABManager instance;

		internal static void Answer(Action answer)
		{
			if (instance == null)
			{
				instance = new GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
				DontDestroyOnLoad(instance.gameObject);
			}
			instance.StartCoroutine(AnswerLater(answer));
		}

		static IEnumerator AnswerLater(Action answer)
		{
			yield return new WaitForSecondsRealtime(answerTime);
			answer();
		}
	}

	public static class GoogleIAB
	{
		static HashSet<string> paid = new HashSet<string>();	// products the host marked paid

		/// <summary>
		/// publicKey is ignored; the real plugin uses it to verify purchase signatures.
		/// </summary>
		public static void init(string publicKey)
		{
			Console.WriteLine("[iab] billing supported");
			GoogleIABManager.Answer(() => GoogleIABManager.billingSupportedEvent?.Invoke());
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
			GoogleIABManager.Answer(() => GoogleIABManager.queryInventorySucceededEvent?.Invoke(purchases, skuInfos));
		}

		public static void purchaseProduct(string sku)
		{
			if (paid.Contains(sku))
			{
				Console.WriteLine("[iab] purchased " + sku);
				GoogleIABManager.Answer(() => GoogleIABManager.purchaseSucceededEvent?.Invoke(new GooglePurchase { productId = sku }));
			}
			else
			{
				Console.WriteLine("[iab] purchase of " + sku + " refused: not paid");
				GoogleIABManager.Answer(() => GoogleIABManager.purchaseFailedEvent?.Invoke("Purchase of " + sku + " refused: not paid"));
			}
		}

		// Host/test only: from now on the store treats the product as paid for (or, given false, as not paid)
		public static void MarkPaidForTest(string sku, bool isPaid = true)
		{
			if (isPaid)
			{
				paid.Add(sku);
			}
			else
			{
				paid.Remove(sku);
			}
		}
	}
}
