using UnityEngine;

public class EnableAudioSourceScript : MonoBehaviour {

	void Awake()
	{
		this.GetComponent<AudioSource>().enabled = SFXControllerScript.instance.SFXEnabled();
	}

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
