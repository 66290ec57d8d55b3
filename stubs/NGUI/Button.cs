// Replacement for NGUI (Tasharen's UI library): UIButton and EventDelegate. A click (the OnClick message that a tap
// sends to the button) runs the button's onClick, the methods that the scene names on their targets.
// Setting normalSprite2D shows that sprite on the button's own UI2DSprite.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
	public List<EventDelegate> onClick = new List<EventDelegate>();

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

	void OnClick()
	{
		if (isEnabled)
		{
			foreach (EventDelegate callback in onClick)
			{
				callback.Execute();
			}
		}
	}
}

// A method on a target, with the arguments that the scene set for it
[Serializable]
public class EventDelegate
{
	public MonoBehaviour target;
	public string methodName;
	public object[] parameters;

	public EventDelegate(MonoBehaviour target, string methodName, params object[] parameters)
	{
		this.target = target;
		this.methodName = methodName;
		this.parameters = parameters;
	}

	public void Execute()
	{
		if (target)
		{
			target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, parameters);
		}
	}
}
