/*
 * Shows a score as floating text that rises by movement, grows to its initial scale and fades out,
 * then deactivates after displayTime. Awake records the resting position, scale and colour and
 * hides the text. DisplayScore restores those and restarts the timer. Update drives all three
 * effects from that one timer while turning the text to face the main camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreTextScript : MonoBehaviour {

	public Text scoreText;
	public float movement;

	public float displayTime = 1.0f;
	public float startFadeOutTime = 0.5f;
	public float scaleUpTime = 0.5f;

	private Vector3 initialPosition;
	private Vector3 destPosition;
	private Vector3 initialScale;

	private float time;
	private Color colour;

	private bool hasInitialised;

	// Use this for initialization
	void Awake () {
		initialPosition = transform.localPosition;
		destPosition = transform.localPosition + new Vector3(0, movement, 0);
		initialScale = transform.localScale;
		colour = scoreText.color;

		transform.localScale = Vector3.zero;
		colour.a = 0.0f;

		scoreText.color = colour;

		hasInitialised = true;

	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		scoreText.transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position, Vector3.up);

		time += Time.deltaTime;

		if(time >= displayTime)
		{
			time = displayTime;

			gameObject.SetActive(false);
		}

		transform.localPosition = Vector3.Lerp(initialPosition, destPosition, Mathf.SmoothStep(0, 1, Mathf.Clamp((time/displayTime), 0, 1)));
		// Alpha stays 1 until startFadeOutTime, then falls linearly: with defaults, at 0.75
		// seconds it is 0.5.
		colour.a = 1.0f - Mathf.Clamp((time - startFadeOutTime)/ (displayTime - startFadeOutTime), 0, 1);

		scoreText.color = colour;

		transform.localScale = Vector3.Lerp(Vector3.zero, initialScale, Mathf.Clamp((time/scaleUpTime), 0, 1));
		
	}

	public void Reset()
	{
		gameObject.SetActive(false);
	}
	
	public void DisplayScore(int score)
	{
		//make sure time has initialised
		if(hasInitialised)
		{
			transform.localScale = Vector3.zero;
			colour.a = 0.0f;
			scoreText.color = colour;
			transform.localPosition = initialPosition;
		}
		gameObject.SetActive(true);

		scoreText.text = score.ToString();

		time = 0;
	}
}
