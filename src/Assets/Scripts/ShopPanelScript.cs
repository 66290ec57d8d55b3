using UnityEngine;
using System.Collections.Generic;

/*****************************************************************************
 * ShopPanelScript
 * @brief The shop panel
 *****************************************************************************/
public class ShopPanelScript : PanelScript 
{
	public UIBarSliderScript mainBar;				// The widget bar for the main options
	public UIBarSliderScript optionsBar;			// The widget bar for the main options

	private UIButton noAdsSprite;

	[HideInInspector]
	public ShopItemScript shopItemPrefab;			// Prefab for the shop item
	public UIScrollView scrollView;					// Scroll view containing shop items
	public float itemOffsetX = 247;					// X offset for each new shop item
	public float itemOffsetY = 247;					// Y offset for each new shop item
	public GameObject restoreButton;				// Restore purchases button

	public GameObject noAdsButton;					// Remove ads button
	
	List<ShopItemScript> items = new List<ShopItemScript>();				// All the shop items
	
	public static ShopPanelScript instance {get; private set;}	// Reference to the instance of the script
	
	/*****************************************************************************
	 * Awake
	 * @brief Called when component instance is loaded. Provides singleton support.
	 *****************************************************************************/
	void Awake()
	{
		// Only allow one instance of this GameObject
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}
		else
		{
			instance = this;                            // Set instance
		}

		// Sprite of the remove ads button
		if(noAdsButton != null)
		{
			noAdsSprite = noAdsButton.GetComponent<UIButton>();
		}
	}

	/*****************************************************************************
	 * Start
	 * @breif Called before first frame update. Use for initialization.
	 *****************************************************************************/
	public override void Start () 
	{
		allBars.Add(mainBar);
		allBars.Add(optionsBar);
		
		openOrder.Add (mainBar);
		openOrder.Add (optionsBar);
		
		PopulateShop ();
		
		base.Start ();
	}
	
	/*****************************************************************************
	 * Update
	 * @brief Called every frame.
	 *****************************************************************************/
	public override void Update()
	{
		// Update restore button
		restoreButton.SetActive(IAPControllerScript.instance.RestoreIAPSupported());
		restoreButton.GetComponent<UIButton>().isEnabled = (IAPControllerScript.instance.activityInProgress == false);

		// Check for remove ads button
		noAdsButton.SetActive(IAPControllerScript.instance.IsProductAvailable(EIAPProducts.NoAds) && SaveDataScript.instance.GetIAPPurchaseItem(EIAPProducts.NoAds) == false);
		noAdsButton.GetComponent<UIButton>().isEnabled = (IAPControllerScript.instance.activityInProgress == false);

		base.Update ();
	}
	
	/*****************************************************************************
	 * Open
	 * @brief Open the panel
	 *****************************************************************************/
	public override void Open()
	{
		base.Open ();
		
		// Reset scroll
		scrollView.ResetPosition();

		// Update remove ads image if there is one from config
		if(noAdsSprite != null && ConfigCommonScript.instance != null && ConfigCommonScript.instance.iapNoAdsImage != null)
		{
			noAdsSprite.normalSprite2D = ConfigCommonScript.instance.iapNoAdsImage;
		}

		// Check for remove ads button
		noAdsButton.SetActive(IAPControllerScript.instance.IsProductAvailable(EIAPProducts.NoAds) && SaveDataScript.instance.GetIAPPurchaseItem(EIAPProducts.NoAds) == false);
	}
	
	/*****************************************************************************
	 * PopulateShop
	 * @brief Use the configurtation to populate the shop
	 *****************************************************************************/
	void PopulateShop()
	{
		// Destroy all the child objects
		foreach(ShopItemScript child in items)
		{
			Destroy (child.gameObject);
		}
		items.Clear ();
		
		if(ConfigCommonScript.instance == null)
			return;
		
		// Instantiate each item
		for(int i = 0; i < ConfigCommonScript.instance.names.Length; ++i)
		{
			// Instantiate item
			ShopItemScript item = (ShopItemScript)Instantiate(shopItemPrefab);
			
			// Set transform
			item.transform.parent = scrollView.transform;
			item.transform.localScale = Vector3.one;

			// Set x,y
			item.transform.localPosition = new Vector3((i & 1) == 0 ? -itemOffsetX : itemOffsetX,
			                                           itemOffsetY*( i / 2),
			                                           0);

			// Set shop info
			item.Setup(ConfigCommonScript.instance.names[i],
			           ConfigCommonScript.instance.images[i],
			           ConfigCommonScript.instance.prices[i],
			           ConfigCommonScript.instance.ids[i]);
			
			items.Add (item);
		}
	}
	
	/*****************************************************************************
	 * OnRestoreIAPPress
	 *****************************************************************************/
	public void OnRestoreIAPPress()
	{
		if(GetPanelState() != EState.Open)
			return;
		
		SFXControllerScript.instance.PlaySound(ESound.Click);

		IAPControllerScript.instance.RestorePurchases();
	}

	/*****************************************************************************
	 * OnExitShopPress
	 * @brief The user has pressed exit shop
	 *****************************************************************************/
	public void OnExitShopPress()
	{
		if(GetPanelState() != EState.Open)
			return;
		
		// Play click sound
		SFXControllerScript.instance.PlaySound(ESound.Click);
		
		// Go back to previous panel
		GameControllerScript.instance.PopState();
	}

	/*****************************************************************************
	 * OnFacebookPress
	 *****************************************************************************/
	public void OnFacebookPress()
	{
		if(GetPanelState() != EState.Open)
			return;
		
		// Play click sound
		SFXControllerScript.instance.PlaySound(ESound.Click);

		SocialControllerScript.instance.OpenFacebook ();
	}
	
	/*****************************************************************************
	 * OnTwitterPress
	 *****************************************************************************/
	public void OnTwitterPress()
	{
		if(GetPanelState() != EState.Open)
			return;
		
		// Play click sound
		SFXControllerScript.instance.PlaySound(ESound.Click);

		SocialControllerScript.instance.OpenTwitter ();
	}

	/*****************************************************************************
	 * OnNoAdsPress
	 *****************************************************************************/
	public void OnNoAds()
	{
		if(GetPanelState() != EState.Open)
			return;
		
		// Play click sound
		SFXControllerScript.instance.PlaySound(ESound.Click);

		IAPControllerScript.instance.PurchaseItem(EIAPProducts.NoAds);
	}

	/*****************************************************************************
	 * SelectItem
	 * @brief Select an item 
	 *****************************************************************************/
	public void SelectItem(string itemID)
	{
		// Save the active item
		SaveDataScript.instance.SetActiveItem(itemID);

		// Return to title
		GameControllerScript.instance.SetState(EGameState.Title);
	}
	
	/*****************************************************************************
	 * CanIAffordToBuySomething
	 * @brief Returns trus if this user is able to buy a shop item
	 *****************************************************************************/
	public bool CanIAffordToBuySomething()
	{
		foreach(ShopItemScript item in items)
		{
			if(item.IsUnlocked() == false)
			{
				if(SaveDataScript.instance.GetTokens() >= item.Price())
					return true;
			}
		}
		
		return false;
	}
}
