/*
 * Shows the other games from the config as a scrolling list and handles the panel's button
 * presses. The list is built by PopulateGames, which runs from Awake if products are already
 * parsed and is also called by the config controller after each successful parse. Opening the
 * panel refreshes the installed flags on the shared product dictionaries. Picking an item passes
 * its product back to the config controller, which launches the installed app or opens the
 * product's URL.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DramemexGamesPanelScript : PanelScript
{
	/// <summary>
	/// Holds the same text as the config controller's banner image key; only products with this key
	/// get a list item.
	/// </summary>
	private const string bannerImageKey = "bannerimage";
	
	public static DramemexGamesPanelScript instance { get; private set; }

	public UIBarSliderScript mainBar;
	public UIBarSliderScript optionsBar;

	public GameItemScript gameItemPrefab;
	public UIScrollView scrollView;
	public float itemOffsetY = 247.0f;

	private List<GameItemScript> items = new List<GameItemScript>();

	//////////////////////////////////////////////////////////////////////////
	void Awake()
	{
		// A second copy destroys itself, so the first panel stays the only instance.
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		// DramemexConfigControllerScript.instance must already exist here. The result is null
		// until the config has been parsed, and then the list is filled later, when parsing calls
		// PopulateGames.
		Dictionary<string, object> products = DramemexConfigControllerScript.instance.GetAllProducts();
		if (products != null)
		{
			PopulateGames(products);
		}
	}

	//////////////////////////////////////////////////////////////////////////
	public override void Start()
	{
		// Both bars are registered before base.Start() runs, with mainBar first in the opening
		// order.
		allBars.Add(mainBar);
		allBars.Add(optionsBar);
		openOrder.Add(mainBar);
		openOrder.Add(optionsBar);
		base.Start();
	}

	//////////////////////////////////////////////////////////////////////////
	public override void Open()
	{
		// With no items yet, it calls OpenDramemexGames on the social controller, then still opens
		// the panel.
		if (items.Count <= 0)
		{
			SocialControllerScript.instance.OpenDramemexGames();
		}

		base.Open();
		FlurryControllerScript.instance.LogEvent("ClickedDramemexBadge");
		scrollView.ResetPosition();

		// Only check for installed when opening the panel since it's a somewhat heavy call.
		DramemexConfigControllerScript.instance.CheckForInstalled();
	}

	//////////////////////////////////////////////////////////////////////////
	public void PopulateGames(Dictionary<string, object> products)
	{
		// Old items are destroyed before the ConfigCommonScript check, so a missing common config
		// leaves the list empty instead of stale.
		foreach (GameItemScript item in items)
		{
			Destroy(item.gameObject);
		}
		items.Clear();
		
		if (ConfigCommonScript.instance == null) { return; }

		int itemCount = 0;
		foreach (object productKey in products.Keys)
		{
			string key = Convert.ToString(productKey);
			
			// Skips this game's own entry.
			if (key.CompareTo(DramemexConfigControllerScript.instance.appID) != 0)
			{
				object product;
				if (products.TryGetValue(key, out product))
				{
					Dictionary<string, object> productDict = product as Dictionary<string, object>;
					object bannerImage;
					if (productDict.TryGetValue(bannerImageKey, out bannerImage))
					{
						GameItemScript item = (GameItemScript)Instantiate(gameItemPrefab);
						item.transform.SetParent(scrollView.transform);
						item.transform.localScale = Vector3.one;
						// Items stack by their count, not by key position, so skipped products
						// leave no gaps. For example, with itemOffsetY 247 the third item sits at
						// local y 494.
						item.transform.localPosition = new Vector3(0.0f, itemOffsetY * (float)itemCount, 0.0f);

						item.Setup(productDict);
						items.Add(item);
						itemCount++;
					}
				}
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	public void OnRestoreIAPPress()
	{
		// Each press handler ignores input unless the panel is fully open.
		if (GetPanelState() != EState.Open)
		{
			return;
		}
		SFXControllerScript.instance.PlaySound(ESound.Click);
		IAPControllerScript.instance.RestorePurchases();
	}

	//////////////////////////////////////////////////////////////////////////
	public void OnExitShopPress()
	{
		if (GetPanelState() != EState.Open)
		{
			return;
		}
		SFXControllerScript.instance.PlaySound(ESound.Click);
		GameControllerScript.instance.PopState();
	}

	//////////////////////////////////////////////////////////////////////////
	public void OnFacebookPress()
	{
		if (GetPanelState() != EState.Open)
		{
			return;
		}
		SFXControllerScript.instance.PlaySound(ESound.Click);
		SocialControllerScript.instance.OpenFacebook();
	}

	//////////////////////////////////////////////////////////////////////////
	public void OnTwitterPress()
	{
		if (GetPanelState() != EState.Open)
		{
			return;
		}
		SFXControllerScript.instance.PlaySound(ESound.Click);
		SocialControllerScript.instance.OpenTwitter();
	}

	//////////////////////////////////////////////////////////////////////////
	public void SelectItem(Dictionary<string, object> product)
	{
		DramemexConfigControllerScript.instance.LaunchProduct(product);
	}

	//////////////////////////////////////////////////////////////////////////
	public bool IsReady()
	{
		// True once at least one game item has been created.
		return items.Count > 0;
	}
}
