/*
 * Turns one mouse or touch drag into at most one swipe per press, measured in viewport units from
 * where the press began. Update moves the previous result into lastSwipeDirection and then works
 * out the new one. Once a swipe is found, that direction keeps being reported every frame the
 * button is held, and None is reported after release.
 */
using UnityEngine;

public class SwipeDetectionScript : MonoBehaviour
{
	public enum ESwipe
	{
		None,
		Left,
		Right,
		Up,
		Down
	};
	
	//Current direction
	ESwipe swipeDirection = ESwipe.None;
	public ESwipe lastSwipeDirection { get; private set; }

	//What directions to check
	public bool			detectLeft = false;
	public bool			detectRight = false;
	public bool			detectUp = false;
	public bool			detectDown = false;

	/// <summary>
	/// The threshold is compared with each axis on its own in viewport space, so 0.1 means a tenth
	/// of screen width across or a tenth of screen height up and down.
	/// </summary>
	[Tooltip("Percentage of screen area")]
	[Range (0f, 1f)]
	public float		mouseMoveForSwipe = 0.1f;
	
	Vector3		mouseStart;
	bool		waitForSwipe = false;
	
	//Use this for initialization
	void Start()
	{
	}
	
	//Update is called once per frame
	void Update()
	{
		// lastSwipeDirection always holds the previous frame's result.
		lastSwipeDirection = swipeDirection;
		swipeDirection = UpdateControls();
	}
	
	private ESwipe UpdateControls()
	{
		if (Input.GetMouseButtonDown(0))
		{
			mouseStart = Camera.main.ScreenToViewportPoint(Input.mousePosition);
			// Only a fresh press arms detection, so a drag that already fired must be released
			// before another swipe can register.
			waitForSwipe = true;
		}
		
		if (Input.GetMouseButton(0))
		{
			if (waitForSwipe)
			{
				Vector3 gameMousePos = Camera.main.ScreenToViewportPoint(Input.mousePosition);
				
				float x = (gameMousePos.x - mouseStart.x);
				float y = (gameMousePos.y - mouseStart.y);
				
				ESwipe detectedSwipe = ESwipe.None;
				if (detectLeft  || detectRight)
				{
					if (Mathf.Abs(x) > mouseMoveForSwipe)
					{
						if (x > 0)
						{
							if (detectRight)
							{
								waitForSwipe = false;
								detectedSwipe = ESwipe.Right;
							}
						}
						else
						{
							if (detectLeft)
							{
								waitForSwipe = false;
								detectedSwipe = ESwipe.Left;
							}
						}
					}
				}
				
				if (detectUp || detectDown)
				{
					// A vertical swipe replaces a horizontal hit only when vertical movement is
					// larger; for example x 0.15 and y 0.2 with threshold 0.1 gives Up.
					if (detectedSwipe == ESwipe.None || Mathf.Abs(y) > Mathf.Abs(x))
					{
						if (Mathf.Abs(y) > mouseMoveForSwipe)
						{
							if (y > 0)
							{
								if (detectUp)
								{
									waitForSwipe = false;
									detectedSwipe = ESwipe.Up;
								}
							}
							else
							{
								if (detectDown)
								{
									waitForSwipe = false;
									detectedSwipe = ESwipe.Down;
								}
							}
						}
					}
				}
				
				return detectedSwipe;
			}

			// Detection is disarmed after a hit, so the earlier result is returned until release.
			return swipeDirection;
		}
		else
		{
			waitForSwipe = false;
		}

		return ESwipe.None;
	}
}
