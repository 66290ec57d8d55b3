using System;
using System.IO;
using UnityEngine;
using Xunit;
using static Scenes;

// Components on objects built as a scene holds them, in the started game or on the bare engine
public abstract class ComponentTest : Play
{
	// The engine with no scenes, for components that need nothing of the game
	protected void Bare()
	{
		Directory.CreateDirectory(data);
		EngineHost.dataFolder = data;
		EngineHost.Reset();
	}

	protected static Camera MainCamera(Vector3 position)
	{
		Camera camera = Make<Camera>("Main Camera");
		camera.gameObject.tag = "MainCamera";
		camera.transform.position = position;
		return camera;
	}

	protected static AudioClip Clip(string name, float seconds)
	{
		// The sample count is seconds times the 44100 Hz rate, so a 0.2 s clip gets 8820 mono
		// samples.
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	}

	protected static void Near(Vector3 expected, Vector3 actual, float within = 0.001f)
	{
		// Passes only when the distance is strictly below within, 0.001 by default.
		Assert.True(Vector3.Distance(expected, actual) < within, "expected " + expected + " but was " + actual);
	}
}

// Sound effects, music and the scripts that play sounds on objects
public class AudioComponentTests : ComponentTest
{
	[Fact]
	public void SoundEffectsPlayByEnumOrClipExclusiveOnlyWhenIdleOrInterruptingNoneWhenOff()
	{
		Start();
		Game.Wait(120);
		SFXControllerScript sfx = SFXControllerScript.instance;
		AudioSource source = sfx.GetComponent<AudioSource>();

		// Neither of these calls asks for exclusive play, so both print, and IsAudioPlaying stays
		// false afterwards.
		string heard = Printed(() => { sfx.PlaySound(ESound.Click); sfx.PlaySound(Clip("Beep", 1f)); });
		Assert.Contains("play Click on SFXController", heard);
		Assert.Contains("play Beep on SFXController", heard);
		Assert.False(sfx.IsAudioPlaying());

		// A second exclusive call while CollectToken still plays is ignored, and the clip keeps
		// its name; the fourth argument, true, lets Click interrupt it.
		sfx.PlaySound(ESound.CollectToken, 1f, true);
		sfx.PlaySound(ESound.Click, 1f, true);
		Assert.Equal("CollectToken", source.clip.name);
		sfx.PlaySound(ESound.Click, 1f, true, true);
		Assert.Equal("Click", source.clip.name);
		Assert.True(sfx.IsAudioPlaying());

		sfx.SetSFXEnabled(false);
		Game.Wait(30);
		// With sounds off, none of the three calls prints anything, not even the interrupting one.
		Assert.Equal("", Printed(() => { sfx.PlaySound(ESound.Click); sfx.PlaySound(Clip("Beep", 1f)); sfx.PlaySound(ESound.CollectToken, 1f, true, true); }));
		Assert.False(sfx.IsAudioPlaying());

		Camera.main.transform.position = new Vector3(3f, 4f, 5f);
		Game.Wait(1);
		// After one frame the controller takes on the main camera's position and rotation.
		Assert.Equal(Camera.main.transform.position, sfx.transform.position);
		Assert.Equal(Camera.main.transform.rotation, sfx.transform.rotation);
	}

	[Fact]
	public void MusicLoopsTheChosenTrackUntilStoppedAndStaysQuietWhenMusicIsOff()
	{
		Start();
		Game.Wait(120);
		MusicControllerScript music = MusicControllerScript.instance;
		AudioSource source = music.GetComponent<AudioSource>();

		music.PlayMusic(EMusic.StartupMusic);
		// After 60 × 12 = 720 steps, the startup track is still the clip and still playing.
		Game.Wait(60 * 12);
		Assert.Equal(ConfigCommonScript.instance.startupMusic, source.clip);
		Assert.True(source.isPlaying);

		music.StopMusic();
		Assert.False(source.isPlaying);
		SaveDataScript.instance.SetMusicEnabled(false);
		music.PlayMusic(EMusic.TitleMusic);
		// With music off, PlayMusic neither starts the source nor swaps in the title track.
		Assert.False(source.isPlaying);
		Assert.Equal(ConfigCommonScript.instance.startupMusic, source.clip);
	}

