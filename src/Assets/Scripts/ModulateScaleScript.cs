/*
 * Swings local scale between minScale and maxScale with smoothstep easing, reversing direction
 * each time the timer reaches duration. The timer and direction are static, so every instance
 * shares one phase.
 */
using UnityEngine;

public class ModulateScaleScript : MonoBehaviour {

	public Vector3 minScale = Vector3.one;
	public Vector3 maxScale = Vector3.one;
	public float duration = 1.0f;

	private static float timeStep;
	private static bool hasUpdatedTimeStep;

	private static bool movingDown;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		float t = Mathf.SmoothStep(0, 1, timeStep/duration);

		if(movingDown)
		{
			transform.localScale = Vector3.Lerp(maxScale, minScale, t);
		}
		else
		{
			transform.localScale = Vector3.Lerp(minScale, maxScale, t);
		}

		// Only the first Update each frame advances the shared timer; LateUpdate clears the flag
		// for the next frame.
		if(!hasUpdatedTimeStep)
		{
			timeStep += Time.deltaTime;
			if(timeStep >= duration)
			{
				movingDown = !movingDown;
				timeStep = 0;
			}

			hasUpdatedTimeStep = true;
		}
		
	}

	void LateUpdate()
	{
		hasUpdatedTimeStep = false;
	}
}
