/*
 * Plays an AudioSource when a 2D collision's relative speed exceeds minVelocity, optionally
 * scaling volume and pitch with that speed.
 */
using UnityEngine;

public class PlaySoundOnCollision : MonoBehaviour {

	public AudioSource soundToPlay;
	public bool allowInterrupt = true;

	public bool modulateVolume = true;
	public bool modulatePitch = true;

	public float minVelocity = 1.0f;
	public float maxVelocity = 5.0f;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		if(!allowInterrupt && soundToPlay.isPlaying)
		{
			return;
		}

		float velocity = Mathf.Clamp(collision.relativeVelocity.magnitude, 0, maxVelocity);

		if(velocity > minVelocity)
		{
			if (modulateVolume)
			{
				// Speed is capped at maxVelocity, so volume runs from 0 to 1. With defaults 1 and
				// 5, a speed of 3 gives volume 0.5 and pitch 1.5.
				soundToPlay.volume = (velocity - minVelocity) / (maxVelocity - minVelocity);

				// Pitch is only adjusted when volume modulation is also on.
				if(modulatePitch)
				{
					soundToPlay.pitch = 1 + (soundToPlay.volume / 1);
				}
			}
				
			soundToPlay.Play();
		}
	}
}
