/*
 * Moves a UI element onto and off the screen, either sliding it from one edge of its parent widget
 * or fading its alpha. The position it has at Awake is the onscreen spot; the offscreen spot is
 * offset by the parent widget's width or height and is recomputed whenever that size changes.
 * SetState drives a four-state machine: tweens run in unscaled time and, when they finish, set the
 * matching settled state, while Update keeps pinning settled bars in place.
 */
using UnityEngine;

public class UIBarSliderScript : MonoBehaviour
{
	public enum ESide
	{
		Left,
		Right,
		Top,
		Bottom,
		Fade
	};

	public enum EState
	{
		Invalid,
		Offscreen,
		MovingOnscreen,
		MovingOffscreen,
		Onscreen
	};

	/// <summary>
	/// Starting as Invalid means the SetState(Offscreen) call in Awake passes the same-state check.
	/// </summary>
	EState state = EState.Invalid;
	
	public ESide side = ESide.Left;
	
	Vector3		positionOnscreen = new Vector3(0, 0, 0);
	Vector3		positionOffscreen = new Vector3(0, 0, 0);
	
	public bool		matchParentSize = false;
	public float speed = 0.25f;
	
	int			parentWidgetX = 0;
	int			parentWidgetY = 0;

	UIRect uiRect;
	
	//Use this for initialization
	private void Awake()
	{
		uiRect = GetComponent<UIRect>();

		// The layout position set in the scene becomes the onscreen target.
		positionOnscreen = transform.localPosition;

		CalculatePositions ();
		
		SetState(EState.Offscreen);
	}
	
	private void OnEnable()
	{
		if (side != ESide.Fade)
		{
			//Give bars panel time to update
			UIWidget parentWidget = transform.parent.GetComponentInParent<UIWidget>();
			// Anchors are refreshed first so the parent size read by the Update call below is
			// current on the frame the bar is enabled.
			parentWidget.UpdateAnchors();
		}
		// Running Update here snaps a settled bar into place as soon as it is enabled.
		Update();
	}

	private void Update()
	{
		if (side != ESide.Fade)
		{
			UpdateSize();
		}
		UpdateState();
	}
	
	//Update that calculates the position of the bar if the screen size has changed
	private void UpdateSize()
	{
		// The search starts at the parent, so a widget on this object itself is never used as the
		// size reference.
		UIWidget parentWidget = transform.parent.GetComponentInParent<UIWidget>();
		
		if (parentWidget != null)
		{
			//Check if child widget has changed
			if (parentWidget.width != parentWidgetX || parentWidget.height != parentWidgetY)
			{
				CalculatePositions();
			}
		}
	}
	
	
	private void CalculatePositions()
	{
		UIWidget parentWidget = transform.parent.GetComponentInParent<UIWidget>();
		
		if (parentWidget == null)
		{
			return;
		}
		
		parentWidgetX = parentWidget.width;
		parentWidgetY = parentWidget.height;
		
		switch(side)
		{
			case ESide.Left:
				positionOffscreen = positionOnscreen;
				// With onscreen x 0 and a parent 720 wide, Left puts the offscreen x at -720 and
				// Right at 720.
				positionOffscreen.x -= parentWidgetX;
				break;
				
			case ESide.Right:
				positionOffscreen = positionOnscreen;
				positionOffscreen.x += parentWidgetX;
				break;

			case ESide.Top:
				positionOffscreen = positionOnscreen;
				positionOffscreen.y += parentWidgetY;
				break;

			case ESide.Bottom:
				positionOffscreen = positionOnscreen;
				positionOffscreen.y -= parentWidgetY;
				break;
		
			case ESide.Fade:
				positionOffscreen = positionOnscreen;
				break;		
		}
	}
	
	public void SetState(EState newState)
	{
		// A repeated request is ignored, so asking for MovingOnscreen every frame does not restart
		// the tween.
		if (state == newState)
		{
			return;
		}
		
		switch(newState)
		{
			case EState.Offscreen:
			{
				if (side == ESide.Fade)
				{
					uiRect.alpha = 0.0f;
				}
				else
				{
					transform.localPosition = positionOffscreen;
				}
				break;
			}
			
			case EState.Onscreen:
			{
				if (side == ESide.Fade)
				{
					uiRect.alpha = 1.0f;
				}
				else
				{
					transform.localPosition = positionOnscreen;
				}
				break;
			}
			
			case EState.MovingOnscreen:
			{
				// An already onscreen bar returns here without changing state; from Offscreen or
				// MovingOffscreen a new tween toward onscreen begins.
				if (state != EState.Onscreen)
				{
					if (side == ESide.Fade)
					{
						TweenAlpha tweenObject = TweenAlpha.Begin(gameObject, speed, 1.0f);
						tweenObject.ignoreTimeScale = true;
						tweenObject.method = UITweener.Method.EaseInOut;
						tweenObject.SetOnFinished(FinishedMovingOnscreen);
					}
					else
					{
						TweenPosition tweenObject = TweenPosition.Begin(gameObject, speed, positionOnscreen, false);
						tweenObject.ignoreTimeScale = true;
						tweenObject.method = UITweener.Method.EaseInOut;
						tweenObject.SetOnFinished(FinishedMovingOnscreen);
					}
				}
				else
				{
					return;
				}
				break;
			}
			
			case EState.MovingOffscreen:
			{
				if (state != EState.Offscreen)
				{
					if (side == ESide.Fade)
					{
						TweenAlpha tweenObject = TweenAlpha.Begin(gameObject, speed, 0.0f);
						tweenObject.ignoreTimeScale = true;
						tweenObject.method = UITweener.Method.EaseInOut;
						tweenObject.SetOnFinished(FinishedMovingOffscreen);
					}
					else
					{
						TweenPosition tweenObject = TweenPosition.Begin(gameObject, speed, positionOffscreen, false);
						tweenObject.ignoreTimeScale = true;
						tweenObject.method = UITweener.Method.EaseInOut;
						tweenObject.SetOnFinished(FinishedMovingOffscreen);
					}
				}
				else
				{
					return;
				}
				break;
			}
		}
		
		// Moving states are recorded as soon as the tween starts; its finish callback later sets
		// the settled state.
		state = newState;
	}
	
	private void UpdateState()
	{
		//If panel is open then update position
		//This is important so the its position wont jump when its parent is scaling in
		switch(state)
		{
			// Only settled states are enforced each frame; during a move the tween alone controls
			// position or alpha.
			case EState.Offscreen:
			{
				if (side == ESide.Fade)
				{
					uiRect.alpha = 0.0f;
				}
				else
				{
					transform.localPosition = positionOffscreen;
				}
				break;
			}
			
			case EState.Onscreen:
			{
				if (side == ESide.Fade)
				{
					uiRect.alpha = 1.0f;
				}
				else
				{
					transform.localPosition = positionOnscreen;
				}
				break;
			}
		}
	}

	private void FinishedMovingOnscreen()
	{
		SetState(EState.Onscreen);
	}
	
	private void FinishedMovingOffscreen()
	{
		SetState(EState.Offscreen);
	}

	
	public EState GetState()
	{
		return state;
	}
}
