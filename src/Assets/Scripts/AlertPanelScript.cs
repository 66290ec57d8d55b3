using UnityEngine;

/// <summary>
/// Singleton alert that fades its panel in and out. Each button is shown only when a callback is
/// supplied for it.
/// </summary>
public class AlertPanelScript : MonoBehaviour
{
	public UILabel title;                           //Alert title
	public UILabel description;                     //Alert description

	public GameObject tickButton;                   //Tick button for acknowledgement
	public GameObject crossButton;                  //cross button for denial

	public float fadeSpeed = 1.0f;                  //Speed at which the alert disappears / appears

	public static AlertPanelScript instance { get; private set; }      //Singleton access

	public EState state { get; private set; }		//Current state of this alert

	private float alpha = 0;						//What alpha to display at

	private UIPanel myPanel;
	
	public enum EState
	{
		Off,
		On,
		FadeOn,
		FadeOff
	}
	
	private void Awake()
	{
		//Set up singleton - only allow one instance throughout the scene
		if (instance != null)
		{
			// A second instance removes itself, so `instance` always points at the first panel
			// that woke.
			Destroy(gameObject);
		}
		else
		{
			instance = this;
		}
		
		myPanel = GetComponent<UIPanel>();
	}

	private void Start()
	{
		SetState(EState.Off);	//Turn off
	}

	void Update()
	{
		//Manage the state of the alert panel
		UpdateState();

		//Update alpha based on state
		myPanel.alpha = alpha;
	}

	//Change state of this alert
	void SetState(EState newState)
    {
		switch (newState)
        {
			case EState.Off:
				// An Off panel is deactivated, so its Update stops running. Only Alert() brings it
				// back, through SetState.
				gameObject.SetActive(false);
				myPanel.alpha = alpha = 0;
				break;
			case EState.On:
				gameObject.SetActive(true);
				myPanel.alpha = alpha = 1;
				break;
			case EState.FadeOn:
				gameObject.SetActive(true);
				break;
			case EState.FadeOff:
				gameObject.SetActive(true);
				break;
        }

		state = newState;
    }

	//Advances fading based on the current state
	void UpdateState()
    {
		switch (state)
        {
			case EState.Off: break;
			case EState.On: break;
			case EState.FadeOn:
				// Unscaled time keeps the fade running when Time.timeScale is 0. With fadeSpeed 1
				// a full fade takes one second.
				alpha += Time.unscaledDeltaTime * fadeSpeed;
				if (alpha >= 1)
					SetState(EState.On);
				break;
			case EState.FadeOff:
				alpha -= Time.unscaledDeltaTime * fadeSpeed;
				if (alpha <= 0)
					SetState(EState.Off);
				break;
        }
    }

	//Display a new alert
	public void Alert(string titleText, string descriptionText, ButtonCallback tickCallbackIn, ButtonCallback crossCallbackIn)
	{
		title.text = titleText;
		description.text = descriptionText;
		title.gameObject.SetActive(true);
		description.gameObject.SetActive(true);

		// A null callback hides its button. Passing two nulls leaves an alert that no button can
		// dismiss.
		tickButton.SetActive(tickCallbackIn != null);
		crossButton.SetActive(crossCallbackIn != null);

		//Cache callbacks
		tickCallback = tickCallbackIn;
		crossCallback = crossCallbackIn;

		//Trigger fade
		SetState(EState.FadeOn);
	}

	//Callbacks only fire while fully on, to prevent double-taps when alert is fading off
	public delegate void ButtonCallback();
	ButtonCallback tickCallback, crossCallback;

	//Tick button pressed
	public void OnTick()
	{
		// The state changes to FadeOff before the callback runs. If the callback opens a new
		// alert, its FadeOn is the state that sticks.
		if (state == EState.On)
		{
			//Trigger fade
			SetState(EState.FadeOff);

			if (tickCallback != null)
				tickCallback();
		}
	}

	//Cross button pressed
	public void OnCross()
	{
		if (state == EState.On)
		{
			//Trigger fade
			SetState(EState.FadeOff);

			if (crossCallback != null)
				crossCallback();
		}
	}
}
