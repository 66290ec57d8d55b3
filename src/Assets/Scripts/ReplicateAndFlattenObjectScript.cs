using UnityEngine;
using System.Collections.Generic;

public class ReplicateAndFlattenObjectScript : MonoBehaviour {

	public Vector3 forceScale = new Vector3(0.5f, 0.5f, 0.5f);

	public GameObject objectToReplicate;
	private GameObject newObject;

	//used for storing the cubes
	private List<GameObject> cubes = new List<GameObject>();

	/// <summary>
	/// Cubes are moved under this object before the copy is destroyed, since Destroy takes children
	/// with it.
	/// </summary>
	void Awake()
	{
		//makes a new copy of the original object
		newObject = Instantiate(objectToReplicate);
		newObject.transform.parent = transform;
		
		//gets all renderers to get the cube transforms
		Renderer[] allRenderers = newObject.GetComponentsInChildren<Renderer> (true);
		
		//cycle through all renderers
		foreach(Renderer renderer in allRenderers)
		{
			//store the cubes
			cubes.Add(renderer.gameObject);
			//make cubes children of this object
			renderer.gameObject.transform.parent = transform;
			//set the cube's scale
			renderer.gameObject.transform.localScale = forceScale;
			//make inactive
			renderer.gameObject.SetActive(false);
		}

		//destroy the parent from out copying code
		Destroy(newObject);
		
		//sort the cubes by height for easier level referencing
		cubes.Sort ( delegate(GameObject x, GameObject y) {
			// Ascending world y, so the lowest cubes come first.
			return x.transform.position.y.CompareTo( y.transform.position.y );
		} );

	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Each level is three consecutive sorted cubes. Index 2 returns cubes 6, 7 and 8.
	/// </summary>
	public GameObject[] GetLevelCubes(int index)
	{
		GameObject[] returningCubes = new GameObject[3];
		
		returningCubes[0] = cubes[(index*3)];
		returningCubes[1] = cubes[(index*3)+1];
		returningCubes[2] = cubes[(index*3)+2];

		return returningCubes;
	}
}
