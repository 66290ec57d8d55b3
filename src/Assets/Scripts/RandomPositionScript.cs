using UnityEngine;

public class RandomPositionScript : MonoBehaviour {

	public Vector2 randomOffsetRange = new Vector2(0.0f, 0.0f);

	// Use this for initialization
	void Start () {
		// Offsets x and y by up to ±range each. Assigning a Vector2 sets z to 0.
		transform.position = new Vector2(transform.position.x + Random.Range(-randomOffsetRange.x, randomOffsetRange.x), transform.position.y + Random.Range(-randomOffsetRange.y, randomOffsetRange.y));
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
