/*
 * Captures the local position, rotation and scale at Awake, so Reset can later put the transform
 * back to them.
 */
using UnityEngine;

public class ResetTransformScript : MonoBehaviour {

	private Vector3 savedPosition;
	private Quaternion savedRotation;
	private Vector3 savedScale;

	// Use this for initialization
	void Awake () {
		savedPosition = transform.localPosition;
		savedRotation = transform.localRotation;
		savedScale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void Reset()
	{
		transform.localPosition = savedPosition;
		transform.localRotation = savedRotation;
		transform.localScale = savedScale;
	}
}
