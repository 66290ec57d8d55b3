/*
 * A singleton full-screen fade that drives a UIPanel's alpha. SetState makes the Off and On states
 * take effect at once. Off also deactivates the object, which stops Update. The fade states change
 * alpha each frame in unscaled time and switch to On or Off at the end, which snaps alpha to
 * exactly 1 or 0.
 */
using UnityEngine;

public class FadePanelScript : MonoBehaviour
{
	
	public enum EState
	{
		Off,
		On,
		FadeOn,
		FadeOff
	};
	
	public Color colour;
	public float fadeSpeed = 1f;
	public UI2DSprite fadeImage;
	
	private float alpha;
	private UIPanel myPanel;

    public static FadePanelScript instance
    { get; private set; }
    
    public FadePanelScript.EState state
   	{ get; private set; }
	
	void Awake()
	{
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		instance = this;
				
		myPanel = GetComponent<UIPanel>();
		// The colour is applied only here in Awake; later changes to the colour field have no
		// effect.
		ApplyColour(colour);
	}
	
	void Start()
	{
	 	SetState(FadePanelScript.EState.Off);
	}
	
	void Update()
	{
		UpdateState();
		ApplyAlpha(alpha);
	}
	
	public void SetState(FadePanelScript.EState newState)
	{
		switch(newState)
		{
		case FadePanelScript.EState.Off:
			gameObject.SetActive(false);
			myPanel.alpha = alpha = 0f;
			break;
		case FadePanelScript.EState.On:
			gameObject.SetActive(true);
			myPanel.alpha = alpha = 1f;
			break;
		case FadePanelScript.EState.FadeOn:
			// A fade starts from the current alpha, so a FadeOn begun halfway through a FadeOff
			// reverses smoothly.
			gameObject.SetActive(true);
			break;
		case FadePanelScript.EState.FadeOff:
			gameObject.SetActive(true);
			break;
		}
		
		state = newState;
	}
	
	private void UpdateState()
	{
		switch(state)
		{
		case FadePanelScript.EState.Off:
			{
				
			}
			break;
		case FadePanelScript.EState.On:
			{
				
			}
			break;
		case FadePanelScript.EState.FadeOn:
			{
				// With fadeSpeed 1, a fade from 0 to 1 takes about one second and ignores
				// timeScale.
				alpha += Time.unscaledDeltaTime * fadeSpeed;
				
				if(alpha >= 1f)
					SetState(FadePanelScript.EState.On);
			}
			break;
		case FadePanelScript.EState.FadeOff:
			{
				alpha -= Time.unscaledDeltaTime * fadeSpeed;
				
				if(alpha <= 0f)
					SetState(FadePanelScript.EState.Off);
			}
			break;
		}
	}
	
	private void ApplyColour(Color newColor)
	{
		fadeImage.color = newColor;
	}
	
	private void ApplyAlpha(float newAlpha)
	{
		myPanel.alpha = newAlpha;
	}
}
