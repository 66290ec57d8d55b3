using UnityEngine;

//Method that fixes the UIRoot content size to always be the same width and a larger (or equal) height to that of the given panel
//http://www.tasharen.com/forum/index.php?topic=5282.msg26534#msg26534

//This is also a good way of doing it
//http://www.tasharen.com/forum/index.php?topic=5282.msg26542#msg26542

[ExecuteInEditMode]
public class UIRootContentScalerScript : MonoBehaviour
{
	//Singleton instance
	public static UIRootContentScalerScript instance { get; private set; }

	//Editor method
	private void Awake()
	{
		// ExecuteInEditMode means this also runs in the editor, where a second instance destroys
		// itself.
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		instance = this;
	}
	
	//Use this for initialization
	private void Start()
	{
		SetNGUIWidth();
	}
	
	//Update is called once per frame
	private void Update ()
	{
	}

	/// <summary>
	/// Keeps manualHeight and sets the width from the screen aspect ratio. For example, with
	/// manualHeight 1280 on a 1080x1920 screen, 1280 x 0.5625 = 720. The root is rescaled only when
	/// the width actually changes.
	/// </summary>
	public void SetNGUIWidth()
	{
		float aspectRatio = (float)Screen.width / (float)Screen.height;
		
		int oldWidth = GetComponent<UIRoot>().manualWidth;
		GetComponent<UIRoot>().manualWidth = Mathf.FloorToInt(GetComponent<UIRoot>().manualHeight * aspectRatio);

		if (GetComponent<UIRoot>().manualWidth != oldWidth)
		{
			GetComponent<UIRoot>().UpdateScale(true);
		}
	}
}
