// Stand-in for the Unity host: the scene, the frame loop that tests and the example drive (Engine),
// Time, Debug, Resources, PlayerPrefs, SceneManager and Application.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Unity.Entities;

namespace UnityEngine
{
	/// <summary>
	/// The host: holds the scene and runs frames. One Step is one frame: pending Starts, Update, the ECS world,
	/// LateUpdate, due Destroys and scene loads, then Time advances.
	/// </summary>
	public static class Engine
	{
		internal static event Action FrameEnded;
		internal static event Action Resetting;
		internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
		static readonly List<Component> pendingStart = new List<Component>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
		static int? sceneToLoad;
		internal static int activeScene;

		/// <summary>Set by Application.Quit; Run stops when it is set.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>Starts over: an empty scene, a fresh ECS world, time at zero, the random seed at 0, saved prefs read again.</summary>
		public static void Reset()
		{
			foreach (var go in sceneObjects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			sceneObjects.Clear();
			pendingStart.Clear();
			destroyQueue.Clear();
			scenes.Clear();
			sceneToLoad = null;
			activeScene = 0;
			QuitRequested = false;
			World.Active = null;
			Time.Reset();
			Random.InitState(0);
			PlayerPrefs.Load();
			Resetting?.Invoke();
		}

		/// <summary>Makes an asset GameObject outside the scene, as a prefab is: it gets no messages and no entity until instantiated.</summary>
		public static GameObject Prefab(string name, Transform parent = null)
		{
			var go = new GameObject(name, true);
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		/// <summary>What loading scene index builds.</summary>
		public static void RegisterScene(int index, Action build) => scenes[index] = build;

		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !QuitRequested; i++) Step();
		}

		public static void Step()
		{
			foreach (var c in pendingStart.ToArray()) {
				if (c.destroyed) { pendingStart.Remove(c); continue; }
				if (!IsLive(c)) continue;
				pendingStart.Remove(c);
				c.started = true;
				Send(c, "Start");
			}
			// Each frame sends only Start, Update and LateUpdate, and updates the ECS world
			// between the last two. No FixedUpdate message ever reaches a component here, unlike
			// Unity.
			foreach (var c in LiveComponents()) if (c.started && IsLive(c)) Send(c, "Update");
			World.Active.Update();
			foreach (var c in LiveComponents()) if (c.started && IsLive(c)) Send(c, "LateUpdate");

			foreach (var entry in destroyQueue.ToArray()) {
				if (entry.Value > Time.time) continue;
				destroyQueue.Remove(entry);
				DestroyNow(entry.Key);
			}
			if (sceneToLoad is int index) {
				sceneToLoad = null;
				foreach (var go in sceneObjects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
				activeScene = index;
				Time.timeSinceLevelLoad = 0f;
				if (scenes.TryGetValue(index, out var build)) build();
			}
			FrameEnded?.Invoke();
			Time.Advance();
		}

		internal static void LoadScene(int index) => sceneToLoad = index;

		static bool IsLive(Component c) => !c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);
		static List<Component> LiveComponents() => sceneObjects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).ToList();

		// Messages -----------------------------------------------------------------------------

		internal static MethodInfo FindMessage(Type type, string name, int parameterCount)
		{
			var key = (type, name, parameterCount);
			if (messages.TryGetValue(key, out var found)) return found;
			for (var t = type; t != null && t != typeof(Component) && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
			return messages[key] = found;
		}

		internal static void Invoke(MethodInfo m, object target, object[] args)
		{
			// An exception thrown by a message is rethrown with its own stack trace and ends the
			// current Step. Unity instead logs an exception from a callback and goes on with the
			// frame.
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		}

		static void Send(Component c, string message)
		{
			var m = FindMessage(c.GetType(), message, 0);
			if (m != null) Invoke(m, c, null);
		}

		/// <summary>Awake, then OnEnable when enabled, and a Start before the component's first Update.</summary>
		internal static void Wake(Component c)
		{
			if (!c.awoken) {
				c.awoken = true;
				Send(c, "Awake");
			}
			if (!c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) Enable(c);
		}

		internal static void Enable(Component c)
		{
			if (c.enableSent) return;
			c.enableSent = true;
			if (!c.started && !pendingStart.Contains(c)) pendingStart.Add(c);
			Send(c, "OnEnable");
		}

		internal static void Disable(Component c)
		{
			if (!c.enableSent) return;
			c.enableSent = false;
			Send(c, "OnDisable");
		}

		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (var c in go.components.ToArray()) if (!c.destroyed && go.activeInHierarchy) Wake(c);
			foreach (var child in go.transform.children.ToArray()) Activate(child.gameObject);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (var c in go.components.ToArray()) Disable(c);
			foreach (var child in go.transform.children.ToArray()) Deactivate(child.gameObject);
		}

