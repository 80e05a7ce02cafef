// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, Transform, RectTransform.
// The lifecycle (Awake, Start, Update, coroutines, Destroy) is driven by UnityEngine.Engine (CoreEngine.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Base of everything the engine owns. A destroyed object compares equal to null, as in Unity.
	/// </summary>
	public class Object
	{
		private static int nextInstanceId;
		private readonly int instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
		private string objectName = "";
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public int GetInstanceID() { return instanceId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

		public override int GetHashCode() { return instanceId; }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a);
			bool bn = IsNull(b);
			if (an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Engine.ScheduleDestroy(obj, 0f); }

		public static void Destroy(Object obj, float t) { Engine.ScheduleDestroy(obj, t); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				go.transform.root.gameObject.dontDestroyOnLoad = true;
			}
		}

		public static Object Instantiate(Object original) { return Engine.Clone(original, null, false, Vector3.zero, Quaternion.identity); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, null, true, position, rotation); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = Engine.FindObjects(type, false);
			return found.Length > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type) { return Engine.FindObjects(type, false); }
	}

	/// <summary>
	/// An object in the scene: a Transform, components, a tag, a layer and an active flag.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool dontDestroyOnLoad;
		/// <summary>Set on blank placeholder objects: GetComponent of a missing type adds it.</summary>
		internal bool isPlaceholder;
		/// <summary>Set on Resources prefabs: not in the scene, no lifecycle; Instantiate makes scene copies.</summary>
		internal bool isAsset;
		private Transform transformValue;

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool rect, bool asset = false)
		{
			this.name = name;
			isAsset = asset;
			transformValue = rect ? new RectTransform() : new Transform();
			transformValue.gameObject = this;
			components.Add(transformValue);
			if (!asset)
			{
				Engine.Register(this);
			}
		}

		public Transform transform { get { return transformValue; } }

		public GameObject gameObject { get { return this; } }

		public string tag { get; set; } = "Untagged";

		public int layer { get; set; }

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform p = transformValue.parent;
				return activeSelfValue && (p == null || p.gameObject.activeInHierarchy);
			}
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SetActive(bool value)
		{
			if (activeSelfValue == value)
			{
				return;
			}
			Engine.ChangeActive(this, () => activeSelfValue = value);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType, false); }

		internal void ReplaceTransform(Transform t)
		{
			Transform old = transformValue;
			t.gameObject = this;
			t.CopyLocal(old);
			t.parentValue = old.parentValue;
			if (t.parentValue != null)
			{
				t.parentValue.children[t.parentValue.children.IndexOf(old)] = t;
			}
			t.children.AddRange(old.children);
			foreach (Transform c in t.children)
			{
				c.parentValue = t;
			}
			old.children.Clear();
			old.destroyed = true;
			components[components.IndexOf(old)] = t;
			transformValue = t;
			if (!isAsset)
			{
				Engine.RegisterTransform(t);
			}
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					return c;
				}
			}
			// Unity's GetComponent never adds a component and returns null when none matches; this
			// stub does too, except on a placeholder object, where a missing type is added and
			// returned.
			return isPlaceholder ? Engine.AddPlaceholderComponent(this, type) : null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed)
				{
					list.Add(t);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T found = FindInChildren<T>(this, includeInactive);
			if (found == null && isPlaceholder)
			{
				return GetComponent<T>();
			}
			return found;
		}

		private static T FindInChildren<T>(GameObject go, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return default(T);
			}
			foreach (Component c in go.components)
			{
				if (c is T t && !c.destroyed)
				{
					return t;
				}
			}
			foreach (Transform child in go.transform.children)
			{
				T t = FindInChildren<T>(child.gameObject, includeInactive);
				if (t != null)
				{
					return t;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(this, includeInactive, list);
			// Unity returns an empty array here; in this stub a placeholder object with no match
			// gets the component added through GetComponent.
			if (list.Count == 0 && isPlaceholder && GetComponent<T>() is T added)
			{
				list.Add(added);
			}
			return list.ToArray();
		}

		private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.components)
			{
				if (c is T t && !c.destroyed)
				{
					list.Add(t);
				}
			}
			foreach (Transform child in go.transform.children)
			{
				CollectInChildren(child.gameObject, includeInactive, list);
			}
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// Unity throws for a tag that is not defined; this stub only compares strings, so an
			// unknown tag gives null.
			foreach (GameObject go in Engine.LiveObjects())
			{
				if (go.tag == tag && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Something attached to a GameObject.
	/// </summary>
	public class Component : Object
	{
		internal GameObject gameObjectValue;
		internal bool awoken;
		internal int order;

		public GameObject gameObject { get { return gameObjectValue; } internal set { gameObjectValue = value; } }

		public Transform transform { get { return gameObjectValue.transform; } }

		public override string name
		{
			get { return gameObjectValue != null ? gameObjectValue.name : base.name; }
			set
			{
				if (gameObjectValue != null)
				{
					gameObjectValue.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }

		public T GetComponentInChildren<T>() { return gameObjectValue.GetComponentInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>() { return gameObjectValue.GetComponentsInChildren<T>(false); }
	}

	/// <summary>
	/// A component that can be enabled and disabled (OnEnable/OnDisable).
	/// </summary>
	public class Behaviour : Component
	{
		internal bool enabledValue = true;
		/// <summary>True between an OnEnable and the next OnDisable.</summary>
		internal bool enableCalled;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue != value)
				{
					enabledValue = value;
					Engine.UpdateEnabled(this);
				}
			}
		}

		public bool isActiveAndEnabled { get { return enabledValue && gameObjectValue != null && gameObjectValue.activeInHierarchy; } }
	}

	/// <summary>
	/// Base of the game's scripts: coroutines and Invoke by method name.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

		public Coroutine StartCoroutine(string methodName)
		{
			IEnumerator routine = Engine.CallMethod(this, methodName) as IEnumerator;
			return routine == null ? null : Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }

		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
	}

	/// <summary>
	/// A data asset not attached to a GameObject.
	/// </summary>
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			Engine.CallMessage(so, "Awake");
			Engine.CallMessage(so, "OnEnable");
			return so;
		}
	}

	/// <summary>
	/// Position, rotation and scale in a parent/child hierarchy; enumerates its children.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Vector3 localPositionValue = Vector3.zero;
		internal Quaternion localRotationValue = Quaternion.identity;
		internal Vector3 localScaleValue = Vector3.one;
		internal Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();

		internal virtual void CopyLocal(Transform other)
		{
			localPositionValue = other.localPositionValue;
			localRotationValue = other.localRotationValue;
			localScaleValue = other.localScaleValue;
		}

		public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }

		public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }

		public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

		public Vector3 position
		{
			get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
			set { localPositionValue = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
			set { localRotationValue = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			// The parent's and own scales are multiplied axis by axis, ignoring rotation, so for
			// rotated, non-uniformly scaled parents this can differ from Unity.
			get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
		}

		public Transform parent
		{
			get { return parentValue; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentValue != null)
				{
					t = t.parentValue;
				}
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentValue || Object.IsNull(this))
			{
				return;
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			Engine.ChangeActive(gameObject, () =>
			{
				parentValue?.children.Remove(this);
				parentValue = Object.IsNull(newParent) ? null : newParent;
				parentValue?.children.Add(this);
			});
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = parentValue == null ? Vector3.one : parentValue.lossyScale;
				localScaleValue = new Vector3(ps.x != 0f ? scale.x / ps.x : 0f, ps.y != 0f ? scale.y / ps.y : 0f, ps.z != 0f ? scale.z / ps.z : 0f);
			}
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetSiblingIndex(int index)
		{
			// Unity also reorders root objects within their scene; in this stub a root Transform
			// keeps its place.
			if (parentValue == null)
			{
				return;
			}
			List<Transform> list = parentValue.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}

		public void Translate(Vector3 translation) { position += rotation * translation; }

		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	/// <summary>
	/// A UI transform: anchors, pivot and size are held, not laid out.
	/// </summary>
	public sealed class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		/// <summary>
		/// In Unity, offsetMin and offsetMax are derived from anchors, pivot, anchoredPosition and
		/// sizeDelta, and setting them changes those values; in this stub all four are stored
		/// independently.
		/// </summary>
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }

		internal override void CopyLocal(Transform other)
		{
			base.CopyLocal(other);
			if (other is RectTransform r)
			{
				anchoredPosition = r.anchoredPosition;
				sizeDelta = r.sizeDelta;
				offsetMin = r.offsetMin;
				offsetMax = r.offsetMax;
			}
		}
	}
}
