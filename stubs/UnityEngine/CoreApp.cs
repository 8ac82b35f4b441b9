// Stand-in for Unity's Debug, PlayerPrefs, Resources, Application, SceneManager, Screen, SystemInfo,
// Input, WWW, Caching and JsonUtility: the log goes to the console, PlayerPrefs live in a file under
// Application.persistentDataPath (the environment variable GAME_DATA_PATH moves it), Resources.Load reads
// the output's Resources/ folder, and a scene load calls what the host registered for that name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		/// <summary>
		/// Always true here, whereas Unity answers true only in the editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
		/// <summary>
		/// DrawLine, DrawRay and Break do nothing here; in Unity the lines show in the editor's
		/// Scene view and Break pauses the editor.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
		public static void Break() { }

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			// Listeners get a stack trace only when an exception is logged; every other message
			// passes an empty one, where Unity normally passes the stack of the logging call.
			Application.RaiseLog(text, message is Exception ex ? ex.StackTrace ?? "" : "", type);
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JToken> s_Values;
		static string s_LoadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, JToken> Values
		{
			get
			{
				if (s_Values == null || s_LoadedFrom != FilePath)
				{
					s_LoadedFrom = FilePath;
					s_Values = File.Exists(s_LoadedFrom)
						? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(s_LoadedFrom)) ?? new Dictionary<string, JToken>()
						: new Dictionary<string, JToken>();
				}
				return s_Values;
			}
		}

		/// <summary>
		/// Each Set writes the whole file at once, while Unity keeps changes in memory until Save
		/// or quitting.
		/// </summary>
		static void Set(string key, JToken value) { Values[key] = value; Save(); }
		static T Get<T>(string key, T defaultValue, JTokenType type)
		{
			return Values.TryGetValue(key, out JToken v) && v.Type == type ? v.ToObject<T>() : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, new JValue(value)); }
		public static void SetFloat(string key, float value) { Set(key, new JValue((double)value)); }
		public static void SetString(string key, string value) { Set(key, new JValue(value)); }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue, JTokenType.Integer); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue, JTokenType.Float); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue, JTokenType.String); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Resources
	{
		// Fills every instance field by its C# name, as Unity's serializer does for an asset.
		sealed class FieldResolver : DefaultContractResolver
		{
			protected override List<System.Reflection.MemberInfo> GetSerializableMembers(Type objectType)
			{
				var fields = new List<System.Reflection.MemberInfo>();
				for (Type t = objectType; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
					fields.AddRange(t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly));
				return fields;
			}
			protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
		}
		internal static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldResolver(),
			MissingMemberHandling = MissingMemberHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path)
		{
			string json = Path.Combine(Folder, path + ".json");
			if (File.Exists(json))
			{
				JObject data = JObject.Parse(File.ReadAllText(json));
				string typeName = (string)data["m_Script"];
				Type type = typeName == null ? null : AppDomain.CurrentDomain.GetAssemblies()
					.Select(a => a.GetType(typeName, false)).FirstOrDefault(t => t != null && typeof(ScriptableObject).IsAssignableFrom(t));
				if (type != null)
				{
					data.Remove("m_Script");
					ScriptableObject so = ScriptableObject.CreateInstance(type);
					JsonConvert.PopulateObject(data.ToString(), so, s_Settings);
					so.name = Path.GetFileName(path);
					return so;
				}
				return new TextAsset(File.ReadAllBytes(json)) { name = Path.GetFileName(path) };
			}
			string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
		}
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
		public static Object Load(string path, Type systemTypeInstance) { Object o = Load(path); return systemTypeInstance.IsInstanceOfType(o) ? o : null; }
		/// <summary>
		/// The request is already done when returned, whereas Unity's completes on a later frame.
		/// </summary>
		public static ResourceRequest LoadAsync(string path)
		{
			var r = new ResourceRequest { asset = Load(path) };
			r.Complete();
			return r;
		}
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
		/// <summary>
		/// Does nothing; Unity unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
	}

	/// <summary>
	/// Both reading and writing go through every instance field, private ones included, while
	/// Unity's JsonUtility handles only public fields and those marked SerializeField.
	/// </summary>
	public static class JsonUtility
	{
		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, Resources.s_Settings); }
		public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, Resources.s_Settings); }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
		Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
		Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26,
		Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34,
		Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41,
		Unknown = 42, Hungarian = 18
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }

		// The folder that PlayerPrefs and saved files use: GAME_DATA_PATH, else the user's local data folder.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RobotBattle") : path;
			}
		}
		// Unity creates the folder; so does this.
		public static string temporaryCachePath { get { return Directory.CreateDirectory(Path.Combine(persistentDataPath, "cache")).FullName; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static string version { get; set; } = "1.0";
		public static string identifier { get { return "com.robotbattle.game"; } }
		public static string bundleIdentifier { get { return identifier; } }
		/// <summary>
		/// isPlaying, isEditor, isMobilePlatform, platform and internetReachability are fixed
		/// answers rather than read from the machine as in Unity; systemLanguage starts as English
		/// until set.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static bool isQuitting { get; internal set; }
		public static string lastOpenedURL { get; private set; }

		public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("OpenURL: " + url); }
		/// <summary>
		/// Quit only sets isQuitting and logs; unlike Unity, the process keeps running.
		/// </summary>
		public static void Quit() { isQuitting = true; Debug.Log("Application.Quit"); }

		public static string loadedLevelName { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }
		public static void LoadLevel(string name) { UnityEngine.SceneManagement.SceneManager.LoadScene(name); }
		public static AsyncOperation LoadLevelAsync(string name) { return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(name); }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		/// <summary>
		/// Fixed at 160 rather than the display's real density.
		/// </summary>
		public static float dpi { get { return 160f; } }
		public static int sleepTimeout { get; set; }
		public static bool fullScreen { get; set; }
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class SystemInfo
	{
		// A stable id for this machine's data folder, as a device's id is stable.
		public static string deviceUniqueIdentifier
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "device-id");
				if (!File.Exists(file)) { Directory.CreateDirectory(Application.persistentDataPath); File.WriteAllText(file, Guid.NewGuid().ToString("N")); }
				return File.ReadAllText(file).Trim();
			}
		}
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string deviceModel { get { return "PC"; } }
		/// <summary>
		/// Fixed at 4096 whatever the machine has; the capability checks below always answer true.
		/// </summary>
		public static int systemMemorySize { get { return 4096; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
	}

	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, KeypadEnter = 271, Mouse0 = 323, Mouse1 = 324 }
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	// No device here: no button or touch is down; a key is down only when a test presses it for the next frame.
	public static class Input
	{
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static int s_DownFrame = -1;

		// Presses a key for the next frame: GetKeyDown answers true during it.
		public static void PressKey(KeyCode key)
		{
			if (s_DownFrame != Time.frameCount + 1) s_Down.Clear();
			s_DownFrame = Time.frameCount + 1;
			s_Down.Add(key);
		}
		// Lets go of every key: a new world starts with none pressed.
		internal static void Release()
		{
			s_Down.Clear();
			s_DownFrame = -1;
		}
		public static bool GetKeyDown(KeyCode key) { return s_DownFrame == Time.frameCount && s_Down.Contains(key); }
		/// <summary>
		/// True only in the single frame a key was pressed for, not for as long as it is held as in
		/// Unity; GetKeyUp below never answers true.
		/// </summary>
		public static bool GetKey(KeyCode key) { return GetKeyDown(key); }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static float GetAxis(string axisName) { return 0f; }
		public static bool multiTouchEnabled { get; set; } = true;
	}

	public class AssetBundle : Object
	{
		public string[] GetAllScenePaths() { return new string[0]; }
	}

	// Immediate-mode GUI: nothing is drawn.
	public static class GUILayout
	{
		public static void Space(float pixels) { }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
	}

	// No network here for assets: a request ends at once with an error, as an unreachable host does.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		public WWW(string url) { this.url = url; error = "Cannot resolve destination host"; }
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? string.Empty); }
		public AssetBundle assetBundle { get { return null; } }
		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string text { get { return string.Empty; } }
		public byte[] bytes { get { return new byte[0]; } }
		public Texture2D texture { get { return new Texture2D(2, 2); } }
		public override bool keepWaiting { get { return false; } }
		public void Dispose() { }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		public string name { get; internal set; }
		/// <summary>
		/// Any scene with a name counts as loaded, and buildIndex is never set, so it stays 0
		/// instead of Unity's index from the build settings.
		/// </summary>
		public bool isLoaded { get { return name != null; } }
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		static Scene s_Active = new Scene { name = "Launch" };

		public static Scene GetActiveScene() { return s_Active; }
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			// The old scene is unloaded and the new one built during this call, whereas Unity
			// finishes a LoadScene on the next frame.
			if (mode == LoadSceneMode.Single) Loop.UnloadScene();
			s_Active = new Scene { name = sceneName };
			Loop.BuildScene(sceneName);
		}
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			Loop.s_PendingLoads.Add(() => LoadScene(sceneName, mode), op);
			return op;
		}
	}
}

namespace UnityEngine
{
	// No Java VM here: the Android bridge types exist so that fields of them compile.
	public class AndroidJavaObject : IDisposable
	{
		public void Dispose() { }
	}
	public class AndroidJavaClass : AndroidJavaObject { }
}