	[Fact]
	public void AudioSourcesOnObjectsFollowTheSoundSetting()
	{
		Start();
		Game.Wait(120);
		// Sounds are turned off before either object is made, so both scripts have to apply the
		// setting on their first frame; once sounds are back on, only AudioSourceController's
		// source follows, and EnableAudioSourceScript's stays off.
		SFXControllerScript.instance.SetSFXEnabled(false);
		GameObject ambience = Make("Ambience");
		AudioSource once = ambience.AddComponent<AudioSource>();
		ambience.AddComponent<EnableAudioSourceScript>();
		GameObject duck = Make("Duck");
		AudioSource always = duck.AddComponent<AudioSource>();
		duck.AddComponent<AudioSourceController>();
		Game.Wait(1);
		Assert.False(once.enabled);
		Assert.False(always.enabled);

		SFXControllerScript.instance.SetSFXEnabled(true);
		Game.Wait(1);
		Assert.True(always.enabled);
		Assert.False(once.enabled);
	}

	[Fact]
	public void AnimationEventsPlayTheirClipThroughTheSoundEffectsOrFromTheObject()
	{
		Start();
		Game.Wait(120);
		GameObject duck = Make("Duck", null, false);
		Animator animator = duck.AddComponent<Animator>();
		animator.AddClip("Walk", 1f, "PlaySound", 0.5f, Clip("Footstep", 0.2f));
		animator.AddClip("Call", 1f, "SoundEvent", 0.5f, Clip("Quack", 0.2f));
		duck.AddComponent<AnimatorAudioController>();
		duck.AddComponent<PlaySoundEventScript>();
		// The object is set active only after its clips and both scripts have been added.
		duck.SetActive(true);
		Game.Wait(1);

		animator.Play("Walk");
		Assert.Contains("play Footstep on SFXController", Printed(() => Game.Wait(40)));
		animator.Play("Call");
		// Walk's PlaySound event is heard through the sound-effects controller, while Call's
		// SoundEvent plays from the duck itself, whose source the assert below finds fully
		// spatial.
		Assert.Contains("play Quack on Duck", Printed(() => Game.Wait(40)));
		Assert.Equal(1f, duck.GetComponent<AudioSource>().spatialBlend);

		SFXControllerScript.instance.SetSFXEnabled(false);
		animator.Play("Walk");
		Assert.Equal("", Printed(() => { Game.Wait(40); animator.Play("Call"); Game.Wait(40); }));
	}

	[Fact]
	public void AnImpactPlaysLouderAndHigherTheFasterItIsBetweenItsBounds()
	{
		// The bare engine is enough here, because SendMessage hands the collision to the script
		// directly.
		Bare();
		PlaySoundOnCollision bump = Make<PlaySoundOnCollision>("Ball");
		AudioSource source = bump.soundToPlay = bump.gameObject.AddComponent<AudioSource>();
		source.clip = Clip("Bump", 0.5f);
		bump.allowInterrupt = false;
		Action<float> hit = speed => bump.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { relativeVelocity = new Vector2(0f, speed) });

		// The asserted values: speed 0.5 plays nothing, 3 gives volume 0.5 and pitch 1.5, 9 gives
		// 1 and 2, and with modulatePitch off, 2 gives 0.25 while the pitch stays at 2.
		hit(0.5f);
		Assert.False(source.isPlaying);
		hit(3f);
		Assert.True(source.isPlaying);
		Assert.Equal(0.5f, source.volume);
		Assert.Equal(1.5f, source.pitch);
		// With allowInterrupt off, this hit comes while Bump still plays and leaves the volume at
		// 0.5.
		hit(5f);
		Assert.Equal(0.5f, source.volume);

		Game.Wait(40);
		hit(9f);
		Assert.Equal(1f, source.volume);
		Assert.Equal(2f, source.pitch);
		Game.Wait(40);
		bump.modulatePitch = false;
		hit(2f);
		Assert.Equal(0.25f, source.volume);
		Assert.Equal(2f, source.pitch);
	}
}
