using UnityEngine;
using System.Collections.Generic;

//Vector and dictionary helpers shared by the game scripts
public static class MathsExtentionScript
{
	//The signed unit axis nearest to the vector
	public static Vector3 RoundToAxis(this Vector3 vector)
	{
		float x = Mathf.Abs(vector.x);
		float y = Mathf.Abs(vector.y);
		float z = Mathf.Abs(vector.z);

		// Ties go to x, then y, so (1,1,0) gives (1,0,0). A zero vector gives (1,0,0) because
		// Mathf.Sign(0) is 1.
		if (x >= y && x >= z)
		{
			return new Vector3(Mathf.Sign(vector.x), 0f, 0f);
		}
		if (y >= z)
		{
			return new Vector3(0f, Mathf.Sign(vector.y), 0f);
		}
		return new Vector3(0f, 0f, Mathf.Sign(vector.z));
	}

	//The vector turned about the axis (through the origin) by the angle in degrees
	public static Vector3 RotateAround(Vector3 vector, Vector3 axis, float degrees)
	{
		return Quaternion.AngleAxis(degrees, axis) * vector;
	}

	//Gets the value under the key when there is one of type T
	public static bool TryGetValue<T>(Dictionary<string, object> dictionary, string key, out T value)
	{
		object found;
		// A null value or a value of another type counts as missing, and value becomes default(T).
		if (dictionary.TryGetValue(key, out found) && found is T)
		{
			value = (T)found;
			return true;
		}

		value = default(T);
		return false;
	}
}
