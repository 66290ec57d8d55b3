// The start's part of Unity: the three scenes of the build list, made in code as Unity would load them.
using System;
using UnityEngine;

public static partial class Scenes
{
	public static void Register()
	{
		EngineHost.AddScene("ConfigScene", BuildConfigScene);
		EngineHost.AddScene("CommonScene", BuildCommonScene);
		EngineHost.AddScene("Level1", BuildLevelScene);
	}

	// A new object, under parent when given
	public static GameObject Make(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		go.SetActive(active);
		return go;
	}

	// A new object holding a component of type T
	public static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component
	{
		return Make(name, parent, active).AddComponent<T>();
	}

	// Prefabs live under an inactive holder so they get no messages
	public static Transform PrefabHolder(string name)
	{
		return Make(name, null, false).transform;
	}
}
