// Stand-in for the game engine (outside code): objects, game objects, components, transforms and
// the copy that Instantiate makes, plain, with only the members the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		string m_Name = "";
		internal bool destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		/// <summary>
		/// A destroyed object compares equal to null, as in the engine.
		/// </summary>
		public static bool operator ==(Object a, Object b) {
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) {
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			return base.Equals(other);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		/// <summary>
		/// Takes effect at the end of the frame; until then the object stays where it is.
		/// </summary>
		public static void Destroy(Object obj) {
			if ((object)obj != null) {
				EngineLoop.toDestroy.Add(obj);
			}
		}

		public static Object FindObjectOfType(Type type) {
			foreach (GameObject go in EngineLoop.objects.ToArray()) {
				if (go.activeInHierarchy) {
					Component c = go.GetComponent(type);
					if (c != null) {
						return c;
					}
				}
			}
			return null;
		}

		public static T Instantiate<T>(T original) where T : Object {
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = cloneTree(source, null, map);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component) {
					copyFields(pair.Key, pair.Value, map);
				}
			}
			EngineLoop.refresh(clone, true);
			return (T)map[original];
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			T clone = Instantiate(original);
			Transform t = (clone as GameObject ?? ((Component)(Object)clone).gameObject).transform;
			t.position = position;
			t.rotation = rotation;
			return clone;
		}

		static GameObject cloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.m_Active = source.m_Active;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components) {
				if (c != source.transform) {
					map[c] = go.attach(c.GetType());
				}
			}
			if (parent != null) {
				go.transform.m_Parent = parent;
				parent.children.Add(go.transform);
			}
			foreach (Transform child in source.transform.children) {
				cloneTree(child.gameObject, go.transform, map);
			}
			return go;
		}

		/// <summary>
		/// Copies what the engine serializes: public and [SerializeField] fields holding values,
		/// strings, arrays, object references and events. References into the copied hierarchy
		/// point at their copies.
		/// </summary>
		static void copyFields(object source, object target, Dictionary<Object, Object> map) {
			for (Type t = source.GetType(); t != typeof(Object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly) {
						object value;
						if (copyValue(f.GetValue(source), f.FieldType, map, out value)) {
							f.SetValue(target, value);
						}
					}
				}
			}
		}

		static bool copyValue(object value, Type type, Dictionary<Object, Object> map, out object result) {
			result = value;
			if (type.IsValueType || type == typeof(string)) {
				return true;
			}
			if (typeof(Object).IsAssignableFrom(type)) {
				Object mapped;
				if (value != null && map.TryGetValue((Object)value, out mapped)) {
					result = mapped;
				}
				return true;
			}
			if (type.IsArray && value != null) {
				Array source = (Array)value;
				Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++) {
					object item;
					copyValue(source.GetValue(i), type.GetElementType(), map, out item);
					copy.SetValue(item, i);
				}
				result = copy;
				return true;
			}
			if (typeof(Events.UnityEventBase).IsAssignableFrom(type) && value != null) {
				Events.UnityEventBase copy = (Events.UnityEventBase)Activator.CreateInstance(value.GetType(), true);
				foreach (Delegate call in ((Events.UnityEventBase)value).m_Calls) {
					Object mapped;
					if (call.Target is Object && map.TryGetValue((Object)call.Target, out mapped)) {
						copy.m_Calls.Add(Delegate.CreateDelegate(call.GetType(), mapped, call.Method));
					} else {
						copy.m_Calls.Add(call);
					}
				}
				result = copy;
				return true;
			}
			// Lists and other class fields keep the copy's own starting value here; Unity also
			// copies List fields and [Serializable] class fields.
			return false;
		}
	}

	public class GameObject : Object {
		internal bool m_Active = true;
		internal List<Component> components = new List<Component>();
		Transform m_Transform;
		public string tag = "Untagged";

		public GameObject(string name) {
			this.name = name;
			// Every new object gets a RectTransform here; in Unity a new GameObject gets a plain
			// Transform.
			m_Transform = (Transform)attach(typeof(RectTransform));
			EngineLoop.objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }

		public bool activeSelf { get { return m_Active; } }

		public bool activeInHierarchy {
			get { return m_Active && !destroyed && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			if (m_Active != value) {
				m_Active = value;
				EngineLoop.refresh(this, true);
			}
		}

		internal Component attach(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (GetComponent(r.m_Type0) == null) {
					AddComponent(r.m_Type0);
				}
			}
			Component c = attach(type);
			EngineLoop.refresh(this, false);
			return c;
		}

		public Component GetComponent(Type type) {
			return components.Find(c => type.IsInstanceOfType(c));
		}

		public T GetComponent<T>() {
			return (T)(object)GetComponent(typeof(T));
		}

		public T GetComponentInChildren<T>() {
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : default(T);
		}

		/// <summary>
		/// Depth first, this object first; only objects active in the hierarchy count.
		/// </summary>
		public T[] GetComponentsInChildren<T>() {
			List<T> found = new List<T>();
			collect(this, found);
			return found.ToArray();
		}

		static void collect<T>(GameObject go, List<T> found) {
			if (!go.activeInHierarchy) {
				return;
			}
			foreach (Component c in go.components) {
				if (c is T) {
					found.Add((T)(object)c);
				}
			}
			foreach (Transform child in go.transform.children) {
				collect(child.gameObject, found);
			}
		}
	}

	public class Component : Object {
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		/// <summary>
		/// Any string is accepted as a tag here, unlike Unity, which throws for a tag not defined
		/// in the project.
		/// </summary>
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

		public T GetComponent<T>() {
			return m_GameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>() {
			return m_GameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>() {
			return m_GameObject.GetComponentsInChildren<T>();
		}
	}

	public class Behaviour : Component {
	}

	/// <summary>
	/// Message methods (Awake, OnEnable, OnDisable, Start, Update, LateUpdate, OnApplicationPause)
	/// are found by name, private ones too, and called by EngineLoop.
	/// </summary>
	public class MonoBehaviour : Behaviour {
		internal bool awoken, isOn, started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			return EngineLoop.startCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null) {
				routine.done = true;
			}
		}

		public void StopAllCoroutines() {
			EngineLoop.stopCoroutines(this);
		}
	}

	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done, endOfFrame;
		internal int readyFrame;
		internal WWW www;
	}

	public sealed class WaitForEndOfFrame {
	}

	public class Transform : Component, IEnumerable {
		internal Transform m_Parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return m_Parent; } }

		public void SetParent(Transform newParent) {
			SetParent(newParent, true);
		}

		/// <summary>
		/// worldPositionStays is ignored here; Unity, when it is true, changes the local position,
		/// rotation and scale to keep the world ones.
		/// </summary>
		public void SetParent(Transform newParent, bool worldPositionStays) {
			if (m_Parent != null) {
				m_Parent.children.Remove(this);
			}
			m_Parent = newParent;
			if (newParent != null) {
				newParent.children.Add(this);
			}
			EngineLoop.refresh(gameObject, true);
		}

		/// <summary>
		/// Enumerates a copy of the children, so the loop body may move or add children.
		/// </summary>
		public IEnumerator GetEnumerator() {
			return children.ToArray().GetEnumerator();
		}

		public void SetSiblingIndex(int index) {
			// A transform with no parent throws here; Unity reorders it among the scene's root
			// objects.
			m_Parent.children.Remove(this);
			m_Parent.children.Insert(Math.Min(index, m_Parent.children.Count), this);
		}

		public void SetAsFirstSibling() {
			SetSiblingIndex(0);
		}
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta;
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Rect rect { get { return new Rect(0, 0, sizeDelta.x, sizeDelta.y); } }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0;

		public RequireComponent(Type requiredComponent) {
			m_Type0 = requiredComponent;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {
	}
}
