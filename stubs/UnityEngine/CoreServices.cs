// Stand-in for UnityEngine's services: Debug, Application, PlayerPrefs, Screen, Input, Resources, TextAsset, LayerMask,
// QualitySettings, GUIUtility, their enums and the inspector attributes the code uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Writes to the console (errors to standard error).
	/// </summary>
	public static class Debug
	{
		private static readonly object gate = new object();

		public static void Log(object message) { Write("", message, false); }

		public static void LogWarning(object message) { Write("Warning: ", message, false); }

		public static void LogError(object message) { Write("Error: ", message, true); }

		public static void LogException(Exception exception) { Write("Exception: ", exception, true); }

		private static void Write(string prefix, object message, bool error)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (gate)
			{
				if (Engine.LogToConsole)
				{
					(error ? Console.Error : Console.Out).WriteLine(prefix + text);
				}
			}
		}
	}

	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum SystemLanguage
	{
		English = 10,
		Korean = 23
	}

	public enum DeviceOrientation
	{
	}

	/// <summary>
	/// The player's paths and identity. persistentDataPath comes from ELLALOR_DATA_PATH (default: a folder in the temp dir).
	/// </summary>
	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("ELLALOR_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Path.GetTempPath(), "ellalor-data");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static string version { get { return "1.0.0"; } }

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Engine.QuitRequested = true;
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
	}

	/// <summary>
	/// Preferences kept in memory and written to playerprefs.json in persistentDataPath on Save().
	/// </summary>
	public static class PlayerPrefs
	{
		private sealed class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		private static Store store;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		private static Store Data
		{
			get
			{
				if (store == null)
				{
					store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
				}
				return store;
			}
		}

		/// <summary>Forgets the in-memory values; the next access reads the file again.</summary>
		internal static void Reset() { store = null; }

		public static int GetInt(string key, int defaultValue = 0) { return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; }

		public static float GetFloat(string key, float defaultValue = 0f) { return Data.floats.TryGetValue(key, out float v) ? v : defaultValue; }

		public static string GetString(string key, string defaultValue = "") { return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; }

		public static void SetInt(string key, int value)
		{
			DeleteKey(key);
			Data.ints[key] = value;
		}

		public static void SetFloat(string key, float value)
		{
			DeleteKey(key);
			Data.floats[key] = value;
		}

		public static void SetString(string key, string value)
		{
			DeleteKey(key);
			Data.strings[key] = value;
		}

		public static void DeleteKey(string key)
		{
			Data.ints.Remove(key);
			Data.floats.Remove(key);
			Data.strings.Remove(key);
		}

		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented)); }
	}

	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>
	/// A 1280x720 display; SetResolution changes width and height.
	/// </summary>
	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static Resolution currentResolution { get { return new Resolution { width = 1280, height = 720, refreshRate = 60 }; } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		Comma = 44,
		Period = 46
	}

	/// <summary>
	/// Input driven by the host or tests: each Simulate* call queues input for the coming frames, one step per frame.
	/// </summary>
	public static class Input
	{
		private static readonly Queue<Action> script = new Queue<Action>();
		private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		private static readonly bool[] down = new bool[3];
		private static readonly bool[] up = new bool[3];

		public static Vector3 mousePosition { get; private set; }

		public static bool GetMouseButtonDown(int button) { return down[button]; }

		public static bool GetMouseButtonUp(int button) { return up[button]; }

		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		/// <summary>Next frame: the button goes down at position.</summary>
		public static void SimulateMouseDown(Vector3 position, int button = 0)
		{
			script.Enqueue(() =>
			{
				mousePosition = position;
				down[button] = true;
			});
		}

		/// <summary>Next frame: the button goes up at position.</summary>
		public static void SimulateMouseUp(Vector3 position, int button = 0)
		{
			script.Enqueue(() =>
			{
				mousePosition = position;
				up[button] = true;
			});
		}

		/// <summary>A tap: button 0 down at position next frame, up the frame after.</summary>
		public static void SimulateTap(Vector3 position)
		{
			SimulateMouseDown(position);
			SimulateMouseUp(position);
		}

		/// <summary>A key press: down next frame.</summary>
		public static void SimulateKeyPress(KeyCode key)
		{
			script.Enqueue(() => keysDown.Add(key));
		}

		internal static void BeginFrame()
		{
			Array.Clear(down, 0, down.Length);
			Array.Clear(up, 0, up.Length);
			keysDown.Clear();
			if (script.Count > 0)
			{
				script.Dequeue()();
			}
		}

		internal static void Reset()
		{
			script.Clear();
			BeginFrame();
			mousePosition = Vector3.zero;
		}
	}

	/// <summary>
	/// A text file from Resources.
	/// </summary>
	public class TextAsset : Object
	{
		private readonly string content;

		public TextAsset(string text) { content = text; }

		public string text { get { return content; } }

		public override string ToString() { return content; }
	}

	/// <summary>
	/// Loads from &lt;app dir&gt;/Resources: .json/.txt files are TextAssets; any other path is a blank placeholder prefab
	/// (a GameObject named after the path's last part); asset types such as Sprite are blank instances named as asked
	/// (LoadAll: a sheet of blank sprites, see BlankSheetSize).
	/// </summary>
	public static class Resources
	{
		/// <summary>
		/// How many numbered blank sprites LoadAll gives for a sheet ("&lt;sheet&gt;_0" .. "&lt;sheet&gt;_N-1"); the names listed
		/// one a line in Resources/&lt;path&gt;.txt, if present, are added after them.
		/// </summary>
		public static int BlankSheetSize = 200;

		private static readonly string[] textExtensions = { ".json", ".txt" };
		private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		private static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		private static string LastPart(string path) { return path.Substring(path.LastIndexOf('/') + 1); }

		internal static void Reset() { cache.Clear(); }

		private static bool HasBlankConstructor(Type type)
		{
			return !type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		private static TextAsset LoadText(string path)
		{
			foreach (string ext in textExtensions)
			{
				string file = Path.Combine(Root, path + ext);
				if (File.Exists(file))
				{
					return new TextAsset(File.ReadAllText(file)) { name = LastPart(path) };
				}
			}
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type type)
		{
			string key = type.FullName + ":" + path;
			if (cache.TryGetValue(key, out Object cached) && cached)
			{
				return cached;
			}
			Object result = LoadText(path);
			if (result == null || !type.IsInstanceOfType(result))
			{
				if (type == typeof(Object) || type == typeof(GameObject))
				{
					result = Engine.NewAssetPlaceholder(LastPart(path));
				}
				else if (typeof(Component).IsAssignableFrom(type))
				{
					result = Engine.NewAssetPlaceholder(LastPart(path)).GetComponent(type);
				}
				else if (type != typeof(TextAsset) && HasBlankConstructor(type))
				{
					result = (Object)Activator.CreateInstance(type, true);
					result.name = LastPart(path);
				}
				else
				{
					result = null;
				}
			}
			cache[key] = result;
			return result;
		}

		/// <summary>The TextAssets of a folder (and its subfolders).</summary>
		public static Object[] LoadAll(string path) { return LoadAll<TextAsset>(path); }

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
			{
				string dir = Path.Combine(Root, path);
				if (Directory.Exists(dir))
				{
					List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
					files.Sort(StringComparer.Ordinal);
					foreach (string file in files)
					{
						if (Array.IndexOf(textExtensions, Path.GetExtension(file)) >= 0)
						{
							list.Add((T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) });
						}
					}
				}
			}
			else if (HasBlankConstructor(typeof(T)))
			{
				List<string> names = new List<string>();
				for (int i = 0; i < BlankSheetSize; i++)
				{
					names.Add(LastPart(path) + "_" + i);
				}
				string listFile = Path.Combine(Root, path + ".txt");
				if (File.Exists(listFile))
				{
					foreach (string line in File.ReadAllLines(listFile))
					{
						if (line.Trim().Length > 0 && !names.Contains(line.Trim()))
						{
							names.Add(line.Trim());
						}
					}
				}
				foreach (string name in names)
				{
					T blank = (T)Activator.CreateInstance(typeof(T), true);
					blank.name = name;
					list.Add(blank);
				}
			}
			return list.ToArray();
		}

		/// <summary>Every live object of the type, inactive ones included; the array's element type is the given type.</summary>
		public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.FindObjects(type, true); }
	}

	public struct LayerMask
	{
		private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Terrain", "Unit", "HealthUI" };

		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }
	}

	public static class QualitySettings
	{
		public static void SetQualityLevel(int index) { }
	}

	public static class GUIUtility
	{
		public static string systemCopyBuffer { get; set; } = "";
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}
}
