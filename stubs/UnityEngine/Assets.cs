// Stand-in for the Unity engine's assets: Resources.Load reading files under the Resources folder
// beside the program, TextAsset, Sprite, Texture2D (StbImageSharp/StbImageWriteSharp), Material,
// Mesh, AudioClip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		/// <summary>UNITY_RESOURCES may name another folder.</summary>
		public static string Folder => Environment.GetEnvironmentVariable("UNITY_RESOURCES") ?? Path.Combine(AppContext.BaseDirectory, "Resources");
		private static readonly Dictionary<(string, Type), Object> sCache = new Dictionary<(string, Type), Object>();
		/// <summary>
		/// Only files with these endings are found, tried in this order until one yields an asset
		/// of the asked type, whereas Unity finds any imported asset at the path.
		/// </summary>
		private static readonly string[] sExtensions = { ".prefab", ".xml", ".txt", ".png", ".jpg", ".wav", ".mat" };

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));

		public static Object Load(string path, Type type)
		{
			if (sCache.TryGetValue((path, type), out var cached)) return cached;
			Object asset = null;
			foreach (var ext in sExtensions)
			{
				string file = Path.Combine(Folder, path + ext);
				if (!File.Exists(file)) continue;
				asset = read(file, ext, type);
				if (asset != null) break;
			}
			return sCache[(path, type)] = asset;
		}

		private static Object read(string file, string ext, Type type)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			Object asset;
			switch (ext)
			{
				case ".prefab": asset = Engine.buildView(name, File.ReadAllText(file)); break;
				case ".xml": case ".txt": asset = new TextAsset(File.ReadAllText(file)); break;
				case ".wav": asset = AudioClip.fromWav(File.ReadAllBytes(file)); break;
				// The file's contents are not read here and the material comes back blank, while
				// Unity loads a saved material's shader and properties.
				case ".mat": asset = new Material((Shader)null); break;
				default:
					var tex = new Texture2D(2, 2);
					tex.LoadImage(File.ReadAllBytes(file));
					tex.name = name;
					asset = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
					break;
			}
			asset.name = name;
			return type.IsInstanceOfType(asset) ? asset : null;
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

	public class Texture2D : Texture
	{
		private byte[] mPixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
		/// <summary>
		/// format and mipChain are ignored here and every pixel takes four bytes, where Unity sizes
		/// the pixels by the format.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width; this.height = height;
			mPixels = new byte[width * height * 4];
		}

		public bool LoadImage(byte[] data)
		{
			try
			{
				var image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				width = image.Width; height = image.Height; mPixels = image.Data;
				return true;
			}
			catch (Exception) { return false; }
		}

		public byte[] EncodeToPNG()
		{
			using var stream = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WritePng(mPixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			return stream.ToArray();
		}
	}

	public class Sprite : Object
	{
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		private const float PixelsPerUnit = 100;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
			new Sprite { rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture?.name ?? "" };

		/// <summary>In units: pixels / PixelsPerUnit, around the pivot.</summary>
		public Bounds bounds
		{
			get
			{
				var size = new Vector3(rect.width / PixelsPerUnit, rect.height / PixelsPerUnit, 0);
				var center = new Vector3((rect.width / 2 - pivot.x) / PixelsPerUnit, (rect.height / 2 - pivot.y) / PixelsPerUnit, 0);
				return new Bounds(center, size);
			}
		}
	}

	public class Shader : Object { }

	public class Material : Object
	{
		public Material(Shader shader) { }
		public Texture mainTexture { get; set; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		/// <summary>
		/// Does nothing here, unlike Unity, which computes normals from the triangles.
		/// </summary>
		public void RecalculateNormals() { }
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		/// <summary>Reads the length from a PCM WAV header.</summary>
		internal static AudioClip fromWav(byte[] data)
		{
			int channels = BitConverter.ToInt16(data, 22), rate = BitConverter.ToInt32(data, 24), bits = BitConverter.ToInt16(data, 34);
			int pos = 12, size = 0;
			while (pos + 8 <= data.Length)
			{
				size = BitConverter.ToInt32(data, pos + 4);
				if (data[pos] == 'd' && data[pos + 1] == 'a' && data[pos + 2] == 't' && data[pos + 3] == 'a') break;
				pos += 8 + size;
			}
			return new AudioClip { length = (float)size / (rate * channels * bits / 8) };
		}
	}
}