		internal static void MakeAsset(GameObject go)
		{
			go.isAsset = true;
			sceneObjects.Remove(go);
			foreach (var child in go.transform.children) MakeAsset(child.gameObject);
		}

		// Destroy -----------------------------------------------------------------------------

		internal static void Destroy(Object obj, float delay)
		{
			if (obj == null) return;
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go) {
				if (go.activeInHierarchy) Deactivate(go);
				foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (var c in go.components.ToArray()) {
					// OnDestroy goes to every component, even one never awoken because its object
					// was never active. Unity sends OnDestroy only to objects that were once
					// active.
					Send(c, "OnDestroy");
					c.destroyed = true;
				}
				go.transform.parent?.children.Remove(go.transform);
				sceneObjects.Remove(go);
				go.destroyed = true;
			} else if (obj is Component c) {
				Disable(c);
				Send(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			} else {
				obj.destroyed = true;
			}
		}

		// Instantiate ---------------------------------------------------------------------------

		/// <summary>
		/// Deep-copies the GameObject (or the component's GameObject) with its children and components; references
		/// that point inside the copied tree are re-pointed to the copy. The copy is in the scene and, if active, awake.
		/// </summary>
		internal static Object Clone(Object original, Action<GameObject> place)
		{
			var source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			var copy = CopyTree(source, map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
			place?.Invoke(copy);
			Activate(copy);
			return original is GameObject ? copy : map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name, false) { layer = source.layer };
			go.SetActiveSilently(source.activeSelf);
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (var c in source.components) {
				if (c is Transform || c.destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.gameObject = go;
				go.components.Add(nc);
				map[c] = nc;
			}
			foreach (var child in source.transform.children) {
				var cc = CopyTree(child.gameObject, map);
				cc.transform.SetParentSilently(go.transform);
			}
			return go;
		}

		/// <summary>
		/// Every instance field is copied, private and non-serialized ones too. Reference-type
		/// values that are not Unity objects, arrays or generic lists end up shared with the
		/// original. Unity's Instantiate copies only serialized fields and leaves the rest at their
		/// defaults.
		/// </summary>
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(to, Remap(f.GetValue(from), map));
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			switch (value) {
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case Delegate _: return null;
				case Array a:
					var arr = (Array)a.Clone();
					for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
					return arr;
				case System.Collections.IList list when value.GetType().IsGenericType:
					var copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
					foreach (var item in list) copy.Add(Remap(item, map));
					return copy;
				default: return value;
			}
		}
	}

	public static class Time
	{
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// Each frame lasts exactly fixedDeltaTime times timeScale, unlike Unity, where deltaTime
		/// is the measured length of the last frame. At the defaults a frame is 0.02 s, so 50 Steps
		/// bring time to about 1.
		/// </summary>
		public static float deltaTime => fixedDeltaTime * timeScale;
		public static float unscaledDeltaTime => fixedDeltaTime;
		public static float time { get; private set; }
		public static float timeSinceLevelLoad { get; internal set; }

		internal static void Reset()
		{
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			time = timeSinceLevelLoad = 0f;
		}

		internal static void Advance()
		{
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		// Nothing is drawn here.
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
	}

	/// <summary>Reads the files under Resources/ beside the game's assembly.</summary>
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type systemTypeInstance)
		{
			var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
			// Only a TextAsset is loaded, when the requested type can hold one, such as TextAsset
			// or Object. Any other type gives null, unlike Unity, which loads any asset type from
			// Resources.
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(dir)) return null;
			var file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
			return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
		}
	}

	/// <summary>Float preferences kept in a file beside the assembly, so a later run reads what Save wrote.</summary>
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, float> values = new Dictionary<string, float>();
		static string FilePath => Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

		public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) ? v : defaultValue;
		public static void SetFloat(string key, float value) => values[key] = value;
		public static void Save() => File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + p.Value.ToString("R", CultureInfo.InvariantCulture)));

		internal static void Load()
		{
			values.Clear();
			if (!File.Exists(FilePath)) return;
			foreach (var line in File.ReadAllLines(FilePath)) {
				var parts = line.Split('\t');
				if (parts.Length == 2) values[parts[0]] = float.Parse(parts[1], CultureInfo.InvariantCulture);
			}
		}
	}

	public static class Application
	{
		/// <summary>
		/// Quit only sets the flag that stops Run: no OnApplicationQuit message is sent and
		/// PlayerPrefs are not written. Unity sends OnApplicationQuit and saves PlayerPrefs when
		/// the player quits.
		/// </summary>
		public static void Quit() => Engine.QuitRequested = true;
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		/// <summary>At the end of this frame the scene's objects go and the host's build for the index runs.</summary>
		public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
		public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };
	}
}
