// Replacement for NGUI (Tasharen's UI library): the widgets, panel, root, camera and scroll view. Nothing is drawn; each
// widget keeps what it shows (text, sprite, texture, colour, alpha, size) for whoever reads it. Nothing is anchored: a
// widget keeps the size it was given.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;

	public override float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public void UpdateAnchors()
	{
	}
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UI2DSprite : UIWidget
{
	public Sprite sprite2D;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : UIRect
{
	public override float alpha { get; set; } = 1.0f;
}

//The root of the UI: its content is manualWidth x manualHeight virtual pixels, taller when the screen is narrower,
//and its scale maps that height onto the screen's height
public class UIRoot : MonoBehaviour
{
	public int manualWidth = 1280;
	public int manualHeight = 720;

	private int activeHeight
	{
		get
		{
			float aspectRatio = (float)Screen.width / (float)Screen.height;
			return Mathf.RoundToInt(Mathf.Max(manualHeight, manualWidth / aspectRatio));
		}
	}

	private void Start()
	{
		UpdateScale(true);
	}

	public void UpdateScale(bool updateAnchors)
	{
		float size = (float)Screen.height / (float)activeHeight;
		transform.localScale = new Vector3(size, size, size);
	}
}

public class UICamera : MonoBehaviour
{
	public bool allowMultiTouch = true;
}

//Nothing drags the content here, so resetting puts the scroll view back where it started
public class UIScrollView : MonoBehaviour
{
	private Vector3 startPosition;

	private void Awake()
	{
		startPosition = transform.localPosition;
	}

	public void ResetPosition()
	{
		transform.localPosition = startPosition;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}
