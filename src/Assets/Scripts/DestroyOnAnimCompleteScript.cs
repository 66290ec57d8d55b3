using UnityEngine;

public class DestroyOnAnimCompleteScript : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	void DestroyOnAnimComplete()
	{
		Object.Destroy( this.gameObject );
	}
}
