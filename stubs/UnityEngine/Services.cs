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
		public static void LogWarning(object message) => Log(message);
		public static void LogError(object message) => Log(message);
		public static void LogException(Exception e) => Engine.logException(e);
	}

	public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer, Android, IPhonePlayer }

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
		public static string dataPath => AppContext.BaseDirectory;
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isMobilePlatform => false;
		public static void Quit() => Engine.QuitRequested = true;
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
		public static void SetString(string key, string value) { var p = read(); p[key] = value.Replace("\n", " "); write(p); }
		public static int GetInt(string key, int defaultValue = 0) => int.TryParse(GetString(key, null), out int v) ? v : defaultValue;
		public static void SetInt(string key, int value) => SetString(key, value.ToString());
		public static bool HasKey(string key) => read().ContainsKey(key);
		public static void DeleteKey(string key) { var p = read(); p.Remove(key); write(p); }
		public static void Save() { }
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() => width + " x " + height;
	}

	public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

	public static class Screen
	{
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		public static bool fullScreen { get; set; }
		public static float dpi => 96;
		public static Resolution[] resolutions => new[] { new Resolution { width = 1024, height = 768, refreshRate = 60 }, new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width; Screen.height = height; fullScreen = fullscreen;
		}
	}

	public class Display
	{
		public static Display main { get; } = new Display();
		public int systemWidth => 1920;
		public int systemHeight => 1080;
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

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

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	/// <summary>The user's input, set by the stand-in player before each frame.</summary>
	public static class Input
	{
		public static Vector3 mousePosition { get; set; }
		public static bool[] MouseButtons { get; } = new bool[3];
		public static float ScrollWheel { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount => touches.Length;
		public static bool touchSupported => SystemInfo.deviceType == DeviceType.Handheld;
		public static bool GetMouseButton(int button) => MouseButtons[button];
		public static Touch GetTouch(int index) => touches[index];
		public static float GetAxis(string axis) => axis == "Mouse ScrollWheel" ? ScrollWheel : 0;
	}

	/// <summary>A blocking HTTP GET, so that it is done as soon as it is made.</summary>
	public class WWW : IDisposable
	{
		private static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

		public WWW(string url)
		{
			this.url = url;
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

		public string url { get; }
		public byte[] bytes { get; }
		public string error { get; }
		public bool isDone => true;
		public float progress => 1;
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
		public void Dispose() { }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		public static void LoadScene(string name) => Engine.requestScene(name);
		public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };
	}
}
