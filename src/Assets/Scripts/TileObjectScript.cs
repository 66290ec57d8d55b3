/*
 * Lays pooled copies end to end along tileOffset, adding the next copy whenever the newest one is
 * visible to the main camera. When the pool has no free object, the oldest copy is recycled. Reset
 * returns all copies to the pool and restarts placement.
 */
using UnityEngine;
using System.Collections.Generic;

public class TileObjectScript : MonoBehaviour {

	public bool tileObjectInX;

	public ObjectPoolScript objectPool;

	public Vector3 tileOffset;

	private Vector3 nextPosition;

	//used for storing the copies
	private List<GameObject> tiledObjects = new List<GameObject>();

	// Use this for initialization
	void Start () {
		nextPosition = transform.position + tileOffset;
	}
	
	// Update is called once per frame
	void Update () {
		if(tileObjectInX)
		{
			if(tiledObjects.Count == 0 || tiledObjects[tiledObjects.Count - 1].GetComponentInChildren<Renderer>().IsVisibleFrom(Camera.main))
			{
				GameObject freeObject = objectPool.GetFreeObject(false);

				if(freeObject == null)
				{
					objectPool.ReleaseObject(tiledObjects[0]);
					// Removing index 0 keeps the list ordered oldest first.
					tiledObjects.RemoveAt(0);
					freeObject = objectPool.GetFreeObject(false);
				}

				tiledObjects.Add(freeObject);
				freeObject.transform.position = nextPosition;
				nextPosition += tileOffset;
			}
		}
	}

	public void Reset()
	{
		for(int i = tiledObjects.Count - 1; i >= 0; i--)
		{
			GameObject item = tiledObjects[i];
			objectPool.ReleaseObject(item);
			tiledObjects.RemoveAt(i);
		}

		nextPosition = transform.position + tileOffset;
	}
}
