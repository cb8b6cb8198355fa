// Stand-in for the Unity engine (no Unity here): cameras, rendering, text, sound and physics.
// There is no renderer and no audio device: these hold state only, and sound "plays" for its
// clip's length of game time.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Camera : Behaviour {
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public Color backgroundColor;

		/// <summary>The loaded scene's camera: the first active one.</summary>
		public static Camera main { get { return Engine.MainCamera(); } }
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>
		/// This stub always projects as an unrotated orthographic camera. It ignores the
		/// orthographic flag and the transform's rotation, unlike Unity, which uses the camera's
		/// actual projection and orientation.
		/// </summary>
		public Vector3 ViewportToWorldPoint(Vector3 v) {
			Vector3 p = transform.position;
			return new Vector3(p.x + (v.x - 0.5f) * 2f * orthographicSize * aspect, p.y + (v.y - 0.5f) * 2f * orthographicSize, p.z + v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) {
			return ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));
		}
		public Vector3 WorldToScreenPoint(Vector3 w) {
			Vector3 p = transform.position;
			float vx = (w.x - p.x) / (2f * orthographicSize * aspect) + 0.5f;
			float vy = (w.y - p.y) / (2f * orthographicSize) + 0.5f;
			return new Vector3(vx * Screen.width, vy * Screen.height, w.z - p.z);
		}
	}

	public class Shader : Object {
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		public static Shader Find(string name) {
			Shader s;
			// In this stub, an unknown name creates and caches a new shader under that name,
			// unlike Unity, which returns null when no shader has that name.
			if (!shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; shaders[name] = s; }
			return s;
		}
	}

	public class Material : Object {
		public Shader shader;
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) {
			shader = source.shader;
			name = source.name;
			properties = new Dictionary<string, object>(source.properties);
		}
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetColor(string property, Color c) { properties[property] = c; }
		public Color GetColor(string property) { object v; return properties.TryGetValue(property, out v) ? (Color)v : Color.white; }
		public void SetTexture(string property, Texture t) { properties[property] = t; }
		public Texture GetTexture(string property) { object v; return properties.TryGetValue(property, out v) ? (Texture)v : null; }
		public void SetTextureScale(string property, Vector2 s) { properties[property + "#scale"] = s; }
		public void SetTextureOffset(string property, Vector2 o) { properties[property + "#offset"] = o; }
		public Vector2 GetTextureOffset(string property) { object v; return properties.TryGetValue(property + "#offset", out v) ? (Vector2)v : new Vector2(0, 0); }
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material sharedMaterial;
		[NoCopy] bool instanced;
		/// <summary>As in Unity, the first read gives this renderer its own copy of the material.</summary>
		public Material material {
			get {
				if (!instanced) {
					sharedMaterial = sharedMaterial == null ? new Material((Shader)null) : new Material(sharedMaterial);
					instanced = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; instanced = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Texture : Object { }
	public class Sprite : Object { }

	public class GUIElement : Behaviour { }

	/// <summary>Screen text; its transform position is in viewport units.</summary>
	public class GUIText : GUIElement {
		public string text;
		public int fontSize;
		public TextAnchor anchor;
		public TextAlignment alignment;
		public Color color = Color.white;
		public Vector2 pixelOffset;
		[NoCopy] Material materialValue;
		public Material material {
			get { if (materialValue == null) materialValue = new Material((Shader)null); return materialValue; }
			set { materialValue = value; }
		}
	}

	public class GUITexture : GUIElement {
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
		public Texture texture;
	}

	public class TextMesh : Component {
		public string text;
		public int fontSize;
		public Color color = Color.white;
		public float lineSpacing = 1f;
	}

	public class AudioClip : Object {
		public float length;
	}

	public static class AudioSettings {
		/// <summary>The audio clock runs with game time here.</summary>
		public static double dspTime { get { return Time.time; } }
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		[NoCopy] bool playing;
		[NoCopy] double startedAt;

		public void Play() { PlayScheduled(AudioSettings.dspTime); }
		public void PlayScheduled(double time) {
			if (clip == null) return;
			playing = true;
			startedAt = time;
		}
		public void Stop() { playing = false; }
		/// <summary>True while the clip's length of game time runs (always, when looping).</summary>
		public bool isPlaying {
			// This stub ignores pitch, so a clip always lasts its length, unlike Unity, where a
			// higher pitch plays the clip faster and ends it sooner.
			get { return playing && clip != null && (loop || AudioSettings.dspTime < startedAt + clip.length); }
		}
	}

	public class Collider : Component {
		public bool enabled = true;
	}

	public class SphereCollider : Collider {
		public float radius = 0.5f;
		internal float worldRadius {
			get {
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public class Collision {
		public Collider collider;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
	}

	public struct RaycastHit {
		public Collider collider;
		public Vector3 point;
		public float distance;
		public Transform transform { get { return collider.transform; } }
	}

	public static class Physics {
		/// <summary>The nearest sphere along the ray, ignoring any sphere that holds the origin.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance) {
			hit = new RaycastHit();
			Vector3 d = direction.normalized;
			bool found = false;
			foreach (SphereCollider c in Engine.LiveColliders()) {
				Vector3 centre = c.transform.position;
				float r = c.worldRadius;
				Vector3 m = origin - centre;
				if (m.magnitude <= r + 1e-4f) continue;
				float b = Vector3.Dot(m, d);
				float disc = b * b - (Vector3.Dot(m, m) - r * r);
				if (disc < 0) continue;
				float t = -b - (float)Math.Sqrt(disc);
				if (t < 0 || t > distance || (found && t >= hit.distance)) continue;
				found = true;
				hit.collider = c;
				hit.distance = t;
				hit.point = origin + d * t;
			}
			return found;
		}
	}

	/// <summary>Unity calls OnDrawGizmos only in its editor; nothing is drawn here.</summary>
	public static class Gizmos {
		public static Color color;
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
