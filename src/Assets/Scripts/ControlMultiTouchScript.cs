using UnityEngine;

//This is to prevent blocking legacy touch input with ngui if there is currently nothing worth blocking with ngui
//ie. a ui popup
public class ControlMultiTouchScript : MonoBehaviour
{
	private UICamera uiCamera;
	private void Awake()
	{
		uiCamera = GetComponent<UICamera>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Checked every frame so multi-touch follows the pause state as soon as it changes.
		if (!GameControllerScript.instance.IsPaused())
		{
			uiCamera.allowMultiTouch = true;
		}
		else
		{
			uiCamera.allowMultiTouch = false;
		}
	}
}
