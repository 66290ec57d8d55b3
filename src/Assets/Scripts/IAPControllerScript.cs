using UnityEngine;
using System.Collections.Generic;
using Prime31;

/*****************************************************************************
 * IAPControllerScript
 * @brief In-app purchases through Google Play billing. Added by ConfigCommonScript.
 *****************************************************************************/
public class IAPControllerScript : MonoBehaviour
{
	public static IAPControllerScript instance { get; private set; }	// Reference to the instance of the script

	public bool activityInProgress { get; private set; }				// The store is busy with a purchase or a restore

	bool billingSupported = false;										// The store said billing is supported
	List<string> availableProducts = new List<string>();				// Products the store lists

	void Awake()
	{
		// Only allow one instance of this GameObject
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
	}

	void OnEnable()
	{
		GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceededEvent;
		GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;
	}

	void OnDisable()
	{
		GoogleIABManager.billingSupportedEvent -= BillingSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= QueryInventorySucceededEvent;
		GoogleIABManager.purchaseSucceededEvent -= PurchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= PurchaseFailedEvent;
	}

	void Start()
	{
		GoogleIAB.init(ConfigCommonScript.instance.androidIABPublicKey);
	}

	public bool IsProductAvailable(EIAPProducts product)
	{
		return availableProducts.Contains(ConfigCommonScript.instance.productIDs[(int)product]);
	}

	public bool RestoreIAPSupported()
	{
		return billingSupported;
	}

	public void PurchaseItem(EIAPProducts product)
	{
		activityInProgress = true;
		GoogleIAB.purchaseProduct(ConfigCommonScript.instance.productIDs[(int)product]);
	}

	// Ask the store what is owned; the answer grants it
	public void RestorePurchases()
	{
		activityInProgress = true;
		GoogleIAB.queryInventory(ConfigCommonScript.instance.productIDs);
	}

	// Save the product as bought and apply it
	void GrantProduct(string productId)
	{
		EIAPProducts product = (EIAPProducts)System.Array.IndexOf(ConfigCommonScript.instance.productIDs, productId);
		if(product == EIAPProducts.Invalid)
			return;

		SaveDataScript.instance.SetIAPPurchaseItem(product, true);
		SaveDataScript.instance.Save();

		if(product == EIAPProducts.NoAds)
			AdControllerScript.instance.SuspendAllAdvertising(true);
	}

	#region Google IAB Events
	void BillingSupportedEvent()
	{
		billingSupported = true;
		RestorePurchases();
	}

	void QueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		activityInProgress = false;

		availableProducts.Clear();
		foreach(GoogleSkuInfo sku in skus)
		{
			availableProducts.Add(sku.productId);
		}

		foreach(GooglePurchase purchase in purchases)
		{
			GrantProduct(purchase.productId);
		}
	}

	void PurchaseSucceededEvent(GooglePurchase purchase)
	{
		activityInProgress = false;
		GrantProduct(purchase.productId);
	}

	void PurchaseFailedEvent(string error)
	{
		activityInProgress = false;

		if(Debug.isDebugBuild)
			Debug.Log("purchaseFailedEvent: " + error);
	}
	#endregion
}
