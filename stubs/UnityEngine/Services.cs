// Stand-in for the Unity engine (no Unity here): application, time, input, screen, resources,
// saved preferences and web requests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace UnityEngine {
	public enum KeyCode { None, A, B, C, D, P, X, Space, Escape }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Application {
		public static int targetFrameRate;
		public static int loadedLevel { get { return Engine.loadedLevel; } }
		public static string loadedLevelName { get { return Engine.loadedLevelName; } }
		public static int levelCount { get { return Engine.scenes.Count == 0 ? 0 : Engine.scenes.Keys.Max() + 1; } }
		/// <summary>Takes effect at the end of the frame.</summary>
		public static void LoadLevel(int index) { Engine.pendingLoad = index; }
		/// <summary>There is no renderer: nothing is written.</summary>
		public static void CaptureScreenshot(string filename, int superSize) { }
	}

	public static class Time {
		public static float timeScale = 1f;
		public static float deltaTime { get { return Engine.frameStep * timeScale; } }
		public static float time { get { return Engine.gameTime; } }
		public static int frameCount { get { return Engine.frame; } }
		/// <summary>
		/// Derived from the frame count and fixed step, so it moves only as frames are run, unlike
		/// Unity, where it is real elapsed time.
		/// </summary>
		public static float realtimeSinceStartup { get { return Engine.frame * Engine.frameStep; } }
	}

	public static class Screen {
		/// <summary>
		/// Screen size and density are fixed values in this stub, whereas Unity reports the actual
		/// display.
		/// </summary>
		public static int width = 720;
		public static int height = 1280;
		public static float dpi = 320;
	}

	public static class SystemInfo {
		public static DeviceType deviceType = DeviceType.Desktop;
		public static string deviceModel = "Stand-in";
	}

	public static class Debug {
		public static void Log(object message) { Host.Log(Convert.ToString(message, CultureInfo.InvariantCulture)); }
	}

	/// <summary>Set by the host each frame.</summary>
	public static class Input {
		public static Vector3 mousePosition { get { return Host.mousePosition; } }
		/// <summary>
		/// Only button 0 can ever be pressed in this stub, unlike Unity, which also reports the
		/// other mouse buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && Host.mouseButton; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && Host.mouseButton && !Engine.mouseWasDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !Host.mouseButton && Engine.mouseWasDown; }
		/// <summary>
		/// A key name that the host never sets simply gives false here, whereas Unity throws for an
		/// unknown key name.
		/// </summary>
		public static bool GetKey(string name) { return Host.keys.Contains(name.ToLowerInvariant()); }
		public static bool GetKey(KeyCode key) { return GetKey(key.ToString()); }
		public static bool GetKeyDown(string name) { string n = name.ToLowerInvariant(); return Host.keys.Contains(n) && !Engine.keysBefore.Contains(n); }
		public static bool GetKeyDown(KeyCode key) { return GetKeyDown(key.ToString()); }
		public static Touch[] touches { get { return Host.touches.ToArray(); } }
		public static int touchCount { get { return Host.touches.Count; } }
		public static Touch GetTouch(int index) { return Host.touches[index]; }
	}

	/// <summary>
	/// Prefabs come from the host; art and sound from the placeholder files under Assets/Resources
	/// (an image is a Texture, or a Sprite when sprites are asked for; a sound is an AudioClip).
	/// </summary>
	public static class Resources {
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static string root;

		static string Root {
			get {
				if (root != null) return root;
				foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory }) {
					for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent) {
						string candidate = Path.Combine(d.FullName, "Assets", "Resources");
						if (Directory.Exists(candidate)) return root = candidate;
					}
				}
				return root = "";
			}
		}

		public static Object Load(string path) {
			GameObject prefab;
			if (Engine.prefabs.TryGetValue(path, out prefab)) return prefab;
			Object asset;
			if (loaded.TryGetValue(path, out asset)) return asset;
			string dir = Path.GetDirectoryName(Path.Combine(Root, path));
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
			if (file == null) return null;
			return loaded[path] = FromFile(file, typeof(Object));
		}

		/// <summary>Every asset in a folder, by file name order.</summary>
		public static T[] LoadAll<T>(string path) where T : Object {
			string dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir)) return new T[0];
			return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f => FromFile(f, typeof(T)) as T).Where(a => a != null).ToArray();
		}

		static Object FromFile(string file, Type wanted) {
			Object asset;
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (ext == ".wav") asset = new AudioClip { length = WavLength(file) };
			else if (wanted == typeof(Sprite)) asset = new Sprite();
			else asset = new Texture();
			asset.name = Path.GetFileNameWithoutExtension(file);
			return asset;
		}

		static float WavLength(string file) {
			byte[] b = File.ReadAllBytes(file);
			if (b.Length < 44) return 0f;
			int byteRate = BitConverter.ToInt32(b, 28);
			int dataSize = BitConverter.ToInt32(b, 40);
			return byteRate > 0 ? (float)dataSize / byteRate : 0f;
		}

		public static void UnloadAsset(Object asset) {
			if (asset == null) return;
			foreach (string key in loaded.Where(p => ReferenceEquals(p.Value, asset)).Select(p => p.Key).ToList()) loaded.Remove(key);
		}
		/// <summary>
		/// Does nothing in this stub, while Unity frees assets that nothing references any more.
		/// </summary>
		public static void UnloadUnusedAssets() { }
		internal static void Clear() { loaded.Clear(); }
	}

	/// <summary>
	/// In memory; kept in a file when the setting UNITY_PLAYERPREFS names one, so that records last
	/// between runs.
	/// </summary>
	public static class PlayerPrefs {
		static Dictionary<string, object> values;

		static Dictionary<string, object> Values {
			get {
				if (values != null) return values;
				values = new Dictionary<string, object>();
				string file = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
				if (!string.IsNullOrEmpty(file) && File.Exists(file)) {
					foreach (string line in File.ReadAllLines(file)) {
						string[] p = line.Split('\t');
						if (p.Length != 3) continue;
						if (p[0] == "i") values[p[1]] = int.Parse(p[2], CultureInfo.InvariantCulture);
						else if (p[0] == "f") values[p[1]] = float.Parse(p[2], CultureInfo.InvariantCulture);
						else values[p[1]] = p[2];
					}
				}
				return values;
			}
		}

		/// <summary>
		/// Each write is saved to the file at once when one is named, unlike Unity, which writes on
		/// Save or at quit.
		/// </summary>
		static void Set(string key, object value) { Values[key] = value; Save(); }
		static T Get<T>(string key, T defaultValue) { object v; return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }

		public static void Save() {
			string file = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
			if (string.IsNullOrEmpty(file)) return;
			File.WriteAllLines(file, Values.Select(p => (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + p.Key + "\t" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
		}

		/// <summary>Forgets what is in memory; the next use reads the file again.</summary>
		internal static void Reload() { values = null; }
	}

	/// <summary>
	/// A real HTTP GET, finished before the constructor returns. When the setting UNITY_WWW_SERVER
	/// is set, every request goes to that server with its own path and query.
	/// </summary>
	public class WWW {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
		public string url;
		public bool isDone;
		public string error;
		public string text = "";

		public WWW(string url) {
			this.url = url;
			try {
				Uri uri = new Uri(url);
				string server = Environment.GetEnvironmentVariable("UNITY_WWW_SERVER");
				if (!string.IsNullOrEmpty(server)) uri = new Uri(server.TrimEnd('/') + uri.PathAndQuery);
				using (HttpResponseMessage response = client.GetAsync(uri).GetAwaiter().GetResult()) {
					text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e) {
				error = e.GetBaseException().Message;
			}
			isDone = true;
		}

		public static string EscapeURL(string s) { return s == null ? null : WebUtility.UrlEncode(s); }

		/// <summary>The request finished in the constructor, so nothing is left open to release.</summary>
		public void Dispose() { }
	}
}
