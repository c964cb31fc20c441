// Stand-in for Unity's prefab files: builds a view (*.view text) into an inactive template GameObject
// that Instantiate clones, as the editor's serialised prefabs are.
//
// Format, a line an object, two spaces of indent a level of the hierarchy, '#' starts a comment:
//   Name : Component Component{field=value; field=value}
//   -Name            a leading '-' makes the object inactive
// Values: @path (an object of the view, by names joined with '/'; '@' alone is the root; a Component field
// takes that object's component of the field's type), [a, b] (array or list), "text" or bare text,
// numbers, true/false, enum names, (x, y, z) vectors and (r, g, b, a) colours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class View
	{
		public static GameObject Build(string name, string text)
		{
			bool was = Engine.BuildingAsset;
			Engine.BuildingAsset = true;
			try
			{
				var stack = new List<GameObject>();
				var fields = new List<Tuple<Component, string>>();
				GameObject root = null;
				foreach (string raw in text.Split('\n'))
				{
					string line = raw.TrimEnd('\r');
					if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
					{
						continue;
					}
					int depth = (line.Length - line.TrimStart(' ').Length) / 2;
					line = line.Trim();
					bool inactive = line.StartsWith("-");
					if (inactive)
					{
						line = line.Substring(1);
					}
					int colon = line.IndexOf(" :");
					string objName = (colon < 0 ? line : line.Substring(0, colon)).Trim();
					GameObject go = new GameObject(objName);
					go.active = !inactive;
					if (depth == 0)
					{
						root = go;
					}
					else
					{
						go.transform.SetParent(stack[depth - 1].transform, false);
					}
					if (stack.Count > depth)
					{
						stack.RemoveRange(depth, stack.Count - depth);
					}
					stack.Add(go);
					if (colon >= 0)
					{
						foreach (var comp in Components(line.Substring(colon + 2)))
						{
							Type t = FindType(comp.Item1);
							if (t == null)
							{
								throw new Exception("View " + name + ": no component type " + comp.Item1);
							}
							Component c = t == typeof(Transform) ? go.transform : go.AddComponent(t);
							if (comp.Item2 != null)
							{
								fields.Add(Tuple.Create(c, comp.Item2));
							}
						}
					}
				}
				if (root == null)
				{
					return null;
				}
				root.name = name;
				foreach (var f in fields)
				{
					foreach (string assign in Split(f.Item2, ';'))
					{
						int eq = assign.IndexOf('=');
						if (eq > 0)
						{
							Set(f.Item1, assign.Substring(0, eq).Trim(), assign.Substring(eq + 1).Trim(), root);
						}
					}
				}
				return root;
			}
			finally
			{
				Engine.BuildingAsset = was;
			}
		}

		static IEnumerable<Tuple<string, string>> Components(string s)
		{
			int i = 0;
			while (i < s.Length)
			{
				while (i < s.Length && char.IsWhiteSpace(s[i]))
				{
					i++;
				}
				int start = i;
				while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '{')
				{
					i++;
				}
				string type = s.Substring(start, i - start);
				string body = null;
				if (i < s.Length && s[i] == '{')
				{
					int depth = 0, b = i;
					for (; i < s.Length; i++)
					{
						if (s[i] == '{')
						{
							depth++;
						}
						else if (s[i] == '}' && --depth == 0)
						{
							break;
						}
					}
					body = s.Substring(b + 1, i - b - 1);
					i++;
				}
				if (type.Length > 0)
				{
					yield return Tuple.Create(type, body);
				}
			}
		}

		static List<string> Split(string s, char sep)
		{
			var parts = new List<string>();
			int depth = 0, start = 0;
			bool quoted = false;
			for (int i = 0; i < s.Length; i++)
			{
				char ch = s[i];
				if (ch == '"')
				{
					quoted = !quoted;
				}
				else if (!quoted && (ch == '[' || ch == '('))
				{
					depth++;
				}
				else if (!quoted && (ch == ']' || ch == ')'))
				{
					depth--;
				}
				else if (!quoted && depth == 0 && ch == sep)
				{
					parts.Add(s.Substring(start, i - start).Trim());
					start = i + 1;
				}
			}
			parts.Add(s.Substring(start).Trim());
			return parts.Where(p => p.Length > 0).ToList();
		}

		static Dictionary<string, Type> _types;

		internal static Type FindType(string name)
		{
			if (_types == null)
			{
				_types = new Dictionary<string, Type>();
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] ts;
					try
					{
						ts = a.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						ts = e.Types.Where(x => x != null).ToArray();
					}
					foreach (Type t in ts)
					{
						if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
						{
							_types[t.Name] = t;
						}
					}
				}
			}
			Type r;
			return _types.TryGetValue(name, out r) ? r : null;
		}

		static void Set(Component c, string member, string value, GameObject root)
		{
			for (Type t = c.GetType(); t != null; t = t.BaseType)
			{
				BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				FieldInfo f = t.GetField(member, flags);
				if (f != null)
				{
					f.SetValue(c, Convert(value, f.FieldType, root));
					return;
				}
				PropertyInfo p = t.GetProperty(member, flags);
				if (p != null && p.CanWrite)
				{
					p.SetValue(c, Convert(value, p.PropertyType, root));
					return;
				}
			}
			throw new Exception("View " + root.name + ": " + c.GetType().Name + " has no member " + member);
		}

		static object Convert(string v, Type type, GameObject root)
		{
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type e = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				List<string> items = Split(v.Trim().TrimStart('[').TrimEnd(']'), ',');
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
				foreach (string i in items)
				{
					list.Add(Convert(i, e, root));
				}
				if (!type.IsArray)
				{
					return list;
				}
				Array arr = Array.CreateInstance(e, list.Count);
				list.CopyTo(arr, 0);
				return arr;
			}
			if (v.StartsWith("@"))
			{
				Transform t = v.Length == 1 ? root.transform : root.transform.Find(v.Substring(1));
				if (t == null)
				{
					throw new Exception("View " + root.name + ": no object " + v);
				}
				if (type == typeof(GameObject) || type == typeof(Object))
				{
					return t.gameObject;
				}
				return t.gameObject.GetComponent(type);
			}
			if (v.StartsWith("\"") && v.EndsWith("\"") && v.Length >= 2)
			{
				v = v.Substring(1, v.Length - 2);
			}
			if (type == typeof(string))
			{
				return v;
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, v);
			}
			if (type == typeof(bool))
			{
				return bool.Parse(v);
			}
			if (type == typeof(Vector3) || type == typeof(Vector2) || type == typeof(Color) || type == typeof(Quaternion))
			{
				float[] n = v.Trim('(', ')').Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
				if (type == typeof(Color))
				{
					return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
				}
				if (type == typeof(Vector2))
				{
					return new Vector2(n[0], n[1]);
				}
				if (type == typeof(Quaternion))
				{
					// A Quaternion value is read as Euler angles in degrees, unlike Unity's
					// serialised prefabs, which store a rotation's x, y, z and w.
					return Quaternion.Euler(n[0], n[1], n[2]);
				}
				return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0);
			}
			return System.Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
		}
	}
}
