// Stand-in for the Unity engine (no Unity here): the player loop that runs the game's scripts
// (object lifetime, messages, coroutines, level loading, contacts and mouse events), and the host
// controls that the example and the tests use in place of Unity's editor and device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	internal static class Engine {
		internal static readonly List<GameObject> live = new List<GameObject>();
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		internal static readonly SortedDictionary<int, KeyValuePair<string, Action>> scenes = new SortedDictionary<int, KeyValuePair<string, Action>>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static readonly HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();
		static List<MonoBehaviour> deferredAwake;
		static GameObject mouseTarget;

		internal static bool buildingPrefab;
		internal static int loadedLevel = -1;
		internal static string loadedLevelName;
		internal static int pendingLoad = -1;
		internal static float frameStep = 1f / 60f;
		internal static float gameTime;
		internal static int frame;
		internal static bool mouseWasDown;
		internal static HashSet<string> keysBefore = new HashSet<string>();
		internal static int exceptions;

		internal static void Reset() {
			foreach (GameObject go in live.Concat(prefabs.Values)) {
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			live.Clear(); prefabs.Clear(); scenes.Clear(); toDestroy.Clear(); coroutines.Clear(); touching.Clear();
			deferredAwake = null; mouseTarget = null; buildingPrefab = false;
			loadedLevel = -1; loadedLevelName = null; pendingLoad = -1;
			gameTime = 0; frame = 0; exceptions = 0; mouseWasDown = false; keysBefore.Clear();
			Time.timeScale = 1f;
			Random.generator = new System.Random(1);
			Resources.Clear();
			PlayerPrefs.Reload();
		}

		internal static void Register(GameObject go) {
			if (buildingPrefab) go.isPrefab = true;
			else live.Add(go);
		}

		internal static void OnComponentAdded(Component c) {
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || c.gameObject.isPrefab) return;
			if (deferredAwake != null) deferredAwake.Add(b);
			else if (c.gameObject.activeInHierarchy) Awake(b);
		}

		internal static void OnActivated(GameObject go) {
			if (go.isPrefab || deferredAwake != null) return;
			foreach (MonoBehaviour b in Behaviours(go, true)) if (!b.awoken) Awake(b);
		}

		static IEnumerable<MonoBehaviour> Behaviours(GameObject go, bool withChildren) {
			foreach (Component c in go.components.ToList()) if (c is MonoBehaviour) yield return (MonoBehaviour)c;
			if (withChildren)
				foreach (Transform t in go.transform.children.ToList())
					foreach (MonoBehaviour b in Behaviours(t.gameObject, true)) yield return b;
		}

		/// <summary>
		/// Only Awake is sent when a behaviour is created or activated. This stub never sends
		/// OnEnable or OnDisable, which Unity sends after Awake and on each change of enabled or
		/// active state.
		/// </summary>
		static void Awake(MonoBehaviour b) {
			if (b.awoken || !b.gameObject.activeInHierarchy) return;
			b.awoken = true;
			Send(b, "Awake", null);
		}

		// ---- messages -------------------------------------------------------------------------

		/// <summary>The most derived method of that name, of any visibility, on the class or a base class.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int parameters) {
			string key = type.FullName + "." + name;
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= parameters);
			return methods[key] = found;
		}

		static void Send(MonoBehaviour b, string message, object argument) {
			MethodInfo m = FindMethod(b.GetType(), message, 1);
			if (m == null) return;
			try {
				m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { argument });
			}
			catch (TargetInvocationException e) {
				Caught(e.InnerException);
			}
		}

		static void Caught(Exception e) {
			exceptions++;
			Host.Log("Exception: " + e);
		}

		static bool Runs(MonoBehaviour b) {
			return !b.destroyed && !b.pendingDestroy && !b.gameObject.destroyed && !b.gameObject.pendingDestroy
				&& b.enabled && b.gameObject.activeInHierarchy;
		}

		static List<MonoBehaviour> LiveBehaviours() {
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in live.ToList()) list.AddRange(Behaviours(go, false));
			return list;
		}

		static void SendToObject(GameObject go, string message, object argument) {
			foreach (MonoBehaviour b in Behaviours(go, false)) if (Runs(b) && b.started) Send(b, message, argument);
		}

		internal static void Broadcast(string message, object argument) {
			foreach (MonoBehaviour b in LiveBehaviours()) if (Runs(b)) Send(b, message, argument);
		}

		static void RunStarts() {
			foreach (MonoBehaviour b in LiveBehaviours()) {
				if (!Runs(b) || b.started) continue;
				if (!b.awoken) Awake(b);
				b.started = true;
				Send(b, "Start", null);
			}
		}

		static void RunMessage(string message) {
			foreach (MonoBehaviour b in LiveBehaviours()) if (Runs(b) && b.started) Send(b, message, null);
		}

		// ---- the frame --------------------------------------------------------------------------

		internal static void Step() {
			// Each call runs exactly one FixedUpdate pass per frame, whatever the elapsed time.
			// Unity runs FixedUpdate zero or more times per frame, from its fixed timestep.
			frame++;
			gameTime += Time.deltaTime;
			RunStarts();
			RunMessage("FixedUpdate");
			Contacts();
			MouseEvents();
			RunStarts();
			RunMessage("Update");
			RunCoroutines();
			ProcessDestroys();
			if (pendingLoad >= 0) LoadNow(pendingLoad);
			mouseWasDown = Host.mouseButton;
			keysBefore = new HashSet<string>(Host.keys);
		}

		internal static void LoadNow(int index) {
			pendingLoad = -1;
			foreach (GameObject go in live.ToList())
				if (go.transform.parent == null && !go.kept) DestroyNow(go);
			KeyValuePair<string, Action> scene = scenes[index];
			loadedLevel = index;
			loadedLevelName = scene.Key;
			List<MonoBehaviour> built = new List<MonoBehaviour>();
			deferredAwake = built;
			try { scene.Value(); }
			finally { deferredAwake = null; }
			foreach (MonoBehaviour b in built) if (!b.destroyed) Awake(b);
			ProcessDestroys();
		}

		// ---- objects ----------------------------------------------------------------------------

		internal static GameObject Find(string name) {
			foreach (bool kept in new[] { true, false })
				foreach (GameObject go in live)
					if (go.name == name && go.transform.root.gameObject.kept == kept && !go.pendingDestroy && go.activeInHierarchy) return go;
			return null;
		}

		/// <summary>
		/// Returns the first enabled camera on an active object and ignores tags. Unity's
		/// Camera.main only considers a camera tagged MainCamera.
		/// </summary>
		internal static Camera MainCamera() {
			foreach (GameObject go in live) {
				if (go.pendingDestroy || !go.activeInHierarchy) continue;
				Camera c = go.GetComponent<Camera>();
				if (c != null && c.enabled) return c;
			}
			return null;
		}

		internal static GameObject Clone(GameObject source, Vector3 position, Quaternion rotation) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<MonoBehaviour> made = new List<MonoBehaviour>();
			List<MonoBehaviour> outer = deferredAwake;
			deferredAwake = made;
			GameObject copy;
			try {
				copy = CloneTree(source, null, map);
				copy.name = source.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Value is Component && !(pair.Value is Transform)) Remap((Component)pair.Value, map);
			}
			finally { deferredAwake = outer; }
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			if (outer != null) outer.AddRange(made);
			else if (!copy.isPrefab) foreach (MonoBehaviour b in made) Awake(b);
			return copy;
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(source.name);
			go.layer = source.layer;
			go.activeSelfValue = source.activeSelf;
			map[source] = go;
			map[source.transform] = go.transform;
			if (parent != null) {
				go.transform.parent = parent;
			}
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components) {
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = go;
				go.components.Add(n);
				CopyFields(c, n);
				map[c] = n;
				OnComponentAdded(n);
			}
			foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		/// <summary>Engine fields are copied; of a script's own fields, those Unity serializes (public ones).</summary>
		static void CopyFields(Component from, Component to) {
			// Unity also copies private fields marked SerializeField and gives the copy its own
			// lists. Here a script's private fields are never copied, a List field is shared with
			// the original, and only arrays are cloned, shallowly.
			for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType) {
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NoCopyAttribute))) continue;
					if (!engine && !f.IsPublic) continue;
					object v = f.GetValue(from);
					if (v is Array) v = ((Array)v).Clone();
					f.SetValue(to, v);
				}
			}
		}

		/// <summary>References into the copied hierarchy point at the copies, as Unity does.</summary>
		static void Remap(Component c, Dictionary<Object, Object> map) {
			for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NoCopyAttribute))) continue;
					object v = f.GetValue(c);
					Object target;
					if (v is Object && map.TryGetValue((Object)v, out target)) f.SetValue(c, target);
					else if (v is Object[]) {
						Object[] a = (Object[])v;
						for (int i = 0; i < a.Length; i++) if (a[i] is Object && map.TryGetValue(a[i], out target)) a[i] = target;
					}
				}
			}
		}

		internal static void Destroy(Object o) {
			if (o == null || o.pendingDestroy) return;
			o.pendingDestroy = true;
			toDestroy.Add(o);
		}

		internal static void ProcessDestroys() {
			while (toDestroy.Count > 0) {
				Object o = toDestroy[0];
				toDestroy.RemoveAt(0);
				if (o is GameObject) DestroyNow((GameObject)o);
				else if (o is Component) {
					((Component)o).gameObject.components.Remove((Component)o);
					o.destroyed = true;
				}
				else o.destroyed = true;
			}
		}

		/// <summary>
		/// Neither here nor in ProcessDestroys do the removed behaviours get OnDisable or
		/// OnDestroy, unlike Unity, which sends both before an object or component goes away.
		/// </summary>
		static void DestroyNow(GameObject go) {
			foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			live.Remove(go);
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
		}

		// ---- coroutines -------------------------------------------------------------------------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName) {
			foreach (Coroutine c in coroutines)
				if (c.owner == owner && c.methodName == methodName) c.done = true;
		}

		static void Advance(Coroutine c) {
			c.lastStepFrame = frame;
			c.waitingFor = null;
			c.resumeAt = 0;
			try {
				if (!c.routine.MoveNext()) { c.done = true; return; }
			}
			catch (Exception e) {
				c.done = true;
				Caught(e);
				return;
			}
			if (c.routine.Current is WaitForSeconds) c.resumeAt = gameTime + ((WaitForSeconds)c.routine.Current).seconds;
			c.waitingFor = c.routine.Current as Coroutine;
		}

		static void RunCoroutines() {
			foreach (Coroutine c in coroutines.ToList()) {
				if (c.done) continue;
				if (c.owner.destroyed || c.owner.gameObject.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				if (c.lastStepFrame == frame || gameTime < c.resumeAt - 1e-5f || (c.waitingFor != null && !c.waitingFor.done)) continue;
				Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// ---- physics and pointer ----------------------------------------------------------------

		internal static IEnumerable<SphereCollider> LiveColliders() {
			foreach (GameObject go in live.ToList()) {
				if (go.pendingDestroy || !go.activeInHierarchy) continue;
				foreach (Component c in go.components)
					if (c is SphereCollider && ((SphereCollider)c).enabled && !c.destroyed) yield return (SphereCollider)c;
			}
		}

		/// <summary>When two spheres start to overlap, both objects get OnCollisionEnter once.</summary>
		static void Contacts() {
			// Any overlap of two spheres counts, with no Rigidbody needed, unlike Unity, which
			// sends collision messages only when a Rigidbody takes part. OnCollisionStay and
			// OnCollisionExit are never sent.
			List<SphereCollider> all = LiveColliders().ToList();
			List<SphereCollider> receivers = all.Where(c => Behaviours(c.gameObject, false).Any(b => FindMethod(b.GetType(), "OnCollisionEnter", 1) != null)).ToList();
			HashSet<Tuple<Collider, Collider>> now = new HashSet<Tuple<Collider, Collider>>();
			foreach (SphereCollider a in receivers) {
				foreach (SphereCollider b in all) {
					if (a == b || a.gameObject == b.gameObject) continue;
					if (Vector3.Distance(a.transform.position, b.transform.position) >= a.worldRadius + b.worldRadius) continue;
					Tuple<Collider, Collider> key = a.GetHashCode() < b.GetHashCode() ? Tuple.Create<Collider, Collider>(a, b) : Tuple.Create<Collider, Collider>(b, a);
					if (!now.Add(key) || touching.Contains(key)) continue;
					SendToObject(a.gameObject, "OnCollisionEnter", new Collision { collider = b });
					SendToObject(b.gameObject, "OnCollisionEnter", new Collision { collider = a });
				}
			}
			touching.Clear();
			touching.UnionWith(now);
		}

		/// <summary>On a press the nearest collider under the pointer gets OnMouseDown, then OnMouseDrag while held.</summary>
		static void MouseEvents() {
			// Picking tests the pointer against each sphere in the x-y plane and keeps the
			// smallest z in front of the camera, instead of Unity's ray cast. OnMouseUp,
			// OnMouseEnter and OnMouseExit are never sent.
			if (Input.GetMouseButtonDown(0)) {
				mouseTarget = null;
				Camera cam = Camera.main;
				if (cam == null) return;
				Vector3 p = cam.ScreenToWorldPoint(Host.mousePosition);
				float nearest = float.MaxValue;
				foreach (SphereCollider c in LiveColliders()) {
					Vector3 centre = c.transform.position;
					float dx = centre.x - p.x, dy = centre.y - p.y;
					if (centre.z < cam.transform.position.z || dx * dx + dy * dy > c.worldRadius * c.worldRadius || centre.z >= nearest) continue;
					nearest = centre.z;
					mouseTarget = c.gameObject;
				}
				if (mouseTarget != null) SendToObject(mouseTarget, "OnMouseDown", null);
			}
			else if (Host.mouseButton && mouseTarget != null) SendToObject(mouseTarget, "OnMouseDrag", null);
			else if (!Host.mouseButton) mouseTarget = null;
		}
	}

	/// <summary>
	/// Host controls, not Unity API: what Unity's editor, player and the device do, for the example
	/// and the tests.
	/// </summary>
	public static class Host {
		public static Vector3 mousePosition;
		public static bool mouseButton;
		public static HashSet<string> keys = new HashSet<string>();
		public static List<Touch> touches = new List<Touch>();
		public static bool quiet;

		/// <summary>Forgets every object, scene, prefab, input and the in-memory preferences.</summary>
		public static void Reset() {
			Engine.Reset();
			mousePosition = Vector3.zero; mouseButton = false; keys.Clear(); touches.Clear();
			Screen.width = 720; Screen.height = 1280; Screen.dpi = 320;
			SystemInfo.deviceType = DeviceType.Desktop;
		}

		/// <summary>One entry of the build list; build makes the scene's objects.</summary>
		public static void AddScene(int index, string name, Action build) {
			Engine.scenes[index] = new KeyValuePair<string, Action>(name, build);
		}

		/// <summary>A prefab that Resources.Load finds by name: build makes it, outside any scene.</summary>
		public static GameObject AddPrefab(string name, Func<GameObject> build) {
			Engine.buildingPrefab = true;
			GameObject prefab;
			try { prefab = build(); }
			finally { Engine.buildingPrefab = false; }
			prefab.name = name;
			Engine.prefabs[name] = prefab;
			return prefab;
		}

		/// <summary>Loads scene 0 now.</summary>
		public static void Start() { Engine.LoadNow(0); }

		public static void Step() { Engine.Step(); }

		/// <summary>Sends OnApplicationPause as the device does when the app goes to the background.</summary>
		public static void ApplicationPause(bool paused) { Engine.Broadcast("OnApplicationPause", paused); }

		public static IEnumerable<GameObject> Objects() { return Engine.live.Where(g => !g.pendingDestroy).ToList(); }
		public static int Exceptions { get { return Engine.exceptions; } }

		public static void Log(string message) {
			if (!quiet) Console.WriteLine("[log] " + message);
		}
	}
}
