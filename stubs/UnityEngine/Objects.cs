// Stand-in for the Unity engine (no Unity here): objects, components, transforms and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	/// <summary>Marks engine fields that Instantiate does not copy.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	internal class NoCopyAttribute : Attribute { }

	public class Object {
		[NoCopy] internal bool destroyed;
		[NoCopy] internal bool pendingDestroy;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			// Only a GameObject or a Component can be copied here; any other Object fails the cast
			// and throws, while Unity's Instantiate accepts any Object.
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject copy = Engine.Clone(source, position, rotation);
			if (original is GameObject) return copy;
			return copy.GetComponent(original.GetType());
		}

		public static void Destroy(Object o) { Engine.Destroy(o); }
		public static void DontDestroyOnLoad(Object o) {
			GameObject go = o as GameObject ?? ((Component)o).gameObject;
			go.transform.root.gameObject.kept = true;
		}
	}

	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool kept;
		internal bool isPrefab;
		public int layer;
		Transform transformValue;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			transformValue = new Transform();
			transformValue.gameObject = this;
			components.Add(transformValue);
			Engine.Register(this);
		}

		public Transform transform { get { return transformValue; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy {
			get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		/// <summary>Unity 4's shortcut for the active state.</summary>
		public bool active { get { return activeSelf; } set { SetActive(value); } }

		public void SetActive(bool value) {
			bool was = activeInHierarchy;
			activeSelfValue = value;
			if (!was && activeInHierarchy) Engine.OnActivated(this);
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) {
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>() where T : Component {
			List<T> list = new List<T>();
			foreach (Component c in components) if (c is T && !c.destroyed) list.Add((T)c);
			return list.ToArray();
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			Engine.OnComponentAdded(c);
			return c;
		}

		public static GameObject Find(string name) { return Engine.Find(name); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
	}

	public class Component : Object {
		[NoCopy] GameObject owner;
		public GameObject gameObject { get { return owner; } internal set { owner = value; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }
		public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public Renderer renderer { get { return owner.renderer; } }
		public AudioSource audio { get { return owner.audio; } }
		public GUIText guiText { get { return owner.guiText; } }
		public GUITexture guiTexture { get { return owner.guiTexture; } }
	}

	public class Behaviour : Component {
		/// <summary>
		/// A plain field, so changing it sends no OnEnable or OnDisable as Unity's enabled property
		/// does; the engine only checks it each frame before sending messages.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		[NoCopy] internal bool awoken;
		[NoCopy] internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) {
			MethodInfo m = Engine.FindMethod(GetType(), methodName, 0);
			return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
		}
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
		public static void print(object message) { Debug.Log(message); }
	}

	public class Transform : Component {
		Vector3 localPositionValue;
		Quaternion localRotationValue = Quaternion.identity;
		Vector3 localScaleValue = Vector3.one;
		[NoCopy] Transform parentValue;
		[NoCopy] internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
		public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
		public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

		public Vector3 position {
			get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
			set { localPositionValue = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
			set { localRotationValue = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}
		public Vector3 lossyScale {
			get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
		}

		/// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
		public Transform parent {
			get { return parentValue; }
			set {
				Vector3 p = position; Quaternion r = rotation; Vector3 s = lossyScale;
				if (parentValue != null) parentValue.children.Remove(this);
				parentValue = value;
				if (value != null) value.children.Add(this);
				position = p; rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScaleValue = new Vector3(Divide(s.x, ps.x), Divide(s.y, ps.y), Divide(s.z, ps.z));
			}
		}
		static float Divide(float a, float b) { return b == 0 ? a : a / b; }

		public Transform root { get { return parentValue == null ? this : parentValue.root; } }

		public Transform Find(string childName) {
			// Only a direct child's name matches; Unity's Transform.Find also takes a
			// slash-separated path to deeper descendants.
			foreach (Transform t in children) if (t.name == childName && !t.destroyed) return t;
			return null;
		}

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 s = lossyScale;
			Vector3 q = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(Divide(q.x, s.x), Divide(q.y, s.y), Divide(q.z, s.z));
		}

		/// <summary>Moves along the object's own axes, as Unity's default Space.Self.</summary>
		public void Translate(Vector3 v) { position = position + rotation * v; }
		public void Rotate(Vector3 euler) { localRotationValue = localRotationValue * Quaternion.Euler(euler); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal float resumeAt;
		internal Coroutine waitingFor;
		internal int lastStepFrame;
	}
}
