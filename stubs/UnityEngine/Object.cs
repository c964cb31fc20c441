// Stand-in for Unity's object model (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour.
// Messages are delivered by reflection; the frame loop that drives them is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0, DontRequireReceiver = 1
	}

	public class Object
	{
		static int _nextId = 1;
		int _id = _nextId++;
		internal bool destroyed;
		string _name = "";

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public override int GetHashCode()
		{
			return _id;
		}

		public override bool Equals(object o)
		{
			return ReferenceEquals(this, o) || (o == null && destroyed);
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
			if (an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return o != null;
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Clone(original, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Engine.Clone(original, parent);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.Clone(original, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Engine.Clone(original, parent);
		}

		public static void Destroy(Object o)
		{
			Engine.Destroy(o, 0);
		}

		public static void Destroy(Object o, float t)
		{
			Engine.Destroy(o, t);
		}

		public static void DestroyImmediate(Object o)
		{
			Engine.DestroyNow(o);
		}

		public static void DestroyImmediate(Object o, bool allowAssets)
		{
			// The allowAssets argument is ignored in this stub, so assets and scene objects are
			// destroyed alike; Unity refuses to destroy an asset unless allowAssets is true.
			Engine.DestroyNow(o);
		}

		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o is GameObject ? (GameObject)o : ((Component)o).gameObject;
			go.transform.root.gameObject.keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type t)
		{
			return FindObjectsOfType(t).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType(Type t)
		{
			var all = new List<Object>();
			foreach (GameObject go in Engine.AllObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (t.IsAssignableFrom(typeof(GameObject)))
				{
					all.Add(go);
				}
				else
				{
					all.AddRange(go.components.Where(c => t.IsInstanceOfType(c)));
				}
			}
			return all.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true, keep, isAsset;
		internal Transform _transform;
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when a tag that
		/// is not defined in its tag list is assigned.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// The layer takes any int here, with no check; Unity rejects a layer outside 0 to 31.
		/// </summary>
		public int layer;

		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			isAsset = Engine.BuildingAsset;
			_transform = new Transform();
			_transform.go = this;
			components.Add(_transform);
			if (!isAsset)
			{
				Engine.AddRoot(this);
			}
			foreach (Type t in types)
			{
				AddComponent(t);
			}
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return !destroyed && active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (active == value)
			{
				return;
			}
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy)
			{
				Engine.ActivationChanged(this, !was);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type t)
		{
			// RequireComponent attributes on t are not read here, so no required components are
			// added first as Unity does.
			Component c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type t)
		{
			return components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed);
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		}

		public Component[] GetComponents(Type t)
		{
			return components.Where(c => t.IsInstanceOfType(c) && !c.destroyed).ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public Component GetComponentInChildren(Type t)
		{
			return GetComponentsInChildren(t, false).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		public Component[] GetComponentsInChildren(Type t, bool includeInactive)
		{
			var list = new List<Component>();
			Collect(this, t, includeInactive, list);
			return list.ToArray();
		}

		static void Collect(GameObject go, Type t, bool inactive, List<Component> list)
		{
			if (!inactive && !go.active)
			{
				return;
			}
			list.AddRange(go.GetComponents(t));
			foreach (Transform c in go.transform.children.ToArray())
			{
				Collect(c.gameObject, t, inactive, list);
			}
		}

		public void SendMessage(string method)
		{
			SendMessage(method, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string method, object value)
		{
			SendMessage(method, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string method, SendMessageOptions options)
		{
			SendMessage(method, null, options);
		}

		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			if (!Deliver(this, method, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + method + ": no script on " + name + " takes it");
			}
		}

		public void SendMessageUpwards(string method)
		{
			SendMessageUpwards(method, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string method, object value)
		{
			SendMessageUpwards(method, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string method, SendMessageOptions options)
		{
			SendMessageUpwards(method, null, options);
		}

		public void SendMessageUpwards(string method, object value, SendMessageOptions options)
		{
			bool any = false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				any |= Deliver(t.gameObject, method, value);
			}
			if (!any && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessageUpwards " + method + ": no script on " + name + " or above takes it");
			}
		}

		/// <summary>Calls the named method on each active MonoBehaviour of go; true when one had it.</summary>
		internal static bool Deliver(GameObject go, string method, object value)
		{
			if (!go.activeInHierarchy)
			{
				return false;
			}
			bool any = false;
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b == null || c.destroyed || !b.enabled)
				{
					continue;
				}
				MethodInfo m = Engine.FindMethod(c.GetType(), method);
				if (m == null)
				{
					continue;
				}
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length > 1)
				{
					continue;
				}
				object result = null;
				Engine.Guard(() => result = m.Invoke(c, ps.Length == 0 ? null : new object[] { value }));
				if (result is IEnumerator && c is MonoBehaviour)
				{
					((MonoBehaviour)c).StartCoroutine((IEnumerator)result);
				}
				any = true;
			}
			return any;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.AllObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (name.Contains("/") ? go.transform.Path().EndsWith(name.TrimStart('/')) && (!name.StartsWith("/") || go.transform.parent == null || go.transform.Path() == name.TrimStart('/')) : go.name == name)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array in this stub, unlike Unity, which
			// throws.
			return Engine.AllObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.transform; } }

		public override string name
		{
			get { return go == null ? base.name : go.name; }
			set
			{
				if (go != null)
				{
					go.name = value;
				}
			}
		}

		public string tag
		{
			get { return go.tag; }
			set { go.tag = value; }
		}

		public T GetComponent<T>()
		{
			return go.GetComponent<T>();
		}

		public Component GetComponent(Type t)
		{
			return go.GetComponent(t);
		}

		public T[] GetComponents<T>()
		{
			return go.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return go.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return go.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return go.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return go.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type t, bool includeInactive)
		{
			return go.GetComponentsInChildren(t, includeInactive);
		}

		public void SendMessage(string m)
		{
			go.SendMessage(m);
		}

		public void SendMessage(string m, object v)
		{
			go.SendMessage(m, v);
		}

		public void SendMessage(string m, object v, SendMessageOptions o)
		{
			go.SendMessage(m, v, o);
		}

		public void SendMessage(string m, SendMessageOptions o)
		{
			go.SendMessage(m, o);
		}

		public void SendMessageUpwards(string m)
		{
			go.SendMessageUpwards(m);
		}

		public void SendMessageUpwards(string m, object v)
		{
			go.SendMessageUpwards(m, v);
		}

		public void SendMessageUpwards(string m, object v, SendMessageOptions o)
		{
			go.SendMessageUpwards(m, v, o);
		}

		public void SendMessageUpwards(string m, SendMessageOptions o)
		{
			go.SendMessageUpwards(m, o);
		}
	}

	public class Behaviour : Component
	{
		bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
				{
					return;
				}
				_enabled = value;
				if (go != null && go.activeInHierarchy && awoken)
				{
					Engine.Call(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled { get { return _enabled && go != null && go.activeInHierarchy; } }
		internal bool awoken, started;
	}

	public class Coroutine : YieldInstruction
	{
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal object waitingOn;
		internal float resumeAt;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> coroutines = new List<Coroutine>();
		internal List<KeyValuePair<string, float>> invokes = new List<KeyValuePair<string, float>>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public Coroutine StartCoroutine(string method)
		{
			// When no method has that name, FindMethod's null leads to a NullReferenceException
			// here; Unity instead logs an error that the coroutine couldn't be started.
			return StartCoroutine((IEnumerator)Engine.FindMethod(GetType(), method).Invoke(this, null));
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines)
			{
				c.done = true;
			}
			coroutines.Clear();
		}

		public void Invoke(string method, float time)
		{
			invokes.Add(new KeyValuePair<string, float>(method, Time.time + time));
		}
	}
}
