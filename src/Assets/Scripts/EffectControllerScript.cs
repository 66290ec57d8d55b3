/*
 * Collects every ParticleSystem under this object, inactive ones included, and starts or stops
 * them all together. On Awake it plays or stops them according to startOnAwake. IsPlaying is true
 * while any of them is still alive. SetStartSpeed changes only the systems listed in
 * speedControlledSystems.
 */
using UnityEngine;

public class EffectControllerScript : MonoBehaviour
{
	public bool startOnAwake;

	public ParticleSystem[] speedControlledSystems;

	private ParticleSystem[] particleSystems;

	void Awake()
	{
		particleSystems = GetComponentsInChildren<ParticleSystem>(true);
		
		if(startOnAwake)
			Play();
		else
			Stop();
	}
	
	void Start()
	{
	}
	
	void Update()
	{
	}
	
	public void Play(bool state)
	{
		if(state)
			Play();
		else
			Stop();
	}
	
	public void Play()
	{
		foreach(ParticleSystem system in particleSystems)
		{
			system.Play();
		}
	}
	
	public void Stop()
	{
		foreach(ParticleSystem system in particleSystems)
		{
			system.Stop();
		}
	}
	
	public bool IsPlaying()
	{
		bool result = false;
		
		foreach(ParticleSystem system in particleSystems)
		{
			// Null entries are skipped, so child systems that have been destroyed do not count as
			// playing.
			if((system != null) && system.IsAlive())
				result = true;
		}
		
		return result;
	}
	
	public void SetStartSpeed(float speed)
	{
		if(speedControlledSystems != null && speedControlledSystems.Length > 0)
		{
			foreach(ParticleSystem system in speedControlledSystems)
			{
				system.startSpeed = speed;
			}
		}
	}
}
