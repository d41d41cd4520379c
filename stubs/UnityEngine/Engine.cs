// Stand-in for the Unity engine's player loop: the live objects, Awake/Start/Update/LateUpdate/OnDestroy
// found by name, coroutines, Invoke, Destroy at the end of the frame, Instantiate, scene loads and
// the views (prefabs) read from text files. The stand-in player (stubs/Player) steps its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour mOwner;
		internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		internal object mWait;
		internal float mWaitUntil;
		internal bool mDone;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { mOwner = owner; mStack.Push(routine); }
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	/// <summary>The player loop that the stand-in player drives.</summary>
	public static class Engine
	{
		private static readonly List<GameObject> sObjects = new List<GameObject>();
		private static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		private static readonly List<(Object obj, float time)> sDestroys = new List<(Object, float)>();
		private static readonly List<(MonoBehaviour mb, string method, float time)> sInvokes = new List<(MonoBehaviour, string, float)>();
		private static readonly Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();
		private static bool sBuildingAsset;
		private static string sPendingScene;

		/// <summary>Builds the named scene's objects; set by the player.</summary>
		public static Action<string> SceneBuilder;
		public static string ActiveScene { get; private set; } = "";
		public static bool QuitRequested { get; internal set; }

		/// <summary>Writes a line that the user would see or hear.</summary>
		internal static void print(string line) => Console.WriteLine(line);

		internal static void register(GameObject go)
		{
			if (sBuildingAsset) go.mAsset = true;
			else sObjects.Add(go);
		}

		public static IEnumerable<GameObject> liveObjects() => sObjects.Where(g => !g.mDestroyed);

		internal static MethodInfo method(Type type, string name)
		{
			if (sMethods.TryGetValue((type, name), out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
			return sMethods[(type, name)] = m;
		}

		internal static object call(Component c, string name, object arg)
		{
			var m = method(c.GetType(), name);
			if (m == null) return null;
			try
			{
				return m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				logException(e.InnerException);
				return null;
			}
		}

		public static void logException(Exception e) => print("EXCEPTION " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);

		internal static void awake(Component c)
		{
			if (c is MonoBehaviour mb && !mb.mAwoken && !mb.mDestroyed)
			{
				mb.mAwoken = true;
				call(mb, "Awake", null);
			}
		}

		internal static void awakeTree(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (var c in go.mComponents.ToList()) awake(c);
			foreach (var child in go.transform.mChildren.ToList()) awakeTree(child.gameObject);
		}

		private static IEnumerable<MonoBehaviour> behaviours() =>
			sObjects.ToList().Where(g => !g.mDestroyed && g.activeInHierarchy).SelectMany(g => g.mComponents.OfType<MonoBehaviour>().ToList());

		private static bool runs(MonoBehaviour mb) => !mb.mDestroyed && mb.enabled && mb.gameObject.activeInHierarchy;

		/// <summary>Steps one frame: Start, Update, Invoke, coroutines, LateUpdate, end of frame, destroys, scene load.</summary>
		public static void step()
		{
			Time.advance();
			foreach (var mb in behaviours().Where(b => !b.mStarted).ToList())
				if (runs(mb)) { mb.mStarted = true; call(mb, "Start", null); }
			foreach (var mb in behaviours().Where(b => b.mStarted).ToList())
				if (runs(mb)) call(mb, "Update", null);
			runInvokes();
			stepCoroutines(false);
			foreach (var mb in behaviours().Where(b => b.mStarted).ToList())
				if (runs(mb)) call(mb, "LateUpdate", null);
			stepCoroutines(true);
			AudioSource.printStarted();
			foreach (var d in sDestroys.Where(d => d.time <= Time.time).ToList())
			{
				sDestroys.Remove(d);
				if (d.obj) destroyNow(d.obj);
			}
			if (sPendingScene != null) loadScene();
		}

		private static void runInvokes()
		{
			foreach (var inv in sInvokes.Where(i => i.time <= Time.time).ToList())
			{
				sInvokes.Remove(inv);
				if (!inv.mb || !inv.mb.gameObject.activeInHierarchy) continue;
				call(inv.mb, inv.method, null);
			}
		}

		internal static void invoke(MonoBehaviour mb, string method, float time) => sInvokes.Add((mb, method, Time.time + time));

		internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			if (routine == null) { co.mDone = true; return co; }
			sCoroutines.Add(co);
			advance(co);
			return co;
		}

		private static void advance(Coroutine co)
		{
			while (!co.mDone)
			{
				bool more;
				try { more = co.mStack.Peek().MoveNext(); }
				catch (Exception e) { logException(e); co.mDone = true; break; }
				if (!more)
				{
					co.mStack.Pop();
					if (co.mStack.Count == 0) co.mDone = true;
					continue;
				}
				var current = co.mStack.Peek().Current;
				if (current is IEnumerator nested) { co.mStack.Push(nested); continue; }
				co.mWait = current;
				if (current is WaitForSeconds w) co.mWaitUntil = Time.time + w.mSeconds;
				return;
			}
		}

		private static void stepCoroutines(bool endOfFrame)
		{
			foreach (var co in sCoroutines.ToList())
			{
				if (!co.mDone && (!co.mOwner || !co.mOwner.gameObject.activeInHierarchy)) co.mDone = true;
				if (co.mDone) { sCoroutines.Remove(co); continue; }
				if ((co.mWait is WaitForEndOfFrame) != endOfFrame) continue;
				if (co.mWait is WaitForSeconds && Time.time < co.mWaitUntil) continue;
				if (co.mWait is Coroutine other && !other.mDone) continue;
				advance(co);
			}
		}

		internal static void scheduleDestroy(Object obj, float t) => sDestroys.Add((obj, Time.time + t));

		internal static void destroyNow(Object obj)
		{
			if (obj.mDestroyed) return;
			if (obj is GameObject go)
			{
				foreach (var child in go.transform.mChildren.ToList()) destroyNow(child.gameObject);
				foreach (var c in go.mComponents.ToList()) destroyComponent(c);
				go.mDestroyed = true;
				go.transform.parent?.mChildren.Remove(go.transform);
				sObjects.Remove(go);
			}
			else if (obj is Transform t) destroyNow(t.gameObject);
			else if (obj is Component c)
			{
				destroyComponent(c);
				c.gameObject.mComponents.Remove(c);
			}
			else obj.mDestroyed = true;
		}

		private static void destroyComponent(Component c)
		{
			if (c is MonoBehaviour mb && mb.mAwoken) call(mb, "OnDestroy", null);
			c.mDestroyed = true;
		}

		internal static void requestScene(string name) => sPendingScene = name;

		private static void loadScene()
		{
			string name = sPendingScene;
			sPendingScene = null;
			foreach (var root in sObjects.Where(g => g.transform.parent == null && !g.mKeep).ToList()) destroyNow(root);
			ActiveScene = name;
			SceneBuilder?.Invoke(name);
		}

		/// <summary>Puts a tree built as a view into the scene and wakes it, as a scene load does.</summary>
		public static void addToScene(params GameObject[] roots)
		{
			void walk(GameObject go)
			{
				go.mAsset = false;
				sObjects.Add(go);
				foreach (var child in go.transform.mChildren) walk(child.gameObject);
			}
			foreach (var root in roots) walk(root);
			foreach (var root in roots) awakeTree(root);
		}

		internal static Object instantiate(Object original)
		{
			var source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>();
			var copy = cloneTree(source, map);
			foreach (var pair in map.ToList()) if (pair.Key is Component c && !(c is Transform)) copyFields(c, (Component)pair.Value, map);
			copy.name = source.name + "(Clone)";
			awakeTree(copy);
			return map[original];
		}

		private static GameObject cloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name);
			if (source.transform is RectTransform) go.useRectTransform();
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.copyLocal(source.transform);
			foreach (var c in source.mComponents.Where(c => !(c is Transform) && !c.mDestroyed))
			{
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.attach(go);
				go.mComponents.Add(nc);
				map[c] = nc;
			}
			foreach (var child in source.transform.mChildren)
				cloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
			go.mActive = source.mActive;
			return go;
		}

		private static readonly Assembly sEngineAssembly = typeof(Engine).Assembly;

		private static void copyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			bool engine = from.GetType().Assembly == sEngineAssembly;
			for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					// For the game's own scripts only public fields are copied, and below,
					// reference values other than engine objects, generic lists and arrays are
					// left at the copy's defaults; Unity's Instantiate also copies private fields
					// marked SerializeField and instances of serializable classes.
					if (!engine && !f.IsPublic) continue;
					object value = f.GetValue(from);
					if (value is Object o) value = map.TryGetValue(o, out var m) ? m : o;
					else if (value is IList list && f.FieldType.IsGenericType) { var l = (IList)Activator.CreateInstance(f.FieldType); foreach (var x in list) l.Add(x is Object xo && map.TryGetValue(xo, out var xm) ? xm : x); value = l; }
					else if (value is Array array) { var a = (Array)array.Clone(); for (int i = 0; i < a.Length; i++) if (a.GetValue(i) is Object ao && map.TryGetValue(ao, out var am)) a.SetValue(am, i); value = a; }
					else if (!engine && value != null && !(value is string) && !f.FieldType.IsValueType) continue;
					f.SetValue(to, value);
				}
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
		}

		private static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();

		private static Type findType(string name)
		{
			if (sTypes.TryGetValue(name, out var type)) return type;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				try { type = asm.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t)); }
				catch (ReflectionTypeLoadException) { }
				if (type != null) break;
			}
			return sTypes[name] = type ?? throw new InvalidOperationException("view names an unknown component " + name);
		}

		/// <summary>
		/// Builds an object tree from a view's lines: `path: @x,y,z Component Component(sprite) ...`, the root's
		/// path empty, `#` starting a comment. The tree is an asset: out of the scene until instantiated or added.
		/// </summary>
		public static GameObject buildView(string rootName, string text)
		{
			sBuildingAsset = true;
			try
			{
				GameObject root = null;
				foreach (var raw in text.Split('\n'))
				{
					string line = raw.Split('#')[0].Trim();
					int colon = line.IndexOf(':');
					if (colon < 0) continue;
					string path = line.Substring(0, colon).Trim();
					GameObject go;
					if (path == "") go = root = root ?? new GameObject(rootName);
					else
					{
						var parent = root ?? (root = new GameObject(rootName));
						var parts = path.Split('/');
						go = null;
						foreach (var part in parts)
						{
							var child = parent.transform.Find(part);
							if (child == null) { go = new GameObject(part); go.transform.SetParent(parent.transform, false); }
							else go = child.gameObject;
							parent = go;
						}
					}
					foreach (var token in line.Substring(colon + 1).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
					{
						if (token.StartsWith("@"))
						{
							var v = token.Substring(1).Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
							go.transform.localPosition = new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0);
							continue;
						}
						if (token == "inactive") { go.mActive = false; continue; }
						int paren = token.IndexOf('(');
						string typeName = paren < 0 ? token : token.Substring(0, paren);
						string arg = paren < 0 ? null : token.Substring(paren + 1).TrimEnd(')');
						var type = findType(typeName);
						var c = type == typeof(RectTransform) ? null : go.GetComponent(type) ?? go.AddComponent(type);
						if (type == typeof(RectTransform)) go.useRectTransform();
						if (arg != null) setViewArgument(c, arg);
					}
				}
				return root;
			}
			finally { sBuildingAsset = false; }
		}

		private static void setViewArgument(Component c, string arg)
		{
			switch (c)
			{
				case SpriteRenderer r: r.sprite = Resources.Load<Sprite>(arg); break;
				case UI.Image i: i.sprite = Resources.Load<Sprite>(arg); break;
				case UI.Text t: t.text = arg.Replace('_', ' '); break;
				case AudioSource a: a.clip = Resources.Load<AudioClip>(arg); break;
				case Camera cam: cam.orthographicSize = float.Parse(arg, CultureInfo.InvariantCulture); break;
			}
		}
	}

	public static class Time
	{
		/// <summary>
		/// Every frame here lasts exactly 1/30 s, so after n steps Time.time is n / 30 (30 steps
		/// give 1 s), unlike Unity, where deltaTime is the measured length of the last frame and
		/// varies.
		/// </summary>
		public static float deltaTime { get; internal set; } = 1f / 30f;
		public static float time { get; private set; }
		internal static void advance() => time += deltaTime;
	}
}
