// Stand-in for Unity's engine (UnityEngine): the device and platform side - PlayerPrefs (kept in prefs.json in the data
// folder), Application, Debug, WWW (file:// reads the file, http:// really fetches), Android Java calls (printed), the
// inspector attributes and UnityEngine.UI.Text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values = new Dictionary<string, object>();

		static string FilePath { get { return EngineHost.dataFolder == null ? null : Path.Combine(EngineHost.dataFolder, "prefs.json"); } }

		internal static void Load()
		{
			values.Clear();
			if (FilePath == null || !File.Exists(FilePath))
				return;
			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(FilePath)))
			{
				foreach (JsonProperty kind in document.RootElement.EnumerateObject())
					foreach (JsonProperty entry in kind.Value.EnumerateObject())
						values[entry.Name] = kind.Name == "int" ? entry.Value.GetInt32() : (object)entry.Value.GetString();
			}
		}

		public static void Save()
		{
			if (FilePath == null)
				return;
			Directory.CreateDirectory(EngineHost.dataFolder);
			Dictionary<string, Dictionary<string, object>> file = new Dictionary<string, Dictionary<string, object>>
			{
				{ "int", values.Where(v => v.Value is int).ToDictionary(v => v.Key, v => v.Value) },
				{ "string", values.Where(v => v.Value is string).ToDictionary(v => v.Key, v => v.Value) }
			};
			File.WriteAllText(FilePath, JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true }));
		}

		static T Get<T>(string key, T defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is T typed ? typed : defaultValue;
		}

		static void Set(string key, object value)
		{
			values[key] = value;
			// Each set rewrites the whole file immediately, whereas Unity holds changes until Save
			// is called or the application quits.
			Save();
		}

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static bool HasKey(string key) { return values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			values.Remove(key);
			Save();
		}

		public static void DeleteAll()
		{
			values.Clear();
			Save();
		}
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaLocalAreaNetwork
	}

	public enum StackTraceLogType
	{
		None
	}

	public static class Application
	{
		public static int targetFrameRate;
		public static StackTraceLogType stackTraceLogType;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>
		/// Always true here; in Unity it is false while the editor is not in play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }

		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(EngineHost.dataFolder ?? Path.GetTempPath(), "cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Nothing is opened: the URL is printed and recorded in EngineHost.openedURLs, where Unity
		/// would hand it to the system's browser.
		/// </summary>
		public static void OpenURL(string url)
		{
			Console.WriteLine("[url] " + url);
			EngineHost.openedURLs.Add(url);
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("[warning] " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("[error] " + message);
		}
	}

	public class WWW
	{
		static HttpClient client = new HttpClient();
		volatile bool done;

		public string url { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public bool isDone { get { return done; } }
		public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(bytes);
				return texture;
			}
		}

		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("file://"))
			{
				string path = url.Substring("file://".Length);
				if (File.Exists(path))
					bytes = File.ReadAllBytes(path);
				else
					error = "Couldn't open file " + path;
				done = true;
			}
			else
				Task.Run(Fetch);
		}

		async Task Fetch()
		{
			try
			{
				using (HttpResponseMessage response = await client.GetAsync(url))
				{
					Dictionary<string, string> headers = new Dictionary<string, string>();
					foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
						headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
					responseHeaders = headers;
					bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			done = true;
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaObject
	{
		protected string className;

		internal AndroidJavaObject()
		{
		}

		public AndroidJavaObject(string className)
		{
			this.className = className;
			Console.WriteLine("[android] new " + className + "()");
		}

		protected static string Arguments(object[] args)
		{
			return string.Join(", ", args.Select(a => a == null ? "null" : a is string ? "\"" + a + "\"" : a.ToString()));
		}

		// An object answer is named after the call, a string answer is the call's own name (ACTION_SEND, EXTRA_TEXT...)
		T Answer<T>(string call)
		{
			Console.WriteLine("[android] " + call);
			if (typeof(T) == typeof(string))
				return (T)(object)call;
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject { className = call } : default(T);
		}

		public override string ToString()
		{
			return className;
		}

		public void Call(string methodName, params object[] args) { Answer<object>(className + "." + methodName + "(" + Arguments(args) + ")"); }
		public T Call<T>(string methodName, params object[] args) { return Answer<T>(className + "." + methodName + "(" + Arguments(args) + ")"); }
		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(className + "." + methodName + "(" + Arguments(args) + ")"); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(className + "." + fieldName); }

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			this.className = className;
		}
	}

	public class PropertyAttribute : Attribute
	{
	}

	public class HeaderAttribute : PropertyAttribute
	{
		public HeaderAttribute(string header) { }
	}

	public class TooltipAttribute : PropertyAttribute
	{
		public TooltipAttribute(string tooltip) { }
	}

	public class RangeAttribute : PropertyAttribute
	{
		public RangeAttribute(float min, float max) { }
	}

	public class HideInInspector : Attribute
	{
	}

	public class SerializeField : Attribute
	{
	}

	public class ExecuteInEditMode : Attribute
	{
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text;
		public Color color = Color.white;
	}
}
