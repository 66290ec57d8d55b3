/*
 * Plays one named Animator state on every child Animator. While it runs, the children can be
 * shown, the listed objects' renderers hidden and a dedicated camera swapped in. Play captures the
 * main camera, applies those changes and starts the state. Update polls the Animators each frame
 * and reverses the changes once none is transitioning or still inside that state's first cycle.
 * Start sets up the idle state.
 */
using UnityEngine;

/**
	For any objects with Animation children
**/
public class PlayChildAnimationScript : MonoBehaviour {

	public bool hideWhenNotPlaying = true;
	public Camera useCamera;
	public GameObject[] hideObjects;

	private string playingAnimState;
	private bool playing;

	private Camera previousCamera;

	// Use this for initialization
	void Start () {
		if(hideWhenNotPlaying)
		{
			Visible(false);
		}

		if(useCamera)
		{
			useCamera.enabled = false;
		}

		playing = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(playing)
		{
			//gets all possible children objects
			Animator[] animationObjects = GetComponentsInChildren<Animator>();

			bool isFinished = true;

			foreach(Animator anim in animationObjects)
			{
				AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);

				// A normalizedTime under 1 means the state has not completed a cycle. An Animator
				// sitting in any other state does not hold up finishing.
				if(anim.IsInTransition(0) || (info.IsName(playingAnimState) && info.normalizedTime < 1))
				{ 
					isFinished = false;
				}
			}

			//not set to loop, and is finished
			if(isFinished)
			{
				if(hideWhenNotPlaying)
				{
					Visible(false);
				}

				SetVisibility(hideObjects, true);
				
				if(useCamera)
				{
					useCamera.enabled = false;
					previousCamera.enabled = true;
				}

				playing = false;
			}
		}
	}

	public void Play(string animState)
	{
		// Only the first Play of a run records the camera, so a repeated call mid-run keeps the
		// camera that was active when the run began.
		if(!playing)
		{
			previousCamera = Camera.main;
		}

		playingAnimState = animState;
		playing = true;

		if(hideWhenNotPlaying)
		{
			Visible(true);
		}

		SetVisibility(hideObjects, false);

		if(useCamera)
		{
			useCamera.enabled = true;
			previousCamera.enabled = false;
		}

		//gets all possible children objects
		Animator[] animationObjects = GetComponentsInChildren<Animator>();
		
		foreach(Animator anim in animationObjects)
		{
			anim.Play(animState);
		}
	}

	public bool IsPlaying()
	{
		return playing;
	}

	private void Visible(bool isVisible)
	{
		Renderer[] renderObjects = GetComponentsInChildren<Renderer>();
		
		foreach(Renderer renderer in renderObjects)
		{
			renderer.enabled = isVisible;
		}
	}

	private void SetVisibility(GameObject[] objects, bool visible)
	{
		foreach(GameObject obj in objects)
		{
			// Only each listed object's own renderers change, not those of its children.
			Renderer[] renderObjects = obj.GetComponents<Renderer>();
			
			foreach(Renderer renderer in renderObjects)
			{
				renderer.enabled = visible;
			}
		}
	}

}
