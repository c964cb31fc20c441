// Stand-in for Unity's AssetBundle and AssetBundleRequest. A bundle file here is a zip of the bundle
// folder's files; an asset is found by its file name without extension, case-insensitive, and made
// as Resources makes it from a file (a `*.view` file is a view, a text file a TextAsset); art asked
// for by type that the bundle lacks is a blank placeholder, a missing view or text is null.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		private Dictionary<string, KeyValuePair<string, byte[]>> _files;	// lower-case name -> (file name, content)
		private Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		/// <summary>Opens a bundle file's bytes; null when they are not a bundle.</summary>
		internal static AssetBundle FromBytes(byte[] data, string name)
		{
			try
			{
				AssetBundle bundle = new AssetBundle();
				bundle.name = name;
				bundle._files = new Dictionary<string, KeyValuePair<string, byte[]>>();
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						if (entry.Name.Length == 0)
						{
							continue;
						}
						MemoryStream content = new MemoryStream();
						using (Stream s = entry.Open())
						{
							s.CopyTo(content);
						}
						bundle._files[Path.GetFileNameWithoutExtension(entry.Name).ToLowerInvariant()] = new KeyValuePair<string, byte[]>(entry.Name, content.ToArray());
					}
				}
				return bundle;
			}
			catch (InvalidDataException)
			{
				return null;
			}
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			return new AssetBundleRequest(Load(name, type));
		}

		public AssetBundleRequest LoadAllAssetsAsync()
		{
			Object first = null;
			if (_files != null)
			{
				foreach (KeyValuePair<string, byte[]> file in _files.Values)
				{
					Object asset = Load(Path.GetFileNameWithoutExtension(file.Key), null);
					if (first == null)
					{
						first = asset;
					}
				}
			}
			return new AssetBundleRequest(first);
		}

		/// <summary>After Unload the bundle gives no more assets; the ones already loaded stay.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			_files = null;
			_loaded.Clear();
		}

		private Object Load(string name, Type type)
		{
			if (_files == null || name == null)
			{
				return null;
			}
			string key = name.ToLowerInvariant();
			Object asset;
			if (_loaded.TryGetValue(key, out asset) && (type == null || type.IsInstanceOfType(asset)))
			{
				return asset;
			}

			KeyValuePair<string, byte[]> file;
			asset = _files.TryGetValue(key, out file) ? Resources.FromFile(file.Key, file.Value, type ?? typeof(Object)) : null;
			if (asset != null && type != null && !type.IsInstanceOfType(asset))
			{
				asset = null;
			}
			if (asset == null && type != null)
			{
				asset = Resources.Placeholder(name, type);	// blank art; null for a view or text
			}
			if (asset == null)
			{
				return null;
			}
			asset.name = name;
			_loaded[key] = asset;
			return asset;
		}
	}

	/// <summary>A finished asset load; `yield return` on it goes on at once.</summary>
	public class AssetBundleRequest : CustomYieldInstruction
	{
		public Object asset { get; private set; }

		internal AssetBundleRequest(Object asset)
		{
			this.asset = asset;
		}

		public override bool keepWaiting
		{
			get { return false; }
		}
	}
}
