// Stand-in for Unity's asset bundles: AssetBundle, AssetBundleManifest, Hash128, Caching and the
// async load requests. A bundle is a plain text file, one entry a line (blank and '#' lines skipped):
//   bundle NAME                  first line: the bundle's name
//   clip NAME LENGTH_SECONDS     a silent AudioClip of that length (seconds, invariant culture)
//   bundle NAME HASH             a manifest bundle's entry: a bundle and its Hash128 (32 hex digits);
//                                a bundle with such lines holds an AssetBundleManifest "AssetBundleManifest"
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly List<Object> assets = new List<Object>();

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			AssetBundle bundle = Parse(File.ReadAllLines(path));
			if (bundle == null)
				Debug.LogError("Unable to read header from archive file: " + path);
			return bundle;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			return new AssetBundleCreateRequest { load = () => LoadFromFile(path) };
		}

		// True when the text starts with a bundle header; safe to call off the main thread.
		internal static bool IsBundleText(string[] lines)
		{
			string[] first = Tokens(lines.FirstOrDefault(l => Tokens(l).Length > 0 && !l.TrimStart().StartsWith("#")) ?? "");
			return first.Length == 2 && first[0] == "bundle";
		}

		internal static AssetBundle Parse(string[] lines)
		{
			if (!IsBundleText(lines))
				return null;
			AssetBundle bundle = new AssetBundle();
			AssetBundleManifest manifest = null;
			foreach (string line in lines)
			{
				string[] t = Tokens(line);
				if (t.Length == 0 || t[0].StartsWith("#"))
					continue;
				float seconds;
				if (t[0] == "bundle" && t.Length == 2)
					bundle.name = t[1];
				else if (t[0] == "bundle" && t.Length == 3)
				{
					if (manifest == null)
						bundle.assets.Add(manifest = new AssetBundleManifest { name = "AssetBundleManifest" });
					manifest.hashes[t[1]] = Hash128.Parse(t[2]);
				}
				else if (t[0] == "clip" && t.Length >= 3 && float.TryParse(t[t.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
				{
					string clipName = string.Join(" ", t, 1, t.Length - 2);
					bundle.assets.Add(AudioClip.Create(clipName, (int)Math.Round(seconds * 44100), 1, 44100, false));
				}
				else
					Debug.LogWarning("AssetBundle " + bundle.name + ": unknown line '" + line + "'");
			}
			return bundle;
		}

		static string[] Tokens(string line)
		{
			return line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		}

		// Names match case-insensitively, as Unity's asset names do.
		public T LoadAsset<T>(string name) where T : Object
		{
			return assets.OfType<T>().FirstOrDefault(a => a && string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
		}

		public T[] LoadAllAssets<T>() where T : Object
		{
			return assets.OfType<T>().Where(a => a).ToArray();
		}

		public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object
		{
			return new AssetBundleRequest { load = () => this ? LoadAllAssets<T>() : new Object[0] };
		}

		// The bundle itself is destroyed; with true the assets loaded from it are destroyed too.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object asset in assets)
					DestroyImmediate(asset);
			assets.Clear();
			DestroyImmediate(this);
		}
	}

	// The async requests do their load on the first frame after they were made (the core ticks them).
	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal Func<AssetBundle> load;
		public AssetBundle assetBundle { get; private set; }

		internal override void Tick()
		{
			assetBundle = load();
			SetDone();
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Func<Object[]> load;
		public Object[] allAssets { get; private set; }

		internal override void Tick()
		{
			allAssets = load();
			SetDone();
		}
	}

	public class AssetBundleManifest : Object
	{
		internal readonly Dictionary<string, Hash128> hashes = new Dictionary<string, Hash128>();

		public string[] GetAllAssetBundles()
		{
			return hashes.Keys.ToArray();
		}

		// An unknown name gives the empty (invalid) hash, as in Unity.
		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			Hash128 hash;
			hashes.TryGetValue(assetBundleName ?? "", out hash);
			return hash;
		}
	}

	public struct Hash128 : IEquatable<Hash128>
	{
		readonly uint u0, u1, u2, u3;

		public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
		{
			u0 = u32_0; u1 = u32_1; u2 = u32_2; u3 = u32_3;
		}

		public bool isValid { get { return (u0 | u1 | u2 | u3) != 0; } }

		// 32 hex digits; anything else gives the empty hash.
		public static Hash128 Parse(string hashString)
		{
			uint[] u = new uint[4];
			if (hashString == null || hashString.Length != 32)
				return new Hash128();
			for (int i = 0; i < 4; i++)
				if (!uint.TryParse(hashString.Substring(i * 8, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out u[i]))
					return new Hash128();
			return new Hash128(u[0], u[1], u[2], u[3]);
		}

		public override string ToString()
		{
			return u0.ToString("x8") + u1.ToString("x8") + u2.ToString("x8") + u3.ToString("x8");
		}

		public bool Equals(Hash128 other)
		{
			return u0 == other.u0 && u1 == other.u1 && u2 == other.u2 && u3 == other.u3;
		}

		public override bool Equals(object obj)
		{
			return obj is Hash128 && Equals((Hash128)obj);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(u0, u1, u2, u3);
		}
	}

	// Downloaded bundles are kept as files CachePath/NAME/HASH, NAME being the file name of the url.
	public static class Caching
	{
		static string cachePath;

		static Caching()
		{
			Host.OnReset += () => cachePath = null;
		}

		public static string CachePath
		{
			get { return cachePath ?? Path.Combine(Application.persistentDataPath, "Cache"); }
			set { cachePath = value; }
		}

		internal static string FileFor(string urlOrName, Hash128 hash)
		{
			return Path.Combine(CachePath, Path.GetFileName(urlOrName), hash.ToString());
		}

		public static bool IsVersionCached(string url, Hash128 hash)
		{
			return File.Exists(FileFor(url, hash));
		}

		public static bool ClearAllCachedVersions(string assetBundleName)
		{
			string dir = Path.Combine(CachePath, assetBundleName);
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
			return true;
		}

		public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
		{
			string dir = Path.Combine(CachePath, assetBundleName);
			if (Directory.Exists(dir))
				foreach (string file in Directory.GetFiles(dir))
					if (Path.GetFileName(file) != hash.ToString())
						File.Delete(file);
			return true;
		}
	}
}
