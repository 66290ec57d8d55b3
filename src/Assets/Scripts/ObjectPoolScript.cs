using UnityEngine;
using System.Collections.Generic;

/*****************************************************************************
 * ObjectPoolScript
 * @brief Keeps copies of a prefab to hand out and take back. An active copy is in use.
 *****************************************************************************/
public class ObjectPoolScript : MonoBehaviour
{
	public GameObject prefab;							// Object to make copies of
	public int size = 10;								// How many copies to make at the start

	List<GameObject> objects = new List<GameObject>();	// Every copy this pool made

	void Awake()
	{
		for(int i = 0; i < size; ++i)
		{
			CreateObject();
		}
	}

	// Make an inactive copy under the pool
	GameObject CreateObject()
	{
		GameObject obj = Instantiate(prefab);
		obj.transform.SetParent(transform, false);
		obj.SetActive(false);
		objects.Add(obj);

		return obj;
	}

	// Hand out a free copy, or a new one when allowed to grow, else null
	public GameObject GetFreeObject(bool grow)
	{
		foreach(GameObject obj in objects)
		{
			if(obj.activeSelf == false)
			{
				obj.SetActive(true);
				return obj;
			}
		}

		if(grow == false)
			return null;

		GameObject newObj = CreateObject();
		newObj.SetActive(true);
		return newObj;
	}

	// Take a copy back
	public void ReleaseObject(GameObject obj)
	{
		obj.SetActive(false);
		obj.transform.SetParent(transform, false);
	}

	public void ReleaseAllObjects()
	{
		foreach(GameObject obj in GetAllActiveObjectsList())
		{
			ReleaseObject(obj);
		}
	}

	public int NumberInUse()
	{
		return GetAllActiveObjectsList().Count;
	}

	public List<GameObject> GetAllActiveObjectsList()
	{
		return objects.FindAll(obj => obj.activeSelf);
	}

	public GameObject[] GetAllActiveObjects()
	{
		return GetAllActiveObjectsList().ToArray();
	}
}
