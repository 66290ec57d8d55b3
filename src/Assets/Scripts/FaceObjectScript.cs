/*
 * Every frame, turns this object so its forward axis points at faceObject's position.
 */
using UnityEngine;

public class FaceObjectScript : MonoBehaviour
{
	public GameObject faceObject;
	
	void Start()
	{
	}
	
	void Update()
	{
		transform.rotation = Quaternion.LookRotation(faceObject.transform.position - transform.position);
	}
}
