// Stand-in for Unity's services and simple components: Time, Screen, Application, SystemInfo, Debug, PlayerPrefs,
// Resources, Input, Camera, colliders, renderers, audio, Animator, CanvasGroup, SceneManager and the attributes.
// Settings: GAME_PLATFORM (IPhonePlayer|Android), GAME_LANGUAGE (English|Japanese), GAME_PREFS (prefs file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { IPhonePlayer, Android }
	public enum SystemLanguage { English, Japanese }

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static class Screen
	{
		/// <summary>
		/// The screen is always 640 by 1136, whatever the display. Unity reports the real
		/// resolution.
		/// </summary>
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
	}

	public static class Application
	{
		public static RuntimePlatform platform { get { return Setting("GAME_PLATFORM", RuntimePlatform.IPhonePlayer); } }
		public static SystemLanguage systemLanguage { get { return Setting("GAME_LANGUAGE", SystemLanguage.English); } }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// This only prints the address. Unity opens it in the browser or in the app that handles
		/// it.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("[open] " + url); }

		static T Setting<T>(string name, T fallback) where T : struct
		{
			T value;
			return Enum.TryParse(Environment.GetEnvironmentVariable(name), out value) ? value : fallback;
		}
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		/// <summary>
		/// This gives the host machine's name, not a hardware model string as Unity gives.
		/// </summary>
		public static string deviceModel { get { return Environment.MachineName; } }
	}

	public class Logger
	{
		public bool logEnabled = true;
	}

	public static class Debug
	{
		public static readonly Logger logger = new Logger();
		public static void Log(object message) { if (logger.logEnabled) Console.WriteLine(message); }
	}

	/// <summary>Kept as JSON in the GAME_PREFS file (default ~/.game_prefs.json), written on every change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;

		static string Path { get { return Environment.GetEnvironmentVariable("GAME_PREFS") ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game_prefs.json"); } }
		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null) values = File.Exists(Path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)) : new Dictionary<string, string>();
				return values;
			}
		}
		internal static void Reload() { values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static string GetString(string key, string defaultValue = "") { return HasKey(key) ? Values[key] : defaultValue; }
		public static int GetInt(string key, int defaultValue = 0) { return HasKey(key) ? int.Parse(Values[key]) : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return HasKey(key) ? float.Parse(Values[key], System.Globalization.CultureInfo.InvariantCulture) : defaultValue; }
		/// <summary>
		/// Every set rewrites the whole file at once. Unity keeps changes in memory until Save or
		/// quit.
		/// </summary>
		public static void SetString(string key, string value) { Values[key] = value; Save(); }
		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
		public static void SetFloat(string key, float value) { SetString(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void Save() { File.WriteAllText(Path, JsonSerializer.Serialize(Values)); }
	}

	/// <summary>Loads assets from the Resources folder beside the program (any file named path.*).</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object, new()
		{
			if (!loaded.ContainsKey(path))
			{
				string dir = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", System.IO.Path.GetDirectoryName(path));
				bool found = Directory.Exists(dir) && Directory.GetFiles(dir, System.IO.Path.GetFileName(path) + ".*").Any();
				// A hit is a new empty object that carries only the file name, none of the file's
				// content, whereas Unity loads the asset. A miss is cached as null too, so a file
				// added later is not found for that path.
				loaded[path] = found ? new T { name = System.IO.Path.GetFileName(path) } : null;
			}
			return loaded[path] as T;
		}
	}

	public class Sprite : Object { }
	public class Font : Object { }
	public class AudioClip : Object { }

	/// <summary>Touches come from the host: a touch is seen as a mouse press during the next frame.</summary>
	public static class Input
	{
		internal static int touchFrame = -1;
		public static Vector3 mousePosition { get; private set; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && touchFrame == Frame; }
		public static void Touch(Vector2 position) { mousePosition = position; touchFrame = Frame + 1; }
		static int Frame { get { return (int)Math.Round(Time.time / Engine.FrameTime); } }
	}

	/// <summary>Screen and world coordinates are the same here.</summary>
	public class Camera : Behaviour
	{
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? worldPoint : cam.WorldToScreenPoint(worldPoint); }
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}

	public abstract class Collider2D : Behaviour
	{
		public abstract bool OverlapPoint(Vector2 point);
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1f, 1f);
		public Vector2 offset;
		public override bool OverlapPoint(Vector2 point)
		{
			Vector3 center = transform.position + (Vector3)offset;
			// The test uses localScale only and ignores rotation and the parents' scale. Unity
			// tests the collider's shape in world space.
			Vector3 scale = transform.localScale;
			return enabled && Math.Abs(point.x - center.x) <= size.x * scale.x / 2f && Math.Abs(point.y - center.y) <= size.y * scale.y / 2f;
		}
	}

	public class SpriteRenderer : Behaviour
	{
		public Sprite sprite;
		public int sortingOrder;
		public Color color = Color.white;
	}

	/// <summary>There is no sound device here: a clip played is not heard.</summary>
	public class AudioSource : Behaviour
	{
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}

	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	/// <summary>Plays from the start each time it is enabled and sends each event's function to its object.</summary>
	public class Animator : MonoBehaviour
	{
		public List<AnimationEvent> events = new List<AnimationEvent>();
		float playedAt;
		int next;

		void OnEnable() { playedAt = Time.time; next = 0; }
		void Update()
		{
			while (next < events.Count && playedAt + events[next].time <= Time.time) SendMessage(events[next++].functionName);
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8f) { } }
	[AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class SelectionBaseAttribute : Attribute { }
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		/// <summary>Loads at the end of the current frame, as Unity does.</summary>
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
		public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene }; }
	}
}
