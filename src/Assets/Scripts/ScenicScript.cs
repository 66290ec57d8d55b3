using UnityEngine;

public class ScenicScript : MonoBehaviour {

	private Animator animator;

	// Use this for initialization
	void Awake () {
		animator = GetComponent<Animator>();
	}
	
	// Use this for initialization
	void Start () {
		// Runs after Awake has cached the animator.
		Reset();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	//this does...everything, when the player gets to this tile
	public void Reset()
	{
		// Restarts from Default so Open always plays from the same state.
		animator.Play("Default");

		animator.SetTrigger("Open");

	}

	void OnTriggerStay(Collider other)
	{
		CubeScript cube = other.GetComponent<CubeScript>();

		// Fires on every physics step a moving cube stays inside.
		if(cube != null && cube.IsMoving() == true)
		{
			animator.SetTrigger("Wobble");
		}
	}
}
