// Stand-in for the Unity player's own loop: scene loading, the Awake/OnEnable/Start/Update/OnDisable/OnDestroy
// calls, coroutines, destruction and cloning. The host (player/ or a test) registers scenes and steps frames here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameTime = 1f / 30f;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> components = new List<Component>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static string pendingScene;
		static bool loading;
		internal static string activeScene = string.Empty;

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		/// <summary>Root objects alive now, the ones kept across scenes included.</summary>
		public static GameObject[] Roots { get { return objects.Where(o => !o.destroyed && o.transform.parent == null).ToArray(); } }

		/// <summary>The object at a hierarchy path such as "Canvas/Dialog/ButtonOK", or null.</summary>
		public static GameObject Find(string path)
		{
			string[] names = path.Split('/');
			foreach (GameObject root in Roots.Reverse())
			{
				Transform t = root.name == names[0] ? root.transform : null;
				for (int i = 1; t != null && i < names.Length; i++) t = t.Find(names[i]);
				if (t != null) return t.gameObject;
			}
			return null;
		}

		/// <summary>Destroys everything, kept objects too, and starts the clock again (a new run of the app).</summary>
		public static void Reset()
		{
			foreach (GameObject go in Roots) DestroyNow(go);
			toDestroy.Clear();
			pendingScene = null;
			Time.time = 0f;
			Input.touchFrame = -1;
			PlayerPrefs.Reload();
		}

		internal static void LoadScene(string name)
		{
			if (!scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered");
			pendingScene = name;
		}

		public static void Step()
		{
			WWW.WaitPending();
			// Every frame lasts exactly FrameTime, 1/30 of a second, so Time.deltaTime never
			// varies here. In Unity it follows the real duration of each frame.
			Time.deltaTime = FrameTime;
			Time.time += FrameTime;
			foreach (MonoBehaviour mb in Live().ToArray())
			{
				if (mb.started || !Runs(mb)) continue;
				mb.started = true;
				Send(mb, "Start");
			}
			foreach (MonoBehaviour mb in Live().ToArray())
			{
				if (mb.started && Runs(mb)) Send(mb, "Update");
			}
			foreach (MonoBehaviour mb in Live().ToArray())
			{
				foreach (Coroutine co in mb.coroutines.ToArray())
				{
					if (!mb.gameObject.activeInHierarchy || mb.destroyed) { mb.coroutines.Clear(); break; }
					if (!co.done && co.Ready()) co.Step();
					if (co.done) mb.coroutines.Remove(co);
				}
			}
			Flush();
			if (pendingScene != null) Load();
		}

		/// <summary>Runs frames for the given seconds of game time.</summary>
		public static void Run(float seconds)
		{
			for (float t = 0f; t < seconds - 0.0001f; t += FrameTime) Step();
		}

		/// <summary>A click on a button, refused (with the reason) as Unity's event system would refuse it.</summary>
		public static string Click(Button button, Vector2 point)
		{
			// Only this button, the CanvasGroups above it and its own raycast filters are checked,
			// so an object drawn over the button does not stop the click. Unity's event system
			// sends a click to the topmost raycast target instead.
			if (!button.gameObject.activeInHierarchy) return "not active";
			if (!button.interactable) return "not interactable";
			for (Transform t = button.transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup cg in t.gameObject.GetComponents<CanvasGroup>())
				{
					if (!cg.blocksRaycasts || !cg.interactable) return "blocked by the CanvasGroup on " + t.name;
				}
			}
			foreach (ICanvasRaycastFilter filter in button.GetComponents<ICanvasRaycastFilter>())
			{
				if (!filter.IsRaycastLocationValid(point, null)) return "the point is outside its shape";
			}
			button.onClick.Invoke();
			return null;
		}

		static IEnumerable<MonoBehaviour> Live() { return components.OfType<MonoBehaviour>().Where(mb => !mb.destroyed); }
		static bool Runs(MonoBehaviour mb) { return mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy && !toDestroy.Contains(mb.gameObject); }

		static void Load()
		{
			string name = pendingScene;
			pendingScene = null;
			foreach (GameObject go in Roots.Where(o => !o.dontDestroyOnLoad)) DestroyNow(go);
			int first = components.Count;
			activeScene = name;
			loading = true;
			scenes[name]();
			loading = false;
			List<Component> created = components.Skip(first).ToList();
			foreach (Component c in created) Awake(c);
			foreach (Component c in created) if (c.gameObject.activeInHierarchy) Send(c, "OnEnable");
			Flush();
		}

		static void Awake(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.awoken || !c.gameObject.activeInHierarchy) return;
			mb.awoken = true;
			Send(mb, "Awake");
		}

		internal static void Added(Component c)
		{
			components.Add(c);
			if (loading || !c.gameObject.activeInHierarchy) return;
			Awake(c);
			Send(c, "OnEnable");
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (loading) return;
			Component[] subtree = go.GetComponentsInChildren<Component>(true);
			if (nowActive) foreach (Component c in subtree) Awake(c);
			foreach (Component c in subtree)
			{
				if (c.gameObject.activeInHierarchy == nowActive) Send(c, nowActive ? "OnEnable" : "OnDisable");
			}
		}

		internal static void Destroy(Object obj)
		{
			if (obj != null && !toDestroy.Contains(obj)) toDestroy.Add(obj);
		}

		static void Flush()
		{
			foreach (Object obj in toDestroy.ToArray()) DestroyNow(obj);
			toDestroy.Clear();
			components.RemoveAll(c => c.destroyed);
			objects.RemoveAll(o => o.destroyed);
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			Component comp = obj as Component;
			if (comp != null)
			{
				Send(comp, "OnDestroy");
				comp.destroyed = true;
				comp.gameObject.components.Remove(comp);
				return;
			}
			GameObject go = (GameObject)obj;
			if (go.activeInHierarchy) foreach (Component c in go.GetComponentsInChildren<Component>(true)) Send(c, "OnDisable");
			foreach (Component c in go.GetComponentsInChildren<Component>(true)) Send(c, "OnDestroy");
			go.transform.SetParent(null, false);
			MarkDestroyed(go);
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
			foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
		}

		static void Send(Component c, string message)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || c.destroyed) return;
			MethodInfo m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m != null) m.Invoke(c, null);
		}

		/// <summary>Instantiate: a deep copy whose references into the copied hierarchy point at the copy.</summary>
		internal static GameObject Clone(GameObject original)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CopyTree(original, map);
			foreach (Object copy in map.Values.OfType<Component>()) Remap(copy, map);
			clone.name = original.name + "(Clone)";
			if (!loading && clone.activeInHierarchy)
			{
				foreach (Component c in clone.GetComponentsInChildren<Component>()) Awake(c);
				foreach (Component c in clone.GetComponentsInChildren<Component>()) Send(c, "OnEnable");
			}
			return clone;
		}

		static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(original.name, true);
			map[original] = go;
			go.active = original.activeSelf;
			foreach (Component c in original.components)
			{
				// MemberwiseClone copies every field, private and non-serialized ones included.
				// The copy also shares reference values such as lists with the original, unless
				// Remap replaces them. Unity's Instantiate copies only serialized data.
				Component copy = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
				copy.gameObject = go;
				MonoBehaviour mb = copy as MonoBehaviour;
				if (mb != null) { mb.awoken = false; mb.started = false; mb.coroutines = new List<Coroutine>(); }
				Transform t = copy as Transform;
				if (t != null) { t.children = new List<Transform>(); t.parentTransform = null; }
				go.components.Add(copy);
				components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in original.transform.children)
			{
				GameObject childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.parentTransform = go.transform;
				go.transform.children.Add(childCopy.transform);
			}
			return go;
		}

		static void Remap(Object copy, Dictionary<Object, Object> map)
		{
			for (Type type = copy.GetType(); type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(copy);
					Object o = value as Object;
					if (o is object && map.ContainsKey(o)) f.SetValue(copy, map[o]);
					Array array = value as Array;
					if (array != null && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
					{
						Array fresh = (Array)array.Clone();
						for (int i = 0; i < fresh.Length; i++)
						{
							Object item = fresh.GetValue(i) as Object;
							if (item is object && map.ContainsKey(item)) fresh.SetValue(map[item], i);
						}
						f.SetValue(copy, fresh);
					}
					if (value is Events.UnityEventBase) f.SetValue(copy, ((Events.UnityEventBase)value).Copy());
				}
			}
		}
	}
}
