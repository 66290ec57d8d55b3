/*
 * When scaleUp is set, each enable starts the object at zero scale and grows it back to its Awake
 * scale.
 */
using UnityEngine;

public class OnEnableScript : MonoBehaviour {

	public bool scaleUp = false;
	public float scaleSpeed = 1.0f;

	private Vector3 originalScale;
	private float scaleT;
	// Use this for initialization
	void Awake () {
		originalScale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		if(scaleUp && scaleT <= 1)
		{
			// scaleSpeed is the grow time in seconds: with 0.5, scaleT reaches 1 after half a
			// second.
			scaleT = Mathf.Clamp(scaleT + Time.deltaTime/scaleSpeed, 0.0f, 1.0f);
			transform.localScale = Vector3.Lerp(Vector3.zero, originalScale, scaleT);
		}
	}

	void OnEnable()
	{
		if(scaleUp)
		{
			scaleT = 0;
			transform.localScale = Vector3.zero;
		}
	}
}
