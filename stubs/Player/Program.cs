// Stand-in for the Unity player: builds the scene asked for from scenes/<name>.txt (the views' line
// format, the first name of a path being a root object), steps frames, reads typed commands from
// standard input as the user's mouse, keyboard and touches, and prints what the user would see and hear.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	private static readonly bool sHandheld = SystemInfo.deviceType == DeviceType.Handheld;

	public static int Main()
	{
		// The game's scripts, which the views and scenes name.
		System.Reflection.Assembly.Load("Game");
		Engine.SceneBuilder = buildScene;
		SceneManager.LoadScene("init");
		frame();
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string typed = line.TrimStart();
			line = line.Trim();
			if (line == "" || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			if (line == "quit") break;
			try { command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), typed); }
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { Console.WriteLine("bad command: " + line); }
		}
		if (Engine.QuitRequested) Console.WriteLine("quit");
		return 0;
	}

	private static void buildScene(string name)
	{
		Console.WriteLine("scene " + name);
		if (name == "splash") { SceneManager.LoadScene("mainmenu"); return; }
		string file = Path.Combine(AppContext.BaseDirectory, "scenes", name + ".txt");
		if (!File.Exists(file)) { Console.WriteLine("no scene " + name); return; }
		var holder = Engine.buildView("scene", File.ReadAllText(file));
		var roots = Enumerable.Range(0, holder.transform.childCount).Select(i => holder.transform.GetChild(i)).ToList();
		foreach (var root in roots) root.SetParent(null, false);
		Engine.addToScene(roots.Select(r => r.gameObject).ToArray());
	}

	private static void frame()
	{
		if (!Engine.QuitRequested) Engine.step();
	}

	private static void wait(float seconds)
	{
		for (int i = 0; i < Math.Round(seconds / Time.deltaTime) && !Engine.QuitRequested; i++) frame();
	}

	private static float number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	/// <summary>Runs one command; typed is its line as typed, for the text of `type`.</summary>
	private static void command(string[] words, string typed)
	{
		string name = words.Length > 1 ? words[1] : "";
		switch (words[0])
		{
			case "wait": wait(number(name)); return;
			case "show": show(); return;
			case "pan": pan(number(words[1]), number(words[2])); return;
		}
		var go = find(name);
		if (go == null) { Console.WriteLine("not found: " + name); return; }
		switch (words[0])
		{
			case "click":
				var button = go.GetComponent<Button>() ?? go.transform.Find("button")?.GetComponent<Button>();
				if (button == null || !pressable(button)) { Console.WriteLine("cannot click " + name); return; }
				EventSystem.current.SetSelectedGameObject(button.gameObject);
				button.onClick.Invoke();
				break;
			case "type":
				var field = go.GetComponent<InputField>();
				// The text as typed, spaces kept: all after "type NAME ".
				field.text = typed.Split(' ', 3).ElementAtOrDefault(2) ?? "";
				field.onEndEdit.Invoke(field.text);
				break;
			case "slide":
				var slider = go.GetComponent<Slider>();
				var data = new PointerEventData();
				float value = number(words[2]);
				foreach (var h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
				slider.value = value;
				frame();
				foreach (var h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
				break;
			case "toggle":
				var toggle = go.GetComponent<Toggle>();
				toggle.isOn = !toggle.isOn;
				break;
			case "hover":
				pointer(screenPoint(go.transform.position), false);
				break;
			case "tap":
				var at = screenPoint(go.transform.position);
				pointer(at, true);
				pointer(at, false);
				break;
			case "drag":
				var from = screenPoint(go.transform.position);
				var to = screenPoint(new Vector3(number(words[2]), number(words[3]), 0));
				pointer(from, true);
				for (int i = 1; i <= 5; i++) pointer(Vector2.Lerp(from, to, i / 5f), true);
				pointer(to, false);
				break;
			default: Console.WriteLine("unknown command: " + words[0]); return;
		}
		frame();
	}

	/// <summary>A pointer reaches a button through a graphic that is shown on it or its children.</summary>
	private static bool pressable(Button button) => button.enabled && button.interactable && button.gameObject.activeInHierarchy
		&& button.GetComponentsInChildren<Graphic>().Any(g => g.enabled && g.raycastTarget);

	/// <summary>The newest active object whose name or path ends with the given name.</summary>
	private static GameObject find(string name) => Engine.liveObjects().Where(g => g.activeInHierarchy && (g.name == name || path(g).EndsWith("/" + name))).LastOrDefault();

	private static string path(GameObject go) => go.transform.parent == null ? go.name : path(go.transform.parent.gameObject) + "/" + go.name;

	private static Vector2 screenPoint(Vector3 world) => Camera.main.WorldToScreenPoint(world);

	/// <summary>One frame of the mouse, or of one touch on a handheld, at a screen point.</summary>
	private static void pointer(Vector2 at, bool down)
	{
		if (sHandheld)
		{
			var last = Input.touches.Length > 0 ? Input.touches[0] : (Touch?)null;
			var phase = !down ? TouchPhase.Ended : last == null || last.Value.phase == TouchPhase.Ended ? TouchPhase.Began : last.Value.position == at ? TouchPhase.Stationary : TouchPhase.Moved;
			Input.touches = new[] { new Touch { position = at, deltaPosition = last == null ? Vector2.zero : at - last.Value.position, phase = phase } };
			frame();
			if (!down) { Input.touches = new Touch[0]; frame(); }
			return;
		}
		Input.mousePosition = at;
		Input.MouseButtons[0] = down;
		frame();
	}

	/// <summary>Two touches moved together by (dx, dy) pixels over a few frames.</summary>
	private static void pan(float dx, float dy)
	{
		var a = new Vector2(Screen.width / 2f - 50, Screen.height / 2f);
		var b = new Vector2(Screen.width / 2f + 50, Screen.height / 2f);
		var step = new Vector2(dx, dy) / 5;
		Input.touches = new[] { new Touch { position = a, phase = TouchPhase.Began }, new Touch { position = b, phase = TouchPhase.Began } };
		frame();
		for (int i = 1; i <= 5; i++)
		{
			Input.touches = new[] { new Touch { position = a + step * i, deltaPosition = step, phase = TouchPhase.Moved }, new Touch { position = b + step * i, deltaPosition = step, phase = TouchPhase.Moved } };
			frame();
		}
		Input.touches = new[] { new Touch { position = a + step * 5, phase = TouchPhase.Ended }, new Touch { position = b + step * 5, phase = TouchPhase.Ended } };
		frame();
		Input.touches = new Touch[0];
		frame();
	}

	/// <summary>Prints the scene, where its camera looks, its texts, pictures, buttons, pickable objects (hidden where their renderer is off), the cursor and what is playing, at what volume.</summary>
	private static void show()
	{
		Console.WriteLine("scene: " + Engine.ActiveScene);
		// Where the view looks: two fingers pan the board by moving the camera.
		if (Camera.main != null) Console.WriteLine("  camera " + (Vector2)Camera.main.transform.position);
		var live = Engine.liveObjects().Where(g => g.activeInHierarchy).ToList();
		foreach (var text in live.SelectMany(g => g.GetComponents<Text>()).Where(t => t.enabled && t.text != ""))
			Console.WriteLine("  text " + path(text.gameObject) + ": " + text.text.Replace("\n", " / "));
		foreach (var image in live.SelectMany(g => g.GetComponents<Image>()).Where(i => i.enabled && i.sprite != null && i.color.a > 0))
			Console.WriteLine("  image " + path(image.gameObject) + ": " + image.sprite.name);
		foreach (var button in live.SelectMany(g => g.GetComponents<Button>()).Where(pressable))
			Console.WriteLine("  button " + path(button.gameObject));
		foreach (var collider in live.SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled))
		{
			var sprite = collider.GetComponent<SpriteRenderer>();
			Console.WriteLine("  object " + collider.name + (sprite == null ? "" : " " + sprite.sprite?.name + " " + sprite.color + (sprite.enabled ? "" : " hidden")));
		}
		// The system's cursor, or the game's own: the Image "cursor" that CursorScript moves with the mouse.
		var cursor = find("cursor")?.GetComponent<Image>();
		Console.WriteLine("  cursor " + (Cursor.visible ? "system" : cursor != null && cursor.enabled ? "game" : "none"));
		foreach (var audio in live.SelectMany(g => g.GetComponents<AudioSource>()).Where(a => a.isPlaying))
			Console.WriteLine("  playing " + audio.clip.name + " " + audio.volume.ToString("0.##", CultureInfo.InvariantCulture));
	}
}
