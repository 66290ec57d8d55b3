/*
 * While playing, wraps time over one period of onTime plus offTime and sets state to true for the
 * first onTime of each period. For example, onTime 0.5 and offTime 0.25 give 0.5 s on and then
 * 0.25 s off.
 */
using UnityEngine;

public class FlasherScript : MonoBehaviour
{
	public float onTime;
	public float offTime;
	
	public float time;
	public bool playing;
	public bool state;
	
	void Start()
	{
		
	}
	
	void Update()
	{
		
		if(playing)
		{
			time += Time.deltaTime;
			time = Mathf.Repeat(time, onTime + offTime);
			
			if(time > onTime)
				state = false;
			else
				state = true;
		}
		
	}
}
