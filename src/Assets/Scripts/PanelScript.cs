/*
 * A base for panels made of UIBarSliderScript bars. Opening starts the bars in openOrder one at a
 * time, spaced by openStaggerTime in unscaled time, and becomes Open once every bar in openOrder
 * is Onscreen. Closing sends every bar in allBars offscreen and becomes Closed when they all
 * report Offscreen, which deactivates the GameObject. Subclasses fill both lists before calling
 * base.Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelScript : MonoBehaviour
{
	public enum EState {Opening, Open, Closing, Closed};
	public float openStaggerTime = 0.0f; //how long between runs in the open order
	
	/// <summary>
	/// Countdown until the next bar in openOrder starts moving.
	/// </summary>
	private float openDelay = 0.0f;
	private int openOrderIdx = 0;
	
	protected List<UIBarSliderScript> allBars = new List<UIBarSliderScript>();
	protected List<UIBarSliderScript> openOrder = new List<UIBarSliderScript>();
	
	private EState state;

	virtual public void Start ()
	{
		SetState (EState.Closed);
	}
	
	// Update is called once per frame
	virtual public void Update ()
	{
		UpdateState ();
	}
	
	void UpdateState ()
	{
		switch (state)
		{
		case EState.Opening:
		{
			// With openStaggerTime 0.2 and three bars, the first starts in SetState, the second
			// after 0.2 s and the third after 0.4 s.
			if (openOrderIdx < openOrder.Count)
			{
				openDelay -= Time.unscaledDeltaTime;
				if (openDelay <= 0.0f)
				{
					openOrder[openOrderIdx++].SetState (UIBarSliderScript.EState.MovingOnscreen);
					//reset the delay
					openDelay = openStaggerTime;
				}
			}
			else
			{
				// Only bars in openOrder are awaited; bars that are only in allBars do not hold up
				// Open.
				bool moveComplete = true;
				foreach (UIBarSliderScript bar in openOrder)
				{
					if (bar.GetState() != UIBarSliderScript.EState.Onscreen)
					{
						moveComplete = false;
					}
				}
				
				if (moveComplete)
				{
					SetState	(EState.Open);
				}                
			}
			break;
		}
		
		case EState.Closing:
		{
			bool moveComplete = true;
			foreach (UIBarSliderScript bar in allBars)
			{
				if (bar.GetState () != UIBarSliderScript.EState.Offscreen)
				{
					moveComplete = false;
				}
			}
			
			if (moveComplete == true)
			{
				SetState (EState.Closed);
			}
			break;
		}
		}
	}
	
	void SetState (EState newState)
	{
		switch (newState)
		{
		case EState.Opening:
			openOrderIdx = 0;
			if (openOrder.Count > 0)
			{
				// The first bar starts at once without waiting for the delay.
				openOrder[openOrderIdx++].SetState (UIBarSliderScript.EState.MovingOnscreen);
				
				//reset the delay
				openDelay = openStaggerTime;                
			}
			break;
		case EState.Closed:
			// Any bar that is not already offscreen is snapped there. The deactivation that
			// follows stops Update until Open is called.
			foreach (UIBarSliderScript bar in allBars)
			{
				if (bar.GetState () != UIBarSliderScript.EState.Offscreen)
				{
					bar.SetState (UIBarSliderScript.EState.Offscreen);
				}
			}
			gameObject.SetActive	(false);
			break;
		case EState.Closing:
			foreach (UIBarSliderScript bar in allBars)
			{
				bar.SetState (UIBarSliderScript.EState.MovingOffscreen);
			}
			
			break;
		}
		
		// state is assigned after the side effects above, so they run while the previous state is
		// still set.
		state = newState;
	}
	
	virtual public void Open ()
	{
		// Activated first so Update runs and drives the Opening state.
		gameObject.SetActive (true);
		SetState (EState.Opening);
	}
	
	virtual public void Close ()
	{
		SetState (EState.Closing);
	}
	
	public EState GetPanelState ()
	{
		return state;
	}

	
}
