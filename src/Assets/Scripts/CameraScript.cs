using UnityEngine;

/*****************************************************************************
 * CameraScript
 * @brief The game camera: which way it looks across the world and the cube shading it wants
 *****************************************************************************/
public class CameraScript : MonoBehaviour
{
	public static CameraScript instance { get; private set; }	// Reference to the instance of the script

	public ECameraOrientation orientation = ECameraOrientation.PlusZMinusX;	// Used to pick a cell on another grid level
	public Color cubeGradientTop = Color.white;					// Cube shading at the top
	public Color cubeGradientBottom = Color.white;				// Cube shading at the bottom
	public float cubeGradientFactor = 1.0f;						// Range of the cube shading

	void Awake()
	{
		// Only allow one instance of this GameObject
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
	}
}
