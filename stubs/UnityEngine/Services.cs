// Stand-in for the Unity engine's services: Debug, Application, PlayerPrefs, Screen, Display,
// SystemInfo, Cursor, Caching, Input (set by the stand-in player), WWW (a real HTTP GET) and
// SceneManager. Settings come from environment variables:
// UNITY_PERSISTENT_DATA_PATH (the persistent data folder), UNITY_DEVICE=Handheld,
// UNITY_HOSTS (host=address:port pairs, comma separated, that WWW sends to instead).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Engine.print(message?.ToString() ?? "Null");
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "persistent");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static void Quit() => Engine.QuitRequested = true;
		/// <summary>
		/// Only prints the URL here. Unity opens it in the system's browser or handler.
		/// </summary>
		public static void OpenURL(string url) => Engine.print("open " + url);
	}

	/// <summary>Kept in the file playerprefs.txt under persistentDataPath, a key=value line each.</summary>
	public static class PlayerPrefs
	{
		private static string File => Path.Combine(Application.persistentDataPath, "playerprefs.txt");
		private static Dictionary<string, string> read() => System.IO.File.Exists(File)
			? System.IO.File.ReadAllLines(File).Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1))
			: new Dictionary<string, string>();
		private static void write(Dictionary<string, string> prefs) => System.IO.File.WriteAllLines(File, prefs.Select(p => p.Key + "=" + p.Value));

		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => read().TryGetValue(key, out var v) ? v : defaultValue;
		/// <summary>
		/// Line breaks become spaces so each entry stays on one line of the file, so a value read
		/// back can differ from the one given. Unity stores the string as is.
		/// </summary>
		public static void SetString(string key, string value) { var p = read(); p[key] = value.Replace("\n", " "); write(p); }
	}

	public struct Resolution
	{
		public int width, height;
		public override string ToString() => width + " x " + height;
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		public static Resolution[] resolutions => new[] { new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			// The new size shows at once and fullscreen is ignored. In Unity the switch happens
			// when the current frame ends.
			Screen.width = width; Screen.height = height;
		}
	}

	public class Display
	{
		public static Display main { get; } = new Display();
		public int systemWidth => 1920;
		public int systemHeight => 1080;
	}

	public enum DeviceType { Handheld, Desktop }

	public static class SystemInfo
	{
		public static DeviceType deviceType => Environment.GetEnvironmentVariable("UNITY_DEVICE") == "Handheld" ? DeviceType.Handheld : DeviceType.Desktop;
		public static string deviceUniqueIdentifier => Environment.MachineName;
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public static class Caching
	{
		public static bool ready => true;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>The user's input, set by the stand-in player before each frame.</summary>
	public static class Input
	{
		public static Vector3 mousePosition { get; set; }
		public static bool[] MouseButtons { get; } = new bool[3];
		public static float ScrollWheel { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static bool GetMouseButton(int button) => MouseButtons[button];
		public static float GetAxis(string axis) => axis == "Mouse ScrollWheel" ? ScrollWheel : 0;
	}

	/// <summary>A blocking HTTP GET, so that it is done as soon as it is made.</summary>
	public class WWW
	{
		private static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

		public WWW(string url)
		{
			try
			{
				var response = sClient.GetAsync(redirect(url)).GetAwaiter().GetResult();
				bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.Message;
				bytes = new byte[0];
			}
		}

		private static string redirect(string url)
		{
			var uri = new UriBuilder(url);
			foreach (var pair in (Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				var parts = pair.Split('=');
				if (parts[0] != uri.Host) continue;
				var address = parts[1].Split(':');
				uri.Host = address[0];
				if (address.Length > 1) uri.Port = int.Parse(address[1]);
			}
			return uri.Uri.ToString();
		}

		public byte[] bytes { get; }
		public string error { get; }
		public string text => System.Text.Encoding.UTF8.GetString(bytes);
		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				return tex;
			}
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string name) => Engine.requestScene(name);
	}
}
