using UnityEngine;
using System;
using System.Collections.Generic;

//One of the other games listed in the Dramemex games panel
public class GameItemScript : MonoBehaviour
{
	public UILabel infoLabel;							//The game's banner info text
	public UITexture bannerTexture;						//The game's banner

	private Dictionary<string, object> product;			//The game this item shows
	private string bannerFile = null;					//Its banner image in the cache
	private bool bannerShown = false;

	//////////////////////////////////////////////////////////////////////////
	void Start()
	{
		// Lets a drag that starts on this item scroll the parent scroll view.
		GetComponent<UIDragScrollView>().scrollView = GetComponentInParent<UIScrollView>();
	}

	//////////////////////////////////////////////////////////////////////////
	void Update()
	{
		//Show the banner once it has been loaded (it may still be downloading)
		if (!bannerShown)
		{
			DateTime date;
			// Checked every frame until the banner data is available; once shown, the check stops.
			WWW data = BackgroundLoadManagerScript.instance.GetFileData(bannerFile, out date);
			if (data != null)
			{
				bannerTexture.mainTexture = data.texture;
				bannerShown = true;
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	public void Setup(Dictionary<string, object> productIn)
	{
		product = productIn;
		// bannerFile stays null when the product has no string under the banner key.
		MathsExtentionScript.TryGetValue<string>(product, DramemexConfigControllerScript.bannerImageKey, out bannerFile);

		string infoText;
		bool hasInfoText = MathsExtentionScript.TryGetValue<string>(product, DramemexConfigControllerScript.bannerInfoTextKey, out infoText);
		// The label is hidden when the product has no info text string.
		infoLabel.gameObject.SetActive(hasInfoText);
		if (hasInfoText)
		{
			infoLabel.text = infoText;
		}
	}

	//////////////////////////////////////////////////////////////////////////
	public void OnItemSelected()
	{
		// Clicks count only while the games panel is fully open, not while it is moving or closed.
		if (DramemexGamesPanelScript.instance.GetPanelState() != PanelScript.EState.Open)
		{
			return;
		}
		SFXControllerScript.instance.PlaySound(ESound.Click);
		DramemexGamesPanelScript.instance.SelectItem(product);
	}
}
