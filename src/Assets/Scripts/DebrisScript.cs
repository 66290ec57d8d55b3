/*
 * A pooled debris piece that lives for a slightly random time, shrinks its child during the last
 * part of that life, and then goes back to its pool. The child is either the object's own first
 * child, found in Awake, or one borrowed through SetChild. A borrowed child is put back under its
 * former parent with its saved local transform, and the finish callback runs. Release and Reset
 * return a borrowed child early and restart the timer.
 */
using UnityEngine;

public class DebrisScript : MonoBehaviour
{
	public GameObject child
	{ get; private set; }
	
	private ObjectPoolScript fromPool;
	
	public float lifeTime = 1.5f;
	public float lifeTimeVariance = 0.15f;
	public float fadeAfterPercent = 0.5f;
	public float easeOut = 4f;
	
	/// <summary>
	/// Seconds lived since the last Reset or recycle, clamped to myLifeTime.
	/// </summary>
	private float life;
	
	private Vector3 initialScale;
	private float myLifeTime;
	private Rigidbody rigidBody;
	/// <summary>
	/// True only when the prefab came with its own child; only a borrowed child is returned when
	/// life ends.
	/// </summary>
	private bool startedWithChild;
	
	private GameObject returnChildTo;
	private Vector3 returnChildLocalPosition;
	private Quaternion returnChildLocalRotation;
	private Vector3 returnChildLocalScale;
	
	public delegate void DebrisFinishedCallback();
	
	private DebrisFinishedCallback finishCallback;
	
	void Awake()
	{
		rigidBody = GetComponent<Rigidbody>();
		
		if(transform.childCount > 0)
		{
			child = transform.GetChild(0).gameObject;
		}
		else
			child = null;
		
		if(child != null)
		{
			startedWithChild = true;
			initialScale = child.transform.localScale;
		}
	}
	
	void Start()
	{		
	}
	
	public void Reset()
	{
		ReturnChild();
		
		life = 0f;
		// With the defaults of 1.5 and 0.15 the life falls between 1.35 and 1.65 seconds. Reset
		// must run before the first Update, or myLifeTime stays 0 and the piece is released on its
		// first frame.
		myLifeTime = lifeTime + Random.Range(-lifeTimeVariance, lifeTimeVariance);
		
		rigidBody.velocity = Vector3.zero;
	}
	
	public void Release()
	{
		Reset();
		
		if(fromPool != null)
			fromPool.ReleaseObject(this.gameObject);
	}
	
	void Update()
	{
		life += Time.deltaTime;
		life = Mathf.Clamp(life, 0f, myLifeTime);
		
		if(child != null)
		{
			if(life > (myLifeTime * fadeAfterPercent))
			{
				// Worked example: myLifeTime 1.5 and fadeAfterPercent 0.5 start the shrink at 0.75
				// s. At 1.125 s the progress is 0.5, and 0.5^4 = 0.0625, so the scale is still
				// about 94% of initialScale. It reaches zero at 1.5 s.
				child.transform.localScale = Vector3.Lerp(initialScale, Vector3.zero, Mathf.Pow((life - (myLifeTime * fadeAfterPercent)) / (myLifeTime * (1f - fadeAfterPercent)), easeOut));
			}
			else
				child.transform.localScale = initialScale;
		}
		
		if(life >= myLifeTime)
		{
			fromPool.ReleaseObject(this.gameObject);
			
			if(!startedWithChild)
			{
				ReturnChild();
			}
			
			// Restarts the timer so the pooled object can be reused without a Reset.
			life = 0f;
		}
	}
	
	public void SetPool(ObjectPoolScript pool)
	{
	 	fromPool = pool;
	}
	
	/// <summary>
	/// Saves the borrowed object's parent and local transform so ReturnChild can restore them, then
	/// centres it on this debris. initialScale becomes its current scale.
	/// </summary>
	public void SetChild(GameObject newChild, GameObject previousParent, DebrisFinishedCallback finsihedCallbackIn)
	{
		finishCallback = finsihedCallbackIn;

		returnChildTo = previousParent;
		returnChildLocalPosition = newChild.transform.localPosition;
		returnChildLocalRotation = newChild.transform.localRotation;
		returnChildLocalScale = newChild.transform.localScale;
		newChild.transform.SetParent(transform, false);
		newChild.transform.localPosition = Vector3.zero;
		newChild.transform.localRotation = Quaternion.identity;
		child = newChild;
		initialScale = child.transform.localScale;
	}	
	
	void ReturnChild()
	{
		// Does nothing for a prefab's own child, because returnChildTo is only set by SetChild.
		if(child != null && returnChildTo != null)
		{
			child.transform.SetParent(returnChildTo.transform, true);
			child.transform.localPosition = returnChildLocalPosition;
			child.transform.localRotation = returnChildLocalRotation;
			child.transform.localScale = returnChildLocalScale;
			child = null;
			returnChildTo = null;

			// Child and parent are cleared before the callback runs, so a second call does not
			// return the child twice.
			finishCallback();
			finishCallback = null;
		}
	}
}
