// Replacement for NGUI (Tasharen's UI library): UIButton. A tap reaches the handler that the button's onClick would name
// through the host (the example's press). Setting normalSprite2D shows that sprite on the button's own UI2DSprite.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;

	public string normalSprite { get; set; }

	public Sprite normalSprite2D
	{
		set
		{
			UI2DSprite sprite = GetComponent<UI2DSprite>();
			if (sprite != null)
			{
				sprite.sprite2D = value;
			}
		}
	}
}
