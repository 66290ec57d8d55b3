// Replacement for NGUI (Tasharen's UI library): UIButton and EventDelegate. A button's onClick names public methods on
// scene components; a tap (the "OnClick" message, sent by the host as NGUI's UICamera would) calls them while the
// button is enabled. Setting normalSprite2D shows that sprite on the button's own UI2DSprite.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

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
		MethodInfo method = Array.Find(target.GetType().GetMethods(), m => m.Name == methodName && m.GetParameters().Length == parameters.Length);
		method.Invoke(target, parameters);
	}
}

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public bool isEnabled = true;

	private Sprite normalSprite2DValue;

	public string normalSprite { get; set; }

	public Sprite normalSprite2D
	{
		get { return normalSprite2DValue; }
		set
		{
			normalSprite2DValue = value;
			UI2DSprite sprite = GetComponent<UI2DSprite>();
			if (sprite != null)
			{
				sprite.sprite2D = value;
			}
		}
	}

	private void OnClick()
	{
		if (isEnabled)
		{
			foreach (EventDelegate del in new List<EventDelegate>(onClick))
			{
				del.Execute();
			}
		}
	}
}
