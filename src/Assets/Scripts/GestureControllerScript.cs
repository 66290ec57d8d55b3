/*
 * Reads the first touch each frame and sorts a finished touch into a left or right swipe, or none.
 * A touch counts as a swipe only when it never strays more than comfortZone pixels vertically,
 * ends within maxSwipeTime seconds, and moves more than minSwipeDist pixels horizontally. The
 * result stays in lastSwipe and lastSwipeTime until the next touch begins, and consumers can clear
 * lastSwipe through its public setter.
 */
using UnityEngine;

public class GestureControllerScript : MonoBehaviour {

	public enum SwipeDirection
	{
		None = 0,
		Left,
		Right,
	}

	public SwipeDirection lastSwipe
	{
		get; set;
	}

	public float lastSwipeTime
	{
		get; private set;
	}

	public Vector2 startPos
	{
		get; private set;
	}

	public Vector2 curPos
	{
		get; private set;
	}

	public bool touchInProgress
	{
		get; private set;
	}

	public float comfortZone = 300.0f;
	public float minSwipeDist = 14.0f;
	public float maxSwipeTime = 0.5f;

	private float startTime;
	private bool couldBeSwipe;

	void Awake() 
	{
		this.lastSwipe = SwipeDirection.None;
		this.touchInProgress = false;
	}

	void Update() 
	{
		if( Input.touchCount > 0 )
		{
			Touch touch = Input.touches[0];
			switch( touch.phase )
			{
				case TouchPhase.Began:
				{
					this.lastSwipe = SwipeDirection.None;
					this.lastSwipeTime = 0.0f;
					this.couldBeSwipe = true;
					this.startPos = touch.position;
					this.curPos = touch.position;
					this.startTime = Time.time;
					this.touchInProgress = true;
					break;
				} 
				case TouchPhase.Moved:
				{
					this.curPos = touch.position;
					// Only vertical drift disqualifies a swipe, and once lost it is not regained
					// during the same touch.
					if( Mathf.Abs( touch.position.y - startPos.y ) > this.comfortZone )
					{
						this.couldBeSwipe = false;
					}
					break;
				} 

				case TouchPhase.Ended:
				{
					this.curPos = touch.position;
					this.touchInProgress = false;

					if( this.couldBeSwipe )
					{
						float swipeTime = Time.time - this.startTime;
						Vector3 pos = new Vector3( touch.position.x, 0.0f, 0.0f );
						Vector3 start = new Vector3( this.startPos.x, 0.0f, 0.0f );
						// Only horizontal travel counts. For example, start x 100 and end x 80
						// after 0.2 s gives a distance of 20, which is over 14 and under 0.5 s, so
						// the swipe is Left.
						float swipeDist = ( pos - start ).magnitude;

						if( swipeTime < maxSwipeTime && swipeDist > minSwipeDist )
						{
							float swipeDirection = Mathf.Sign( touch.position.x - this.startPos.x );
							if( swipeDirection > 0.0f )
							{
								this.lastSwipe = SwipeDirection.Right;
							}
							else if( swipeDirection < 0.0f )
							{
								this.lastSwipe = SwipeDirection.Left;
							}

							this.lastSwipeTime = Time.time;
						}
					}
					break;
				} 

				case TouchPhase.Canceled:
				{
					this.touchInProgress = false;
					break;
				}
			}
		}
	}

	public Vector3 GetCurrentPositionWorld()
	{
		// The z of 0 is the distance from the camera passed to ScreenToWorldPoint.
		return Camera.main.ScreenToWorldPoint( new Vector3( this.curPos.x, this.curPos.y, 0.0f ) );
	}

	public Vector3 GetStartPositionWorld()
	{
		return Camera.main.ScreenToWorldPoint( new Vector3( this.startPos.x, this.startPos.y, 0.0f ) );
	}
}
