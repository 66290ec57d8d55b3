using UnityEngine;

public class RandomIntAnimationScript : StateMachineBehaviour {

	public float setAfterTime = 0.0f;
	public float setAfterTimeRange = 0.0f;
	public int startRange = 0;
	public int randomRange = 0;

	private float timer;
	private bool hasSet = false;

	// OnStateEnter is called before OnStateEnter is called on any state inside this state machine
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// Random reads 0 from state entry until the timer runs out.
		animator.SetInteger("Random", 0);
		// Delay is setAfterTime plus a random extra between 0 and setAfterTimeRange.
		timer = setAfterTime + Random.Range(0,setAfterTimeRange);
		hasSet = false;
	}

	// OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		//ensure that this bit of the code is only run once per state
		if(!hasSet)
		{
			////Reduce the timer by time since last update
			timer -= Time.deltaTime;
			// The int Range excludes its max, giving startRange to startRange+randomRange-1. A
			// randomRange of 0 yields startRange.
			if(timer <= 0.0f)
			{
				////////Randomise an integer within a range, and set as the state
				animator.SetInteger("Random", Random.Range(startRange, startRange + randomRange));
				hasSet = true;
			}
		}
	}
}
