using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the active children centred on the span they first occupied. The gap between them widens
/// as children are deactivated.
/// </summary>
public class AutoLayoutScript : MonoBehaviour
{
	public float spaceMultiplier;               //How much space to add between objects as others turn off

	private List<GameObject> childObjects = new List<GameObject>();
	private float center;
	private float minXSpacing;

	// Use this for initialization
	private void Start()
	{
		//Collect child objects
		foreach (Transform child in transform)
		{
			//Don't count ourself
			if (child.gameObject != gameObject)
			{
				childObjects.Add(child.gameObject);
			}
		}

		//Sort list by x coord
		childObjects.Sort((x, y) => x.transform.localPosition.x.CompareTo(y.transform.localPosition.x));
		
		// At least one child is required, because index 0 is read unconditionally. Example:
		// children at x -2, 0 and 2 give center 0 and minXSpacing 2.
		center = (childObjects[0].transform.localPosition.x + childObjects[childObjects.Count - 1].transform.localPosition.x) * 0.5f;

		minXSpacing = childObjects[childObjects.Count - 1].transform.localPosition.x - childObjects[0].transform.localPosition.x;

		if (childObjects.Count > 1)
		{
			minXSpacing /= childObjects.Count - 1;
		}
	}

	// Update is called once per frame
	private void Update()
	{
		//Count active objects
		int activeObjects = 0;
		foreach (var obj in childObjects)
		{
			if (obj.activeSelf)
				activeObjects++;
		}
		int spaces = activeObjects - 1;
		if (activeObjects == 0)
		{
			// With no active children, no child is moved.
			return;
		}

		//Find space per object
		float space = minXSpacing + spaceMultiplier * (childObjects.Count - activeObjects);

		//Find our centre
		float distance = space * spaces;
		float x = (center - distance * 0.5f);
		
		//Set accordingly - ignore disabled children
		foreach (var obj in childObjects)
		{
			if (obj.activeSelf)
			{
				obj.transform.localPosition = new Vector3(x, obj.transform.localPosition.y, obj.transform.localPosition.z);
				x += space;
			}
		}
	}
}
