// Stand-in for Unity's engine (UnityEngine): the player loop. Host is no part of Unity: the example and the tests
// play the engine's part through it (frames, screen, mouse, XR device, platform and data folder).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrame = -1;
		static bool mouseHeld, mouseWasHeld;

		public static string DataRoot { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn");

		public static void SetScreen(int width, int height, float dpi)
		{
			Screen.width = width;
			Screen.height = height;
			Screen.dpi = dpi;
		}

		public static void SetMouse(float x, float y, bool held)
		{
			Input.mousePosition = new Vector3(x, y, 0);
			mouseHeld = held;
		}

		public static void SetXRDevice(string name) { XR.XRSettings.loadedDeviceName = name; }
		public static void SetHeadRotation(Quaternion rotation) { XR.InputTracking.head = rotation; }
		public static void SetPlatform(RuntimePlatform platform) { Application.platform = platform; }

		public static void SetDataRoot(string path)
		{
			DataRoot = path;
			PlayerPrefs.values = null;
		}

		/// <summary>Destroys every scene object and puts input and XR back to their starting state.</summary>
		public static void Reset()
		{
			foreach (GameObject root in roots.ToList()) Object.Destroy(root);
			FlushDestroyed();
			coroutines.Clear();
			SetMouse(0, 0, false);
			SetXRDevice("");
			SetHeadRotation(Quaternion.identity);
			XR.InputTracking.recenter = Quaternion.identity;
			SetScreen(1280, 720, 320);
			SetPlatform(RuntimePlatform.LinuxPlayer);
		}

		public static void RunFrame()
		{
			double now = clock.Elapsed.TotalSeconds;
			if (lastFrame >= 0 && now - lastFrame < 1 / 60.0) {
				Thread.Sleep(TimeSpan.FromSeconds(1 / 60.0 - (now - lastFrame)));
				now = clock.Elapsed.TotalSeconds;
			}
			Time.deltaTime = lastFrame < 0 ? 1 / 60f : (float)(now - lastFrame);
			Time.time = (float)now;
			lastFrame = now;
			Input.down = mouseHeld && !mouseWasHeld;
			Input.up = !mouseHeld && mouseWasHeld;
			Input.held = mouseHeld;
			mouseWasHeld = mouseHeld;

			if (XR.XRSettings.loadedDeviceName != "") {
				foreach (Camera camera in Camera.allCameras.Where(c => c.gameObject.tag == "MainCamera"))
					camera.transform.localRotation = XR.InputTracking.GetLocalRotation(XR.XRNode.CenterEye);
			}
			foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started).ToList()) {
				behaviour.started = true;
				Call(behaviour, "Start");
			}
			foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started).ToList()) {
				if (Alive(behaviour)) Call(behaviour, "Update");
			}
			foreach (Coroutine coroutine in coroutines.ToList()) {
				if (!Alive(coroutine.owner)) {
					coroutines.Remove(coroutine);
				} else if (!coroutine.Waiting()) {
					bool more = false;
					try { more = coroutine.Step(); } catch (Exception e) { Report(coroutine.owner, "coroutine", e); }
					if (!more) coroutines.Remove(coroutine);
				}
			}
			FlushDestroyed();
			Time.frameCount++;
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++) RunFrame();
		}

		public static void RunFor(float seconds)
		{
			double end = clock.Elapsed.TotalSeconds + seconds;
			while (clock.Elapsed.TotalSeconds < end) RunFrame();
		}

		/// <summary>Runs frames until the condition holds or the time is up; tells which.</summary>
		public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
		{
			double end = clock.Elapsed.TotalSeconds + timeoutSeconds;
			while (!condition()) {
				if (clock.Elapsed.TotalSeconds > end) return false;
				RunFrame();
			}
			return true;
		}

		internal static void AddToScene(GameObject gameObject)
		{
			gameObject.inScene = true;
			roots.Add(gameObject);
		}

		internal static void Awaken(GameObject gameObject)
		{
			foreach (Component component in gameObject.components.ToList()) Awaken(component);
			foreach (Transform child in gameObject.transform.children.ToList()) {
				if (child.gameObject.activeSelf) Awaken(child.gameObject);
			}
		}

		internal static void Awaken(Component component)
		{
			if (!(component is MonoBehaviour behaviour)) return;
			if (!behaviour.awoken) {
				behaviour.awoken = true;
				Call(behaviour, "Awake");
			}
			Call(behaviour, "OnEnable");
		}

		internal static IEnumerable<GameObject> ActiveObjects()
		{
			var stack = new Stack<GameObject>(roots.Where(r => r.activeSelf).Reverse());
			while (stack.Count > 0) {
				GameObject gameObject = stack.Pop();
				yield return gameObject;
				for (int i = gameObject.transform.children.Count - 1; i >= 0; i--) {
					if (gameObject.transform.children[i].gameObject.activeSelf) stack.Push(gameObject.transform.children[i].gameObject);
				}
			}
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			return ActiveObjects().ToList().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled);
		}

		static bool Alive(MonoBehaviour behaviour)
		{
			return !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
		}

		static void Call(MonoBehaviour behaviour, string message)
		{
			Type type = behaviour.GetType();
			if (!messages.TryGetValue((type, message), out MethodInfo method)) {
				for (Type t = type; t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				messages[(type, message)] = method;
			}
			try {
				method?.Invoke(behaviour, null);
			} catch (TargetInvocationException e) {
				Report(behaviour, message, e.InnerException);
			}
		}

		static void Report(MonoBehaviour behaviour, string where, Exception e)
		{
			Console.Error.WriteLine(behaviour.GetType().Name + "." + where + ": " + e);
		}

		static void FlushDestroyed()
		{
			while (pendingDestroy.Count > 0) {
				List<Object> batch = pendingDestroy.ToList();
				pendingDestroy.Clear();
				foreach (Object obj in batch) {
					if (obj is GameObject gameObject) {
						if (gameObject.transform.parent != null) gameObject.transform.parent.children.Remove(gameObject.transform);
						roots.Remove(gameObject);
						MarkDestroyed(gameObject);
					} else if (obj is Component component) {
						component.gameObject.components.Remove(component);
						component.destroyed = true;
					} else {
						obj.destroyed = true;
					}
				}
			}
			coroutines.RemoveAll(c => c.owner.destroyed);
		}

		static void MarkDestroyed(GameObject gameObject)
		{
			gameObject.destroyed = true;
			foreach (Component component in gameObject.components) component.destroyed = true;
			foreach (Transform child in gameObject.transform.children) MarkDestroyed(child.gameObject);
		}
	}
}
