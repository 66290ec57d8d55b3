// Stand-in for Unity's engine (UnityEngine): audio (records and prints what plays), Animator (clips the host registers:
// a state name, a length and an optional event method sent at a time, with its object parameter when given), state
// machine behaviours, ParticleSystem (plays for a duration).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }

		AudioClip()
		{
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float spatialBlend;
		public float reverbZoneMix;
		public float dopplerLevel;
		bool playing;
		float startedAt;

		internal override void OnEngineEnable()
		{
			if (playOnAwake)
				Play();
		}

		internal override void OnEngineDisable()
		{
			playing = false;
		}

		internal override void AfterClone(Func<Object, Object> map)
		{
			playing = false;
		}

		public bool isPlaying
		{
			// Pitch is ignored, so a clip counts as playing for its length in unscaled seconds
			// whatever the pitch, unlike Unity, where a higher pitch ends the clip sooner.
			get { return playing && live && clip != null && (loop || Time.unscaledTime - startedAt < clip.length); }
		}

		public void Play()
		{
			if (!live || clip == null)
				return;
			playing = true;
			startedAt = Time.unscaledTime;
			// Nothing is heard in this stub; playing only writes a line to the console.
			Console.WriteLine("[audio] play " + clip.name + " on " + name);
		}

		public void Stop()
		{
			playing = false;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			if (live && clip != null)
				Console.WriteLine("[audio] play " + clip.name + " on " + name);
		}
	}

	public class AudioListener : Behaviour
	{
		public static bool pause;
	}

	public struct AnimatorStateInfo
	{
		internal string state;
		public float normalizedTime { get; internal set; }

		public bool IsName(string name)
		{
			return state != null && (name == state || name.EndsWith("." + state));
		}
	}

	public class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
	}

	public sealed class Animator : Behaviour
	{
		class Clip
		{
			public string state;
			public float length;
			public string eventFunction;
			public float eventTime;
			public Object eventParameter;
		}

		List<Clip> clips = new List<Clip>();
		List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		Clip current;
		float stateTime;
		bool eventSent;

		public void AddClip(string state, float length, string eventFunction = null, float eventTime = 0f, Object eventParameter = null)
		{
			clips.Add(new Clip { state = state, length = length, eventFunction = eventFunction, eventTime = eventTime, eventParameter = eventParameter });
		}

		public void AddBehaviour(StateMachineBehaviour behaviour)
		{
			behaviours.Add(behaviour);
		}

		internal override void AfterClone(Func<Object, Object> map)
		{
			clips = new List<Clip>(clips);
			behaviours = behaviours.Select(b => (StateMachineBehaviour)b.ShallowCopy()).ToList();
			parameters = new Dictionary<string, object>(parameters);
			current = null;
		}

		internal override void OnEngineEnable()
		{
			current = null;
		}

		AnimatorStateInfo Info()
		{
			return new AnimatorStateInfo { state = current?.state,
				normalizedTime = current == null || current.length <= 0f ? 1f : stateTime / current.length };
		}

		void Enter(Clip clip, float normalizedTime)
		{
			current = clip;
			stateTime = normalizedTime * clip.length;
			eventSent = false;
			foreach (StateMachineBehaviour b in behaviours)
			{
				b.OnStateMachineEnter(this, 0);
				b.OnStateEnter(this, Info(), 0);
			}
		}

		internal void Advance(float deltaTime)
		{
			if (current == null)
				return;
			Clip playing = current;
			stateTime += deltaTime;
			foreach (StateMachineBehaviour b in behaviours)
				b.OnStateUpdate(this, Info(), 0);
			if (playing == current && playing.eventFunction != null && !eventSent && stateTime >= playing.eventTime)
			{
				eventSent = true;
				if (playing.eventParameter != null)
					gameObject.SendMessage(playing.eventFunction, playing.eventParameter);
				else
					gameObject.SendMessage(playing.eventFunction);
			}
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Clip clip = clips.Find(c => c.state == stateName);
			if (clip == null || (clip == current && float.IsNegativeInfinity(normalizedTime)))
				return;
			Enter(clip, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
		}

		public void SetTrigger(string name)
		{
			// A trigger in this stub jumps straight into the clip whose state name equals the
			// trigger name, unlike Unity, which sets a trigger parameter that only the
			// controller's transitions act on.
			Clip clip = clips.Find(c => c.state == name);
			if (clip != null)
				Enter(clip, 0f);
		}

		public void SetInteger(string name, int value)
		{
			parameters[name] = value;
		}

		public int GetInteger(string name)
		{
			object value;
			return parameters.TryGetValue(name, out value) ? (int)value : 0;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return Info();
		}

		public bool IsInTransition(int layerIndex)
		{
			// The stub has no transitions, so this is always false, while Unity reports true
			// during a blend between states.
			return false;
		}
	}

	public class ParticleSystem : Component
	{
		public float duration = 1f;
		public float startSpeed;
		bool playing;
		float elapsed;

		internal override void OnEngineEnable()
		{
			Play(false);
		}

		internal override void OnEngineDisable()
		{
			playing = false;
		}

		internal override void AfterClone(Func<Object, Object> map)
		{
			playing = false;
		}

		internal void Advance(float deltaTime)
		{
			elapsed += deltaTime;
			if (elapsed >= duration)
				playing = false;
		}

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				system.playing = true;
				system.elapsed = 0f;
			}
		}

		public void Stop()
		{
			foreach (ParticleSystem system in Systems(true))
				system.playing = false;
		}

		public bool IsAlive()
		{
			return Systems(true).Any(s => s.playing);
		}
	}
}
