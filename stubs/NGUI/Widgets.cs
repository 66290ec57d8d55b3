// Replacement for NGUI (Tasharen's UI library): the widgets, panel, root, camera and scroll view. Nothing is drawn; each
// widget keeps what it shows (text, sprite, texture, colour, alpha, size) for whoever reads it. A widget anchored with
// SetAnchor fills its target (a UIRoot's virtual screen, or another widget) and follows it every frame.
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

	private Transform anchorTarget;

	public override float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public void SetAnchor(GameObject go)
	{
		anchorTarget = go.transform;
		UpdateAnchors();
	}

	public void UpdateAnchors()
	{
		if (anchorTarget == null)
		{
			return;
		}

		UIRoot root = anchorTarget.GetComponent<UIRoot>();
		UIWidget widget = anchorTarget.GetComponent<UIWidget>();
		if (root != null)
		{
			height = root.activeHeight;
			width = Mathf.RoundToInt(root.activeHeight * (float)Screen.width / (float)Screen.height);
		}
		else if (widget != null)
		{
			width = widget.width;
			height = widget.height;
		}
		transform.position = anchorTarget.position;
	}

	protected void Update()
	{
		UpdateAnchors();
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

	public int activeHeight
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

		if (updateAnchors)
		{
			foreach (UIWidget widget in GetComponentsInChildren<UIWidget>())
			{
				widget.UpdateAnchors();
			}
		}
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
