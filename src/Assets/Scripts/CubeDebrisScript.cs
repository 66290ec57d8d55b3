/*
 * Pooled debris piece that falls under its own acceleration, shrinks its first child to nothing
 * over a slightly random lifetime, then hands itself back to its pool. SetPool must have been
 * called before a lifetime runs out, and Reset is what picks a fresh lifetime and restores the
 * child's scale before reuse. SetSideColour recolours one material of the child's renderer for
 * each cube side.
 */
using UnityEngine;

public class CubeDebrisScript : MonoBehaviour
{
	public Vector3 gravity;

	public float lifeTime = 1.5f;
	public float lifeTimeVariance = 0.15f;
	public float fadeAfterPercent = 0.5f;
	public float easeOut = 4f;

	ObjectPoolScript fromPool;

	float life;
	Vector3 initialScale;

	GameObject child;
	
	float myLifeTime;
	
	Rigidbody rigidBody;
	
	private void Awake()
	{
		child = transform.GetChild(0).gameObject;
		initialScale = child.transform.localScale;

		rigidBody = GetComponent<Rigidbody>();
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	public void Reset()
	{
		life = 0f;
		child.transform.localScale = initialScale;
		// The lifetime is jittered per use: with the defaults 1.5 and 0.15 it falls between 1.35
		// and 1.65 seconds.
		myLifeTime = lifeTime + Random.Range(-lifeTimeVariance, lifeTimeVariance);
	}
	
	private void FixedUpdate()
	{
		// Acceleration mode ignores mass, so every piece falls at the same rate whatever its
		// Rigidbody mass.
		rigidBody.AddForce(gravity, ForceMode.Acceleration);
	}
	
	// Update is called once per frame
	void Update ()
	{
		life += Time.deltaTime;
		// Clamping keeps life at or below myLifeTime, so the fade fraction below never goes past
		// 1.
		life = Mathf.Clamp(life, 0f, myLifeTime);
		
		if (life >= myLifeTime)
		{
			fromPool.ReleaseObject(gameObject);
			// Life restarts at zero on release, so the same frame restores the full scale through
			// the else branch.
			life = 0f;
		}

		if (life > myLifeTime * fadeAfterPercent)
        {
            // Eased shrink: with a 1.5 s lifetime and fadeAfterPercent 0.5, fading starts at 0.75
            // s; at 1.125 s the fraction is 0.5, and 0.5 to the power 4 is 0.0625, so the child is
            // still about 94% size and collapses mostly near the end.
            child.transform.localScale = Vector3.Lerp(initialScale, Vector3.zero, Mathf.Pow((life - myLifeTime * fadeAfterPercent) / (myLifeTime * (1f - fadeAfterPercent)), easeOut));
        }
        else
        {
            child.transform.localScale = initialScale;
        }
	}
	
	public void SetSideColour(ECubeSide side, EColour colour)
	{
		Color newColour = ColourScript.GetColour(colour);
	
		// The side's enum value is used as the material index, so the child's renderer needs one
		// material per side in that order.
		child.GetComponent<Renderer>().materials[(int)side].SetColor("_Colour", newColour);
		child.GetComponent<Renderer>().materials[(int)side].mainTexture = null;
		child.GetComponent<Renderer>().materials[(int)side].SetFloat("_UseTexture", 0f);
	}

	public void SetPool(ObjectPoolScript pool)
	{
		fromPool = pool;
	}
}
