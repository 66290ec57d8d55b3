/*
 * Holds a fixed palette of eight colours, each built from 0–255 channel values divided by 255 with
 * full alpha, and maps EColour values to them.
 */
using UnityEngine;

public class ColourScript
{
	/// <summary>
	/// Each field is static and not readonly, so assigning a new colour here changes what every
	/// direct reader and GetColour return.
	/// </summary>
	public static Color red = new Color(220.0f/255.0f, 40.0f/255.0f, 10.0f/255.0f, 1.0f);
	public static Color green = new Color(0.0f/255.0f, 182.0f/255.0f, 0.0f/255.0f, 1.0f);
	public static Color pink = new Color(120.0f/255.0f, 37.0f/255.0f, 181.0f/255.0f, 1.0f);
	public static Color blue = new Color(0.0f/255.0f, 121.0f/255.0f, 194.0f/255.0f, 1.0f);
	public static Color yellow = new Color(250.0f/255.0f, 250.0f/255.0f, 0.0f/255.0f, 1.0f);
	public static Color orange = new Color(255.0f/255.0f, 163.0f/255.0f, 0/255.0f, 1.0f);
	public static Color black = new Color(64.0f/255.0f, 64.0f/255.0f, 64.0f/255.0f, 1.0f);
	public static Color white = new Color(255.0f/255.0f, 255.0f/255.0f, 255.0f/255.0f, 1.0f);

	/// <summary>
	/// Any EColour value not matched by a case falls out of the switch and gets red.
	/// </summary>
	public static Color GetColour(EColour colour)
	{
		switch (colour)
		{
		case EColour.Red: return red;
		case EColour.Green: return green;
		case EColour.Pink: return pink;
		case EColour.Blue: return blue;
		case EColour.Yellow: return yellow;
		case EColour.Orange: return orange;
		case EColour.Black: return black;
		case EColour.White: return white;
		}
		//Fail
		return red;
	}
}
