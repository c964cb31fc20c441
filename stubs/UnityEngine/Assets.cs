// Stand-in for Unity's assets and Resources (UnityEngine): TextAsset, textures, sprites, audio clips and
// materials. Art that no file provides is a blank placeholder; a missing view or TextAsset is null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public byte[] bytes;
		public TextAsset() {}

		public TextAsset(string text)
		{
			bytes = System.Text.Encoding.UTF8.GetBytes(text);
		}

		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}

	public class Texture : Object
	{
		public int width = 1, height = 1;
	}

	/// <summary>A texture holds the bytes it was made from; it draws nothing.</summary>
	public class Texture2D : Texture
	{
		public byte[] data = new byte[0];

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public bool LoadImage(byte[] bytes)
		{
			data = bytes;
			return bytes != null && bytes.Length > 0;
		}

		public byte[] EncodeToPNG()
		{
			return data;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Bounds bounds;

		public static Sprite Create(Texture2D t, Rect r, Vector2 pivot)
		{
			return new Sprite { texture = t, rect = r, name = t == null ? "" : t.name };
		}

		public static Sprite Create(Texture2D t, Rect r, Vector2 pivot, float pixelsPerUnit)
		{
			return Create(t, r, pivot);
		}
	}

	public class AudioClip : Object {}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		public Material() {}

		public Material(Material m)
		{
			color = m.color;
			mainTexture = m.mainTexture;
		}

		public void SetFloat(string n, float f) {}

		public Color GetColor(string n)
		{
			return color;
		}
	}

	public static class Resources
	{
		static Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		/// <summary>GAME_RESOURCES: the folder of the views and text assets that Resources.Load reads.</summary>
		public static string Folder { get { return Engine.Setting("GAME_RESOURCES", Path.Combine(Engine.ProjectRoot, "Resources")); } }

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type type)
		{
			string key = path + "|" + type.Name;
			Object o;
			if (_loaded.TryGetValue(key, out o) && o != null)
			{
				return o;
			}
			string file = Directory.Exists(Path.GetDirectoryName(Path.Combine(Folder, path)))
				? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(Folder, path)), Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			o = file == null ? Placeholder(path, type) : FromFile(file, File.ReadAllBytes(file), type);
			if (o != null)
			{
				o.name = Path.GetFileName(path);
			}
			_loaded[key] = o;
			return o;
		}

		/// <summary>Makes the asset a file holds: a view becomes a GameObject, text a TextAsset, anything else art.</summary>
		public static Object FromFile(string name, byte[] bytes, Type type)
		{
			string ext = Path.GetExtension(name).ToLowerInvariant();
			if (ext == ".view")
			{
				return View.Build(Path.GetFileNameWithoutExtension(name), System.Text.Encoding.UTF8.GetString(bytes));
			}
			if (type == typeof(Texture2D) || type == typeof(Texture))
			{
				var t = new Texture2D(1, 1);
				t.LoadImage(bytes);
				return t;
			}
			if (type == typeof(Sprite))
			{
				return Sprite.Create(new Texture2D(1, 1) { data = bytes }, new Rect(0, 0, 1, 1), Vector2.zero);
			}
			if (type == typeof(AudioClip))
			{
				return new AudioClip();
			}
			if (type == typeof(GameObject))
			{
				return null;
			}
			return new TextAsset { bytes = bytes };
		}

		/// <summary>Blank art for a name that no file provides; null for a view or text.</summary>
		public static Object Placeholder(string name, Type type)
		{
			Object o = null;
			if (type == typeof(Texture2D) || type == typeof(Texture))
			{
				o = new Texture2D(1, 1);
			}
			else if (type == typeof(Sprite))
			{
				o = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
			}
			else if (type == typeof(AudioClip))
			{
				o = new AudioClip();
			}
			else if (type == typeof(Material))
			{
				o = new Material();
			}
			if (o != null)
			{
				o.name = Path.GetFileName(name);
			}
			return o;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}
	}
}
