/*
 * Tests for the two swipe detectors, fed through simulated touches and mouse input one frame at a
 * time. Touch checks the gesture controller's speed, length and straightness limits. Drag checks
 * the swipe detector's screen-share threshold and its enabled directions, read while the button is
 * still held.
 */
using UnityEngine;
using Xunit;
using static Scenes;
using Swipe = GestureControllerScript.SwipeDirection;
using ESwipe = SwipeDetectionScript.ESwipe;

// Touch and mouse swipes
public class InputComponentTests : ComponentTest
{
	// A finger down at from, moved to over the given frames, lifted there
	private static Swipe Touch(GestureControllerScript gestures, Vector2 from, Vector2 to, int frames)
	{
		// A swipe is one Began, a Moved for each frame on a straight line, an Ended, and then a
		// frame with no touches, so the next swipe starts clean.
		EngineHost.SetTouches(new[] { new Touch { position = from, phase = TouchPhase.Began } });
		Game.Wait(1);
		for (int i = 1; i <= frames; i++)
		{
			Vector3 at = Vector3.Lerp(from, to, (float)i / frames);
			EngineHost.SetTouches(new[] { new Touch { position = new Vector2(at.x, at.y), phase = TouchPhase.Moved } });
			Game.Wait(1);
		}
		EngineHost.SetTouches(new[] { new Touch { position = to, phase = TouchPhase.Ended } });
		Game.Wait(1);
		EngineHost.SetTouches(new Touch[0]);
		Game.Wait(1);
		return gestures.lastSwipe;
	}

	// The mouse pressed at from and dragged to, read while still held, then released
	private static ESwipe Drag(SwipeDetectionScript swipes, float fromX, float fromY, float toX, float toY)
	{
		EngineHost.SetMouse(new Vector3(fromX, fromY, 0f), true);
		Game.Wait(1);
		EngineHost.SetMouse(new Vector3(toX, toY, 0f), true);
		Game.Wait(2);
		// The direction is read while the button is still down. After release it must return to
		// None, which is checked for every drag.
		ESwipe swipe = swipes.lastSwipeDirection;
		EngineHost.SetMouse(new Vector3(toX, toY, 0f), false);
		Game.Wait(2);
		Assert.Equal(ESwipe.None, swipes.lastSwipeDirection);
		return swipe;
	}

	[Fact]
	public void AQuickHorizontalTouchSwipeIsLeftOrRightButNotADriftSlowOrShortOne()
	{
		Bare();
		GestureControllerScript gestures = Make<GestureControllerScript>("Gestures");

		// 200 px right in 10 frames counts even with 50 px of vertical drift. 400 px of drift, a
		// 10 px move, or the same 200 px spread over 40 frames all give None.
		Assert.Equal(Swipe.Right, Touch(gestures, new Vector2(100f, 600f), new Vector2(300f, 650f), 10));
		Assert.Equal(Swipe.Left, Touch(gestures, new Vector2(600f, 600f), new Vector2(400f, 600f), 10));
		Assert.Equal(Swipe.None, Touch(gestures, new Vector2(100f, 600f), new Vector2(300f, 1000f), 10));
		Assert.Equal(Swipe.None, Touch(gestures, new Vector2(100f, 600f), new Vector2(110f, 600f), 10));
		Assert.Equal(Swipe.None, Touch(gestures, new Vector2(100f, 600f), new Vector2(300f, 600f), 40));
	}

	[Fact]
	public void AMouseSwipePastItsShareOfTheScreenCountsInTheEnabledDirectionsOnly()
	{
		Bare();
		MainCamera(Vector3.zero);
		SwipeDetectionScript swipes = Make<SwipeDetectionScript>("Swipes");
		swipes.detectLeft = true;
		swipes.detectUp = true;
		swipes.mouseMoveForSwipe = 0.1f;

		// Only left and up are enabled. A 100 px move counts where 60 px does not, and right and
		// down give None whatever their length.
		Assert.Equal(ESwipe.Left, Drag(swipes, 360f, 640f, 260f, 640f));
		Assert.Equal(ESwipe.None, Drag(swipes, 360f, 640f, 300f, 640f));
		Assert.Equal(ESwipe.None, Drag(swipes, 360f, 640f, 460f, 640f));
		Assert.Equal(ESwipe.Up, Drag(swipes, 360f, 640f, 360f, 800f));
		Assert.Equal(ESwipe.None, Drag(swipes, 360f, 640f, 360f, 480f));
		// For these diagonals the larger movement decides: 260 px up beats 100 px left, and 100 px
		// left beats 80 px up.
		Assert.Equal(ESwipe.Up, Drag(swipes, 360f, 640f, 260f, 900f));
		Assert.Equal(ESwipe.Left, Drag(swipes, 360f, 640f, 260f, 720f));
	}
}
