// Stand-in for the Unity player's frame loop (UnityEngine): component lifecycle (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, Instantiate, Destroy, scene loading and
// the queue that hands work from other threads (HTTP) to the next frame. The example and tests drive it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameTime = 1f / 30f;
		static List<GameObject> _roots = new List<GameObject>();
		static ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
		static List<KeyValuePair<Object, float>> _toDestroy = new List<KeyValuePair<Object, float>>();
		static Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
		static string _pendingLevel;
		static bool _pendingAdditive;
		static Dictionary<Tuple<Type, string>, MethodInfo> _methods = new Dictionary<Tuple<Type, string>, MethodInfo>();
		internal static bool BuildingAsset;
		public static int frameCount;
		/// <summary>Counts resets, so that an answer to a request of a game that was reset is dropped.</summary>
		public static int Generation;
		/// <summary>Exceptions that scripts threw and the engine logged, as Unity does.</summary>
		public static List<Exception> Exceptions = new List<Exception>();

		/// <summary>A setting: the environment variable, or the default that points at this machine.</summary>
		public static string Setting(string name, string defaultValue)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) ? defaultValue : v;
		}

		/// <summary>The checkout's root: the nearest folder above the program or the current folder holding Game.sln.</summary>
		public static string ProjectRoot
		{
			get
			{
				foreach (string start in new[] { Environment.CurrentDirectory, AppContext.BaseDirectory })
				{
					for (var d = new System.IO.DirectoryInfo(start); d != null; d = d.Parent)
					{
						if (System.IO.File.Exists(System.IO.Path.Combine(d.FullName, "Game.sln")))
						{
							return d.FullName;
						}
					}
				}
				return Environment.CurrentDirectory;
			}
		}

		/// <summary>Queues an action for the next frame; safe from any thread.</summary>
		public static void Post(Action a)
		{
			_posted.Enqueue(a);
		}

		/// <summary>Registers the builder of a scene that Application.LoadLevel loads.</summary>
		public static void RegisterScene(string name, Action build)
		{
			_scenes[name] = build;
		}

		internal static bool HasScene(string name)
		{
			return _scenes.ContainsKey(name);
		}

		internal static void LoadLevel(string name, bool additive)
		{
			_pendingLevel = name;
			_pendingAdditive = additive;
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
			{
				Step();
			}
		}

		/// <summary>Runs frames until the condition holds (true) or maxFrames pass (false), leaving time for I/O.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
				{
					return true;
				}
				Step();
				System.Threading.Thread.Sleep(1);
			}
			return condition();
		}

		/// <summary>Destroys every object, drops queued work and restarts the clock (between tests).</summary>
		public static void Reset()
		{
			foreach (GameObject go in _roots.ToArray())
			{
				DestroyNow(go);
			}
			_roots.Clear();
			_toDestroy.Clear();
			_pendingLevel = null;
			Action a;
			while (_posted.TryDequeue(out a))
			{
			}
			Time.time = 0;
			Time.timeScale = 1;
			frameCount = 0;
			Generation++;
		}

		public static void Step()
		{
			frameCount++;
			// Every frame lasts exactly FrameTime, so time and realtimeSinceStartup advance by
			// fixed steps, unlike Unity, where they follow the real clock and frame rate.
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.unscaledDeltaTime = FrameTime;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += FrameTime;
			Action a;
			while (_posted.TryDequeue(out a))
			{
				Guard(a);
			}

			// Each frame calls Start, Update, due Invokes, coroutines and LateUpdate on these
			// behaviours, with no FixedUpdate or OnGUI pass, unlike Unity's frame.
			List<Behaviour> live = AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Behaviour>().ToList();
			foreach (Behaviour b in live)
			{
				if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed)
				{
					b.started = true;
					Call(b, "Start");
				}
			}
			foreach (Behaviour b in live)
			{
				if (b.started && b.isActiveAndEnabled && !b.destroyed)
				{
					Call(b, "Update");
				}
			}
			foreach (MonoBehaviour m in live.OfType<MonoBehaviour>())
			{
				if (m.destroyed || !m.isActiveAndEnabled)
				{
					continue;
				}
				foreach (var inv in m.invokes.Where(i => i.Value <= Time.time).ToArray())
				{
					m.invokes.Remove(inv);
					Call(m, inv.Key);
				}
				foreach (Coroutine c in m.coroutines.ToArray())
				{
					if (!c.done && Ready(c))
					{
						Advance(c);
					}
				}
			}
			foreach (Behaviour b in live)
			{
				if (b.started && b.isActiveAndEnabled && !b.destroyed)
				{
					Call(b, "LateUpdate");
				}
			}

			foreach (var d in _toDestroy.Where(d => d.Value <= Time.time).ToArray())
			{
				_toDestroy.Remove(d);
				DestroyNow(d.Key);
			}
			if (_pendingLevel != null)
			{
				string level = _pendingLevel;
				_pendingLevel = null;
				if (!_pendingAdditive)
				{
					foreach (GameObject go in _roots.ToArray())
					{
						if (!go.keep)
						{
							DestroyNow(go);
						}
					}
				}
				Application.loadedLevelName = level;
				Action build;
				if (_scenes.TryGetValue(level, out build))
				{
					Guard(build);
				}
				else
				{
					Debug.LogError("Scene '" + level + "' is not registered");
				}
			}
		}

		/// <summary>Sends a message to every active MonoBehaviour, as the player does with OnApplicationPause.</summary>
		public static void SendToAll(string method, object value)
		{
			foreach (GameObject go in AllObjects().ToArray())
			{
				GameObject.Deliver(go, method, value);
			}
		}

		internal static void Guard(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null)
				{
					e = e.InnerException;
				}
				Exceptions.Add(e);
				Debug.LogException(e);
			}
		}

		internal static IEnumerable<GameObject> AllObjects()
		{
			var stack = new Stack<GameObject>(Enumerable.Reverse(_roots));
			while (stack.Count > 0)
			{
				GameObject go = stack.Pop();
				yield return go;
				for (int i = go.transform.children.Count - 1; i >= 0; i--)
				{
					stack.Push(go.transform.children[i].gameObject);
				}
			}
		}

		internal static void AddRoot(GameObject go)
		{
			if (!go.isAsset && !_roots.Contains(go))
			{
				_roots.Add(go);
			}
		}

		internal static void RemoveRoot(GameObject go)
		{
			_roots.Remove(go);
		}

		internal static MethodInfo FindMethod(Type t, string name)
		{
			var key = Tuple.Create(t, name);
			MethodInfo m;
			if (_methods.TryGetValue(key, out m))
			{
				return m;
			}
			for (Type x = t; m == null && x != null && x != typeof(MonoBehaviour) && x != typeof(Behaviour); x = x.BaseType)
			{
				m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(i => i.Name == name && i.GetParameters().Length <= 1);
			}
			return _methods[key] = m;
		}

		internal static void Call(Component c, string method)
		{
			MethodInfo m = FindMethod(c.GetType(), method);
			if (m == null || m.GetParameters().Length > 0)
			{
				return;
			}
			Guard(() =>
			{
				object r = m.Invoke(c, null);
				// Any parameterless message that returns an IEnumerator, Awake and Update
				// included, is run as a coroutine here; Unity does this only for Start and certain
				// event messages.
				if (r is IEnumerator && c is MonoBehaviour)
				{
					((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
				}
			});
		}

		internal static void ComponentAdded(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null || c.go.isAsset || !c.go.activeInHierarchy)
			{
				return;
			}
			b.awoken = true;
			Call(b, "Awake");
			if (b.enabled && !b.destroyed)
			{
				Call(b, "OnEnable");
			}
		}

		/// <summary>Runs Awake/OnEnable or OnDisable down the part of the hierarchy whose activity changed.</summary>
		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			if (go.isAsset)
			{
				return;
			}
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b == null || b.destroyed)
				{
					continue;
				}
				if (nowActive)
				{
					if (!b.awoken)
					{
						b.awoken = true;
						Call(b, "Awake");
					}
					if (b.enabled && go.activeInHierarchy)
					{
						Call(b, "OnEnable");
					}
				}
				else
				{
					if (b.awoken && b.enabled)
					{
						Call(b, "OnDisable");
					}
					if (b is MonoBehaviour)
					{
						((MonoBehaviour)b).StopAllCoroutines();
					}
				}
			}
			foreach (Transform t in go.transform.children.ToArray())
			{
				if (t.gameObject.active)
				{
					ActivationChanged(t.gameObject, nowActive);
				}
			}
		}

		internal static void Destroy(Object o, float t)
		{
			if (o == null)
			{
				return;
			}
			_toDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + t));
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null)
			{
				return;
			}
			Component comp = o as Component;
			if (comp != null)
			{
				if (comp is Transform)
				{
					DestroyNow(comp.gameObject);
					return;
				}
				Behaviour b = comp as Behaviour;
				if (b != null && b.awoken && comp.go.activeInHierarchy)
				{
					if (b.enabled)
					{
						Call(b, "OnDisable");
					}
					Call(b, "OnDestroy");
				}
				if (comp is MonoBehaviour)
				{
					((MonoBehaviour)comp).StopAllCoroutines();
				}
				comp.destroyed = true;
				comp.go.components.Remove(comp);
				return;
			}
			GameObject go = o as GameObject;
			if (go == null)
			{
				o.destroyed = true;
				return;
			}
			bool active = go.activeInHierarchy;
			if (active)
			{
				ActivationChanged(go, false);
			}
			DestroyTree(go);
			if (go.transform.parent != null)
			{
				go.transform.parent.children.Remove(go.transform);
			}
			else
			{
				_roots.Remove(go);
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform t in go.transform.children.ToArray())
			{
				DestroyTree(t.gameObject);
			}
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null && b.awoken && !b.destroyed)
				{
					Call(b, "OnDestroy");
				}
				if (c is MonoBehaviour)
				{
					((MonoBehaviour)c).StopAllCoroutines();
				}
				c.destroyed = true;
			}
			go.destroyed = true;
		}

		// Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				return null;
			}
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("StartCoroutine: " + owner.name + " is inactive, so the coroutine does not run");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			owner.coroutines.Add(c);
			Advance(c);
			return c;
		}

		static bool Ready(Coroutine c)
		{
			object w = c.waitingOn;
			if (c.resumeAt > frameCount - 1 && w == null)
			{
				return false;
			}
			if (w is WaitForSeconds)
			{
				return Time.time >= ((WaitForSeconds)w).until;
			}
			if (w is Coroutine)
			{
				return ((Coroutine)w).done;
			}
			if (w is CustomYieldInstruction)
			{
				return !((CustomYieldInstruction)w).keepWaiting;
			}
			if (w is AsyncOperation)
			{
				return ((AsyncOperation)w).isDone;
			}
			return true;
		}

		static void Advance(Coroutine c)
		{
			while (c.stack.Count > 0 && !c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved = false;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Exceptions.Add(e);
					Debug.LogException(e);
					c.stack.Clear();
					break;
				}
				if (c.done)
				{
					return;
				}
				if (!moved)
				{
					c.stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					c.stack.Push((IEnumerator)y);
					continue;
				}
				if (y is WaitForSeconds)
				{
					((WaitForSeconds)y).until = Time.time + ((WaitForSeconds)y).seconds;
				}
				c.waitingOn = y;
				c.resumeAt = frameCount;
				return;
			}
			c.done = true;
			c.owner.coroutines.Remove(c);
		}

		// Instantiate
		internal static Object Clone(Object original, Transform parent)
		{
			if (original == null)
			{
				throw new ArgumentException("Instantiate: there is no object to copy");
			}
			Component comp = original as Component;
			GameObject source = comp != null ? comp.gameObject : (GameObject)original;
			var map = new Dictionary<Object, Object>();
			bool wasBuilding = BuildingAsset;
			BuildingAsset = true;
			GameObject copy = CloneTree(source, map);
			BuildingAsset = wasBuilding;
			copy.name = source.name + "(Clone)";
			foreach (var pair in map)
			{
				if (pair.Key is Component)
				{
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
				}
			}
			if (!wasBuilding)
			{
				foreach (GameObject g in copy.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject))
				{
					g.isAsset = false;
				}
				if (parent != null)
				{
					copy.transform.parent = parent;
					copy.transform.localPosition = source.transform.localPosition;
					copy.transform.localRotation = source.transform.localRotation;
					copy.transform.localScale = source.transform.localScale;
				}
				else
				{
					AddRoot(copy);
				}
				if (copy.activeInHierarchy)
				{
					ActivationChanged(copy, true);
				}
			}
			else if (parent != null)
			{
				copy.transform.SetParent(parent, false);
			}
			return comp != null ? map[comp] : copy;
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.active = source.active;
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
				{
					continue;
				}
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = copy;
				copy.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		/// <summary>Copies what Unity serialises: public fields and [SerializeField] ones; references inside the clone are remapped.</summary>
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour)
			{
				((Behaviour)to).enabled = ((Behaviour)from).enabled;
			}
			for (Type t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
					{
						continue;
					}
					if (typeof(Delegate).IsAssignableFrom(f.FieldType))
					{
						continue;
					}
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object;
			if (o != null)
			{
				Object m;
				return map.TryGetValue(o, out m) ? m : o;
			}
			Array arr = v as Array;
			if (arr != null)
			{
				Array n = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++)
				{
					n.SetValue(Remap(arr.GetValue(i), map), i);
				}
				return n;
			}
			IList list = v as IList;
			if (list != null && v.GetType().IsGenericType)
			{
				IList n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in list)
				{
					n.Add(Remap(e, map));
				}
				return n;
			}
			// Any other reference, such as an instance of a plain serializable class, is shared by
			// the original and the clone, whereas Unity's Instantiate gives the clone its own copy
			// of serialized class instances.
			return v;
		}
	}
}
