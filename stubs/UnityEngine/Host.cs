// Stand-in for Unity's engine (UnityEngine): the player loop and its host API (EngineHost: scenes, frame step, input),
// Time, Input, Screen, coroutines and their yield instructions, SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static string dataFolder;
		public static List<string> openedURLs = new List<string>();

		internal const int DontDestroyScene = -1;
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Component> components = new List<Component>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static int suspended;
		internal static List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static List<Object> destroyQueue = new List<Object>();
		static List<KeyValuePair<int, LoadSceneMode>> pendingLoads = new List<KeyValuePair<int, LoadSceneMode>>();
		static List<AsyncOperation> pendingOperations = new List<AsyncOperation>();
		static int activeScene;
		static int creationScene;
		static bool sceneLoaded;
		static bool mouseHeld;

		public static void Reset()
		{
			// The old run quits: its scripts are disabled (so they let go of static events) and forgotten as destroyed
			foreach (Component c in components.ToArray())
				Sleep(c);
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
			}
			foreach (Component c in components)
			{
				c.destroyed = true;
			}
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			scenes.Clear();
			destroyQueue.Clear();
			pendingLoads.Clear();
			pendingOperations.Clear();
			openedURLs.Clear();
			suspended = 0;
			activeScene = creationScene = 0;
			sceneLoaded = false;
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0f;
			Time.timeScale = 1f;
			Time.frameCount = 0;
			mouseHeld = false;
			Input.mousePosition = Vector3.zero;
			Input.mouseNow = Input.mouseBefore = false;
			Input.touches = new Touch[0];
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			PlayerPrefs.Load();
		}

		public static void AddScene(string name, Action build)
		{
			scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		public static void SetMouse(Vector3 position, bool button0Down)
		{
			Input.mousePosition = position;
			mouseHeld = button0Down;
		}

		public static void SetTouches(Touch[] touches)
		{
			Input.touches = touches;
		}

		public static void Step(float deltaTime)
		{
			if (!sceneLoaded && pendingLoads.Count == 0 && scenes.Count > 0)
				LoadScene(0, LoadSceneMode.Single);
			Time.unscaledDeltaTime = deltaTime;
			// deltaTime is scaled by timeScale here but never capped, so one long step moves
			// Time.time by all of it; Unity clamps deltaTime to Time.maximumDeltaTime.
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.unscaledTime += deltaTime;
			Time.frameCount++;
			Input.mouseBefore = Input.mouseNow;
			Input.mouseNow = mouseHeld;

			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb && mb.live && !mb.started && !mb.destroyed)
				{
					mb.started = true;
					Messages.Call(mb, "Start", false, null);
				}
			}
			// FixedUpdate runs exactly once per step whatever deltaTime is; Unity runs it as many
			// times as fixedDeltaTime fits into the elapsed time, which may be none or several.
			CallAll("FixedUpdate");
			CallAll("Update");
			foreach (Coroutine coroutine in coroutines.ToArray())
				if (!coroutine.done && coroutine.Ready())
					Advance(coroutine);
			coroutines.RemoveAll(c => c.done);
			foreach (Component c in components.ToArray())
			{
				try
				{
					if (c.live && !c.destroyed && c is Animator animator)
						animator.Advance(Time.deltaTime);
					else if (c.live && !c.destroyed && c is ParticleSystem particles)
						particles.Advance(Time.deltaTime);
				}
				catch (Exception e)
				{
					Messages.Report(e);
				}
			}
			CallAll("LateUpdate");

			List<Object> due = destroyQueue.ToList();
			destroyQueue.Clear();
			foreach (Object d in due)
				DestroyNow(d);

			List<KeyValuePair<int, LoadSceneMode>> loads = pendingLoads.ToList();
			List<AsyncOperation> operations = pendingOperations.ToList();
			pendingLoads.Clear();
			pendingOperations.Clear();
			for (int i = 0; i < loads.Count; i++)
			{
				LoadScene(loads[i].Key, loads[i].Value);
				operations[i].isDone = true;
			}
		}

		static void CallAll(string message)
		{
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && mb.started && mb.live && !mb.destroyed)
					Messages.Call(mb, message, false, null);
		}

		internal static void Register(GameObject go)
		{
			go.scene = creationScene;
			objects.Add(go);
		}

		// Lifecycle

		internal static void Wake(Component c)
		{
			if (!c.awoken)
			{
				c.awoken = true;
				c.OnEngineAwake();
			}
			if (c.enabledForLifecycle && !c.live && !c.destroyed && c.gameObject.activeInHierarchy)
			{
				c.live = true;
				c.OnEngineEnable();
			}
		}

		internal static void Sleep(Component c)
		{
			if (c.live)
			{
				c.live = false;
				c.OnEngineDisable();
			}
		}

		internal static void HierarchyChanged(GameObject go, bool wasActive)
		{
			if (suspended > 0 || wasActive == go.activeInHierarchy)
				return;
			if (wasActive)
				Deactivate(go);
			else
				Activate(go);
		}

		internal static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (go.activeInHierarchy)
					Wake(c);
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeInHierarchy)
					Activate(child.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				Sleep(c);
				StopCoroutines(c);
			}
			foreach (Transform child in go.transform.children.ToArray())
				Deactivate(child.gameObject);
		}

		static void StopCoroutines(Component c)
		{
			foreach (Coroutine coroutine in coroutines)
				if (coroutine.owner == c)
					coroutine.done = true;
		}

		internal static void QueueDestroy(Object obj)
		{
			if ((object)obj == null)
				return;
			destroyQueue.Add(obj);
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			if (obj is GameObject go)
			{
				List<GameObject> tree = new List<GameObject>();
				Collect(go, tree);
				Deactivate(go);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						if (c.awoken)
							c.OnEngineDestroy();
				if (go.transform.parent != null)
					go.transform.parent.children.Remove(go.transform);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components)
						c.destroyed = true;
					g.destroyed = true;
				}
				objects.RemoveAll(g => g.destroyed);
				components.RemoveAll(c => c.destroyed);
			}
			else if (obj is Component c)
			{
				Sleep(c);
				StopCoroutines(c);
				if (c.awoken)
					c.OnEngineDestroy();
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				components.Remove(c);
			}
			else
				obj.destroyed = true;
		}

		static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.children)
				Collect(child.gameObject, tree);
		}

		// Coroutines

		internal static void Advance(Coroutine coroutine)
		{
			bool moved;
			try
			{
				moved = coroutine.routine.MoveNext();
			}
			catch (Exception e)
			{
				Messages.Report(e);
				moved = false;
			}
			if (!moved)
			{
				coroutine.done = true;
				return;
			}
			coroutine.resumeFrame = Time.frameCount + 1;
			object wait = coroutine.routine.Current;
			if (wait is IEnumerator nested)
				wait = coroutine.owner.StartCoroutine(nested);
			else if (wait is WaitForSeconds seconds)
				coroutine.resumeTime = Time.time + seconds.seconds;
			else if (wait is WaitForSecondsRealtime realtime)
				coroutine.resumeTime = Time.unscaledTime + realtime.seconds;
			coroutine.wait = wait;
		}

		// Scenes

		internal static AsyncOperation QueueLoad(int buildIndex, LoadSceneMode mode)
		{
			if (buildIndex < 0 || buildIndex >= scenes.Count)
			{
				Debug.LogError("Scene " + buildIndex + " couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			AsyncOperation operation = new AsyncOperation();
			pendingLoads.Add(new KeyValuePair<int, LoadSceneMode>(buildIndex, mode));
			pendingOperations.Add(operation);
			return operation;
		}

		internal static int SceneIndex(string name)
		{
			return scenes.FindIndex(s => s.Key == name);
		}

		static void LoadScene(int buildIndex, LoadSceneMode mode)
		{
			sceneLoaded = true;
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in objects.ToArray())
					if (go.transform.parent == null && go.scene != DontDestroyScene)
						DestroyNow(go);
				activeScene = buildIndex;
			}
			int first = objects.Count;
			creationScene = buildIndex;
			suspended++;
			try
			{
				scenes[buildIndex].Value();
			}
			finally
			{
				suspended--;
				creationScene = activeScene;
			}
			foreach (GameObject go in objects.Skip(first).ToArray())
				if (go.transform.parent == null && go.activeInHierarchy)
					Activate(go);
		}

		internal static void UnloadScene(int buildIndex)
		{
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parent == null && go.scene == buildIndex)
					DestroyNow(go);
		}
	}

	static class Messages
	{
		static Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

		static MethodInfo Find(Type type, string name, bool hasArg)
		{
			string key = type.FullName + "." + name + (hasArg ? "(1)" : "(0)");
			MethodInfo found;
			if (cache.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				MethodInfo[] methods = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod).ToArray();
				found = methods.FirstOrDefault(m => m.GetParameters().Length == (hasArg ? 1 : 0)) ?? methods.FirstOrDefault();
			}
			cache[key] = found;
			return found;
		}

		internal static void Call(MonoBehaviour target, string name, bool hasArg, object arg)
		{
			MethodInfo method = Find(target.GetType(), name, hasArg);
			if (method == null)
				return;
			ParameterInfo[] parameters = method.GetParameters();
			object result;
			try
			{
				result = method.Invoke(target, parameters.Length == 0 ? null : new object[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
				return;
			}
			if (result is IEnumerator routine && target.gameObject.activeInHierarchy)
				target.StartCoroutine(routine);
		}

		internal static void Report(Exception e)
		{
			Console.WriteLine("[exception] " + e);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal object wait;
		internal int resumeFrame;
		internal float resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal bool Ready()
		{
			if (Time.frameCount < resumeFrame)
				return false;
			if (wait is WaitForSeconds)
				return Time.time >= resumeTime;
			if (wait is WaitForSecondsRealtime)
				return Time.unscaledTime >= resumeTime;
			if (wait is Coroutine nested)
				return nested.done;
			if (wait is WWW www)
				return www.isDone;
			if (wait is AsyncOperation operation)
				return operation.isDone;
			return true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal float seconds;

		public WaitForSecondsRealtime(float time)
		{
			seconds = time;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale = 1f;
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		W = 119
	}

	public static class Input
	{
		internal static bool mouseNow;
		internal static bool mouseBefore;

		public static Vector3 mousePosition { get; internal set; }
		public static Touch[] touches { get; internal set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }

		public static bool GetMouseButton(int button)
		{
			// Only button 0 is tracked, so buttons 1 and 2 always read false here, while Unity
			// reports the right and middle buttons.
			return button == 0 && mouseNow;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && mouseNow && !mouseBefore;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && !mouseNow && mouseBefore;
		}

		public static bool GetKey(KeyCode key)
		{
			// Every key reads as not held in this stub; Unity returns whether the key is down.
			return false;
		}

	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 720 by 1280 here, while Unity reports the actual screen or window
		/// size.
		/// </summary>
		public static int width { get; } = 720;
		public static int height { get; } = 1280;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public static class SceneManager
	{
		public static int sceneCountInBuildSettings { get { return EngineHost.scenes.Count; } }

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			return EngineHost.QueueLoad(sceneBuildIndex, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			// An unknown name becomes index -1, so the logged error names -1 rather than the scene
			// name Unity's message gives.
			return EngineHost.QueueLoad(EngineHost.SceneIndex(sceneName), LoadSceneMode.Single);
		}

		public static bool UnloadScene(int sceneBuildIndex)
		{
			EngineHost.UnloadScene(sceneBuildIndex);
			// Returns true for any index, even one with no objects or outside the scene list;
			// Unity returns false when the scene cannot be unloaded.
			return true;
		}
	}
}
