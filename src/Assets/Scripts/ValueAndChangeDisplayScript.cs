/*
 * Shows an integer and, when it changes, slides in a "+n" or "-n" label with extra text, which
 * slides out once it has been fully onscreen for changeDisplayTime seconds. SetValue updates the
 * number quietly; UpdateValue also runs the change display, and only when the value really
 * differs.
 */
using UnityEngine;

public class ValueAndChangeDisplayScript : MonoBehaviour
{
	public GameObject			valueObject;
	public UILabel				valueLabel;
	public UIBarSliderScript	changeObject;
	public UILabel				changeLabel;
	public UILabel				changeInfoLabel;

	public float				changeDisplayTime = 1.0f;

	int							value = 0;
	float						timer = 0.0f;

	private void Start()
	{
		changeObject.SetState(UIBarSliderScript.EState.Offscreen);
	}

	private void Update()
	{
		if (changeObject.GetState() == UIBarSliderScript.EState.Onscreen)
		{
			// The timer runs only while fully onscreen, so slide-in time does not count toward the
			// display time.
			timer -= Time.deltaTime;
			if (timer <= 0.0f)
			{
				changeObject.SetState(UIBarSliderScript.EState.MovingOffscreen);
			}
		}
	}

	public void SetValue(int valueIn)
	{
		value = valueIn;

		valueLabel.text = value.ToString();
	}

	public void UpdateValue(int valueIn, string awardText = "", bool instantChangeDisplay = false)
	{
		if (value != valueIn)
		{
			int addedValue = valueIn - value;

			value = valueIn;

			valueLabel.text = value.ToString();

			// Going from 10 to 7 shows "-3"; from 10 to 15 shows "+5".
			changeLabel.text = (addedValue > 0 ? "+" : "-") + Mathf.Abs(addedValue);
			changeInfoLabel.text = awardText;

			timer = changeDisplayTime;

			if (instantChangeDisplay)
			{
				// An instant display skips the slide-in and starts the countdown at once.
				changeObject.SetState(UIBarSliderScript.EState.Onscreen);
			}
			else
			{
				changeObject.SetState(UIBarSliderScript.EState.MovingOnscreen);
			}
		}
	}
}
