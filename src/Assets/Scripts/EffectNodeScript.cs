/*
 * Plays a one-shot effect at this node. It takes a free object from effectPool, parents it here
 * with zero local offset and rotation, gives its OneShotEffectScript the pool, and plays it. It
 * returns quietly when there is no pool or no free object.
 */
using UnityEngine;

public class EffectNodeScript : MonoBehaviour
{
	public ObjectPoolScript effectPool;
	
	void Start()
	{
		
	}
	
	void Update()
	{
		
	}
	
	public void Play()
	{
		if(effectPool == null)
			return;
		
		GameObject pooledEffect = effectPool.GetFreeObject(false);
		
		if(pooledEffect == null)
			return;
		
		pooledEffect.transform.SetParent(transform);
		pooledEffect.transform.localPosition = Vector3.zero;
		pooledEffect.transform.localRotation = Quaternion.identity;
		
		OneShotEffectScript effect = pooledEffect.GetComponent<OneShotEffectScript>();

		if(effect)
		{
			effect.fromPool = effectPool;
			effect.Play();
		}
	}
}
