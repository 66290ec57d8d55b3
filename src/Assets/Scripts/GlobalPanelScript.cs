using UnityEngine;
using System;
using System.Collections.Generic;

//Panel shown in every state: the token display and the Dramemex button
public class GlobalPanelScript : MonoBehaviour
{
	public ValueAndChangeDisplayScript tokenDisplay;	//Tokens the player has
	public UIButton dramemexButton;						//Opens the Dramemex games panel; shows the advertised game's badge

	private string badgeFile = null;					//Badge of the product chosen for the startup ad

	//////////////////////////////////////////////////////////////////////////
	void Update()
	{
		//Keep the display equal to the saved tokens (AwardTokens shows the changes)
		tokenDisplay.SetValue(SaveDataScript.instance.GetTokens());
	}

	//////////////////////////////////////////////////////////////////////////
	public void NewAdChosen(Dictionary<string, object> product)
	{
		// LoadFile returning false means the badge is not cached yet. It is downloaded first and
		// then loaded from OnBadgeDownload.
		if (MathsExtentionScript.TryGetValue<string>(product, DramemexConfigControllerScript.dramemexBadgeKey, out badgeFile)
			&& !BackgroundLoadManagerScript.instance.LoadFile(badgeFile, OnBadgeLoaded))
		{
			//Not in the cache yet: download it first
			DownloadManagerScript.instance.AddToQueue(badgeFile, OnBadgeDownload, 60, false);
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void OnBadgeDownload(string file, bool success)
	{
		// A failed download leaves the button's current sprite in place.
		if (success)
		{
			BackgroundLoadManagerScript.instance.LoadFile(file, OnBadgeLoaded);
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void OnBadgeLoaded(string file, bool success)
	{
		// A load that finishes after a newer ad has replaced badgeFile is ignored.
		if (success && file == badgeFile)
		{
			DateTime date;
			Texture2D badge = BackgroundLoadManagerScript.instance.GetFileData(file, out date).texture;
			// The sprite covers the whole texture with a centred pivot.
			dramemexButton.normalSprite2D = Sprite.Create(badge, new Rect(0, 0, badge.width, badge.height), new Vector2(0.5f, 0.5f));
		}
	}
}
