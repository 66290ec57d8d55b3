using UnityEngine;

/*****************************************************************************
 * ShopItemScript
 * @brief A single item in the shop
 *****************************************************************************/

public class ShopItemScript : MonoBehaviour 
{
	public UI2DSprite itemSprite;					// Image of the item
	public UILabel itemNameLabel;					// Name of the item
	public UILabel itemPriceLabel;					// Price of the item
	public GameObject lockedRoot;					// Locked root GameObject
	public GameObject selectedItem;					// Graphic showing item selected

	int price = 0;									// Price of item
	string itemID = null;							// Item that this represents
	ShopPanelScript shopPanel = null;				// Reference to shop panel

	void Start () 
	{
		// Set the scroll view
		GetComponent<UIDragScrollView>().scrollView = GetComponentInParent<UIScrollView>();

		// Set the parent shopping panel
		shopPanel = GetComponentInParent<ShopPanelScript>();
	}

	void Update()
	{
		// Update lock root
		lockedRoot.SetActive(IsUnlocked() == false);

		string itemSelected = SaveDataScript.instance.GetActiveItem();

		if(ConfigCommonScript.instance != null && ConfigCommonScript.instance.tickAllUnlockedItems == true)
		{
			selectedItem.SetActive(IsUnlocked());
		}
		else
		{
			selectedItem.SetActive(itemSelected != null && itemID.CompareTo(itemSelected) == 0);
		}
	}

	/*****************************************************************************
	 * Setup
	 * @brief Setup the button details from configuration
	 *****************************************************************************/
	public void Setup(string nameIn, Sprite spriteIn, int priceIn, string idIn)
	{
		itemNameLabel.text = nameIn;
		itemSprite.sprite2D = spriteIn;
		price = priceIn;
		itemPriceLabel.text = priceIn.ToString();
		itemID = idIn;

		// Set if theme should be locked
		lockedRoot.SetActive(IsUnlocked() == false);

		string itemSelected = SaveDataScript.instance.GetActiveItem();
		selectedItem.SetActive(itemSelected != null && itemID.CompareTo(itemSelected) == 0);
	}

	/*****************************************************************************
	 * OnItemSelected
	 * @brief The user has selected the item button
	 *****************************************************************************/
	public void OnItemSelected()
	{
		// Check if we are able to press this
		if(shopPanel.GetPanelState() != PanelScript.EState.Open)
			return;

		// Play click sound
		SFXControllerScript.instance.PlaySound(ESound.Click);

		if(IsUnlocked() == false)
		{
			// Prompt with buy
			if(SaveDataScript.instance.GetTokens() >= price)
			{
				AlertPanelScript.instance.Alert(itemNameLabel.text, "Do you want to swap " + price.ToString() + " tokens for this item?", ConfirmBuy, CancelBuy);
			}
		}
		else
		{
			shopPanel.SelectItem(itemID);

			// Force it to be turned on
			selectedItem.SetActive(true);
		}
	}

	/*****************************************************************************
	 * ConfirmBuy
	 * @brief On confirm buy the shopping item
	 *****************************************************************************/
	public void ConfirmBuy()
	{
		// Complete the purchase
		if(SaveDataScript.instance.GetTokens() >= price)
		{
			SaveDataScript.instance.SetTokens(SaveDataScript.instance.GetTokens() - price);
			SaveDataScript.instance.SetShopPurchaseItem(itemID, true);
			
			// Update UI
			lockedRoot.SetActive(SaveDataScript.instance.GetShopPurchaseItem(itemID) == false);
			
			// Auto select
			shopPanel.SelectItem(itemID);
			
			// Force it to be turned on
			selectedItem.SetActive(true);
			
			// Save progress at this point
			SaveDataScript.instance.Save();

			FlurryControllerScript.instance.LogEventWithParameters("ShopBuy", "Item", itemID);
		}
	}
	
	/*****************************************************************************
	 * CancelBuy
	 * @brief On cancel buy the shopping item
	 *****************************************************************************/
	public void CancelBuy()
	{
	}
	
	/*****************************************************************************
	 * IsUnlocked
	 * @brief Returns true if this shopping item is unlocked
	 *****************************************************************************/
	public bool IsUnlocked()
	{
		return ((price == 0) || SaveDataScript.instance.GetShopPurchaseItem(itemID));
	}

	/*****************************************************************************
	 * Price
	 * @brief Returns this items price
	 *****************************************************************************/
	public int Price()
	{
		return price;
	}
}
