/*
 * Spins the object continuously at rotateSpeed degrees per second on each axis, on top of the
 * rotation it had at Start.
 */
using UnityEngine;

public class RotateScript : MonoBehaviour
{
	public Vector3 rotateSpeed = new Vector3();

	private Quaternion refRotation;
	
	private Vector3 rot = new Vector3();

	//////////////////////////////////////////////////////////////////////////
    private void Start () 
	{
		refRotation = transform.rotation;
	}
	
	//////////////////////////////////////////////////////////////////////////
    private void Update () 
	{
		rot += rotateSpeed * Time.deltaTime;
		// Wrapping keeps each angle within 0 to 360 without changing the rotation; for example,
		// 370 becomes 10.
		rot.x = Mathf.Repeat(rot.x, 360);
		rot.y = Mathf.Repeat(rot.y, 360);
		rot.z = Mathf.Repeat(rot.z, 360);

		transform.rotation = Quaternion.Euler(rot) * refRotation;
	}

	//////////////////////////////////////////////////////////////////////////
	public Vector3 GetRotationValues()
	{
		return rot;
	}
}
