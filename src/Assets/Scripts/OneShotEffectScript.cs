using UnityEngine;

/*****************************************************************************
 * OneShotEffectScript
 * @brief Plays the effect on this object once, then goes back to its pool (if it came from one)
 *****************************************************************************/
public class OneShotEffectScript : MonoBehaviour
{
	public ObjectPoolScript fromPool;					// Pool to return to when the effect has finished

	EffectControllerScript effect;
	bool playing = false;

	void Awake()
	{
		effect = GetComponent<EffectControllerScript>();
	}

	void Update()
	{
		if(playing && effect.IsPlaying() == false)
		{
			playing = false;

			if(fromPool != null)
				fromPool.ReleaseObject(gameObject);
		}
	}

	public void Play()
	{
		effect.Play();
		playing = true;
	}
}
