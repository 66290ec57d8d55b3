/*
 * A single fullscreen ad overlay that fades in and out by changing its UIPanel alpha. ShowAd
 * checks that the config has an ad ready and that no other fullscreen ad is showing, then fills in
 * the image and text and suspends all other advertising. Update raises the alpha to Open or lowers
 * it to Closed. PressedCancel starts the close, and reaching zero alpha resumes advertising and
 * deactivates the object.
 */
using UnityEngine;

public class DramemexAdPanelScript : MonoBehaviour {
	enum EState {Opening, Open, Closing, Closed};
	
	private EState state;
	
	public UILabel startupText;
	public UITexture adTexture;
	
	public float fadeSpeed = 2.0f;
	
	private UIPanel panel;
	
	public static DramemexAdPanelScript instance { get; private set; }
	
	// Use this for initialization
	void Awake()
	{
		// A second copy destroys its own GameObject and returns early, so instance keeps pointing
		// at the first one and the duplicate never sets panel.
		if (instance != null)
		{
			Destroy (gameObject);
			return;
		}
		
		instance = this;
		
		panel = GetComponent<UIPanel>();
	}
	
	void Start () 
	{
		// Starts closed and inactive, so Update does nothing until ShowAd reactivates it.
		state = EState.Closed;
		gameObject.SetActive (false);
	}
	
	// Update is called once per frame
	void Update () 
	{
		switch (state)
		{
		case EState.Opening:
		{
			// Unscaled time keeps the fade running even when timeScale is zero; with fadeSpeed 2 a
			// full fade takes 0.5 seconds.
			panel.alpha += Time.unscaledDeltaTime * fadeSpeed;
			
			if (panel.alpha >= 1.0f)
			{
				panel.alpha = 1.0f;
				state = EState.Open;
			}
			
			break;
		}
		
		case EState.Closing:
		{
			panel.alpha -= Time.unscaledDeltaTime * fadeSpeed;
			
			if (panel.alpha <= 0.0f)
			{
				panel.alpha = 0.0f;
				state = EState.Closed;
				// Resumes the advertising that ShowAd suspended, before deactivation stops Update.
				AdControllerScript.instance.SuspendAllAdvertising	(false);
				gameObject.SetActive (false);
			}
			
			break;
		}
		}
	}
	
	public bool ShowAd ()
	{
		// Returns false and changes nothing when refused, so callers can tell whether the overlay
		// actually opened.
		if (DramemexConfigControllerScript.instance.AdReadyToDisplay () == false || AdControllerScript.instance.IsDisplayingFullscreenAd ())
		{
			return false;
		}
		
		state = EState.Opening;
		panel.alpha = 0.0f;
		adTexture.mainTexture = DramemexConfigControllerScript.instance.adImage;
		gameObject.SetActive (true);
	
		string startupString = DramemexConfigControllerScript.instance.adInfoText;
		
		startupText.gameObject.SetActive	(startupString != null);
		if (startupString != null)
		{
			startupText.text = startupString;
		}
	
		// AdvanceAd is called only after adImage and adInfoText have been read for this showing.
		DramemexConfigControllerScript.instance.AdvanceAd();
		AdControllerScript.instance.SuspendAllAdvertising	(true);
		
		return true;
	}
	
	public void PressedCancel ()
	{
		// Button presses are ignored while fading in or out.
		if (state != EState.Open)
			return;
		
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
		state = EState.Closing;
	}
	
	public void PressedViewAd ()
	{
		if (state != EState.Open)
			return;
		
		if (DramemexConfigControllerScript.instance.AdReadyToDisplay () == false)
			return;
		
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
		Application.OpenURL (DramemexConfigControllerScript.instance.adURL);
		FlurryControllerScript.instance.LogEventWithParameters	("AdLink", "URL", DramemexConfigControllerScript.instance.adURL);
	}
	
	public bool IsAdDisplayed ()
	{
		// True during Opening, Open and Closing, not just when fully visible.
		return state != EState.Closed;
	}
}
