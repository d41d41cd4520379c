// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and RectTransform. Destroyed objects compare equal to null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }

	public class Object
	{
		private static int sNextId = 1;
		private readonly int mId = sNextId++;
		internal bool mDestroyed;
		private string mName = "";

		public virtual string name { get => mName; set => mName = value; }
		public int GetInstanceID() => mId;
		public override string ToString() => name;
		public override bool Equals(object o) => ReferenceEquals(this, o) || (o is null && mDestroyed);
		public override int GetHashCode() => mId;

		private static bool alive(Object o) => o is not null && !o.mDestroyed;
		public static bool operator ==(Object a, Object b) => alive(a) || alive(b) ? ReferenceEquals(a, b) : true;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => alive(o);

		public static void Destroy(Object obj) => Destroy(obj, 0);
		public static void Destroy(Object obj, float t) { if (alive(obj)) Engine.scheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (alive(obj)) Engine.destroyNow(obj); }
		public static void DontDestroyOnLoad(Object obj)
		{
			var go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.mKeep = true;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Engine.instantiate(original, null, false, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.instantiate(original, parent, false, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.instantiate(original, parent, worldPositionStays, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.instantiate(original, null, false, (position, rotation));
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.instantiate(original, parent, false, (position, rotation));
		public static Object Instantiate(Object original) => Engine.instantiate(original, null, false, null);
		public static Object Instantiate(Object original, Transform parent) => Engine.instantiate(original, parent, false, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.instantiate(original, null, false, (position, rotation));

		public static T FindObjectOfType<T>() where T : Object => Engine.liveObjects().SelectMany(g => g.mComponents).OfType<T>().FirstOrDefault();
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		internal bool mActive = true, mKeep, mAsset;
		private Transform mTransform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool ui = components.Any(t => typeof(UI.Graphic).IsAssignableFrom(t) || typeof(UI.Selectable).IsAssignableFrom(t) || t == typeof(Canvas) || t == typeof(RectTransform));
			mTransform = ui ? new RectTransform() : new Transform();
			mTransform.attach(this);
			mComponents.Add(mTransform);
			Engine.register(this);
			foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
		}

		internal void useRectTransform()
		{
			if (mTransform is RectTransform) return;
			var rt = new RectTransform();
			rt.copyTransform(mTransform);
			mComponents[mComponents.IndexOf(mTransform)] = rt;
			mTransform = rt;
			rt.attach(this);
		}

		public Transform transform => mTransform;
		public GameObject gameObject => this;
		public bool activeSelf => mActive;
		public bool activeInHierarchy => !mDestroyed && mActive && !mAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public void SetActive(bool value)
		{
			if (mActive == value) return;
			mActive = value;
			if (value && activeInHierarchy) Engine.awakeTree(this);
		}

		public Component AddComponent(Type type)
		{
			if (typeof(UI.Graphic).IsAssignableFrom(type) || typeof(UI.Selectable).IsAssignableFrom(type) || type == typeof(Canvas)) useRectTransform();
			var c = (Component)Activator.CreateInstance(type, true);
			c.attach(this);
			mComponents.Add(c);
			if (activeInHierarchy) Engine.awake(c);
			return c;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component GetComponent(Type type) => mComponents.FirstOrDefault(c => !c.mDestroyed && type.IsInstanceOfType(c));
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(string type) => mComponents.FirstOrDefault(c => !c.mDestroyed && c.GetType().Name == type);
		public T[] GetComponents<T>() => mComponents.Where(c => !c.mDestroyed).OfType<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			void walk(Transform t)
			{
				if (!includeInactive && !t.gameObject.mActive) return;
				list.AddRange(t.gameObject.GetComponents<T>());
				foreach (var child in t.mChildren.ToList()) walk(child);
			}
			walk(transform);
			return list.ToArray();
		}
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}

		public void SendMessage(string method) => SendMessage(method, null);
		public void SendMessage(string method, object value)
		{
			foreach (var c in mComponents.OfType<MonoBehaviour>().ToList()) Engine.call(c, method, value);
		}

		/// <summary>Finds an active object by name, or by a path of names from a root.</summary>
		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				var parts = name.Trim('/').Split('/');
				foreach (var root in Engine.liveObjects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
				{
					var t = root.transform.Find(string.Join("/", parts.Skip(1)));
					if (parts.Length == 1) return root;
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Engine.liveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) => Engine.liveObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.liveObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
	}

	public class Component : Object
	{
		private GameObject mGameObject;
		internal virtual void attach(GameObject go) => mGameObject = go;

		public GameObject gameObject => mGameObject;
		public Transform transform => mGameObject.transform;
		public override string name { get => mGameObject.name; set => mGameObject.name = value; }
		public string tag { get => mGameObject.tag; set => mGameObject.tag = value; }
		public Component GetComponent(Type type) => mGameObject.GetComponent(type);
		public T GetComponent<T>() => mGameObject.GetComponent<T>();
		public T[] GetComponents<T>() => mGameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => mGameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => mGameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => mGameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => mGameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => mGameObject.GetComponentInParent<T>();
		public void SendMessage(string method) => mGameObject.SendMessage(method);
		public void SendMessage(string method, object value) => mGameObject.SendMessage(method, value);
		public bool CompareTag(string tag) => mGameObject.tag == tag;
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
		public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken, mStarted;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.startCoroutine(this, routine);
		public Coroutine StartCoroutine(string method) => Engine.startCoroutine(this, (IEnumerator)Engine.call(this, method, null));
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.mDone = true; }
		public void StopCoroutine(IEnumerator routine) => Engine.stopCoroutine(this, routine);
		public void StopCoroutine(string method) => Engine.stopCoroutine(this, method);
		public void StopAllCoroutines() => Engine.stopCoroutine(this, (IEnumerator)null);
		public void Invoke(string method, float time) => Engine.invoke(this, method, time, -1);
		public void InvokeRepeating(string method, float time, float repeatRate) => Engine.invoke(this, method, time, repeatRate);
		public void CancelInvoke() => Engine.cancelInvoke(this, null);
		public void CancelInvoke(string method) => Engine.cancelInvoke(this, method);
		public bool IsInvoking(string method) => Engine.isInvoking(this, method);
		public static void print(object message) => Debug.Log(message);
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> mChildren = new List<Transform>();
		private Transform mParent;
		private Vector3 mLocalPosition = Vector3.zero, mLocalScale = Vector3.one;
		private Quaternion mLocalRotation = Quaternion.identity;

		internal void copyLocal(Transform o)
		{
			mLocalPosition = o.mLocalPosition; mLocalScale = o.mLocalScale; mLocalRotation = o.mLocalRotation;
			if (o is RectTransform a && this is RectTransform b) { b.sizeDelta = a.sizeDelta; b.anchorMin = a.anchorMin; b.anchorMax = a.anchorMax; b.pivot = a.pivot; }
		}

		internal void copyTransform(Transform o)
		{
			mLocalPosition = o.mLocalPosition; mLocalScale = o.mLocalScale; mLocalRotation = o.mLocalRotation;
			mParent = o.mParent;
			mChildren.AddRange(o.mChildren);
			foreach (var c in mChildren) c.mParent = this;
			if (mParent != null) mParent.mChildren[mParent.mChildren.IndexOf(o)] = this;
		}

		public Transform parent { get => mParent; set => SetParent(value, true); }
		public Transform root => mParent == null ? this : mParent.root;
		public int childCount => mChildren.Count;
		public Transform GetChild(int index) => mChildren[index];
		public int GetSiblingIndex() => mParent == null ? 0 : mParent.mChildren.IndexOf(this);
		public void SetAsLastSibling() { if (mParent != null) { mParent.mChildren.Remove(this); mParent.mChildren.Add(this); } }
		public void SetAsFirstSibling() { if (mParent != null) { mParent.mChildren.Remove(this); mParent.mChildren.Insert(0, this); } }
		public void SetSiblingIndex(int index) { if (mParent != null) { mParent.mChildren.Remove(this); mParent.mChildren.Insert(Math.Min(index, mParent.mChildren.Count), this); } }
		public IEnumerator GetEnumerator() => mChildren.ToList().GetEnumerator();
		public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.mParent) if (t == p) return true; return false; }

		public void SetParent(Transform parent) => SetParent(parent, true);
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			var matrix = localToWorldMatrix;
			var rotation = this.rotation;
			mParent?.mChildren.Remove(this);
			mParent = parent;
			parent?.mChildren.Add(this);
			if (worldPositionStays)
			{
				var inv = parent == null ? Matrix4x4.identity : parent.worldToLocalMatrix;
				mLocalPosition = inv.MultiplyPoint(matrix.MultiplyPoint(Vector3.zero));
				mLocalRotation = parent == null ? rotation : Quaternion.Inverse(parent.rotation) * rotation;
				var ps = parent == null ? Vector3.one : parent.lossyScale;
				var s = matrix.lossyScale;
				mLocalScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
			}
			if (parent != null && parent.gameObject.mKeep) gameObject.mKeep = false;
		}

		/// <summary>Finds a child by name, or by a path of names below this one.</summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (var part in path.Split('/'))
			{
				t = t.mChildren.FirstOrDefault(c => c.gameObject.name == part && !c.gameObject.mDestroyed);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string path) => Find(path);

		public Vector3 localPosition { get => mLocalPosition; set => mLocalPosition = value; }
		public Quaternion localRotation { get => mLocalRotation; set => mLocalRotation = value; }
		public Vector3 localScale { get => mLocalScale; set => mLocalScale = value; }
		public Vector3 localEulerAngles { get => mLocalRotation.eulerAngles; set => mLocalRotation = Quaternion.Euler(value); }

		public Matrix4x4 localToWorldMatrix => mParent == null ? Matrix4x4.TRS(mLocalPosition, mLocalRotation, mLocalScale) : mParent.localToWorldMatrix * Matrix4x4.TRS(mLocalPosition, mLocalRotation, mLocalScale);
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
		public Vector3 position
		{
			get => localToWorldMatrix.MultiplyPoint(Vector3.zero);
			set => mLocalPosition = mParent == null ? value : mParent.worldToLocalMatrix.MultiplyPoint(value);
		}
		public Quaternion rotation
		{
			get => mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation;
			set => mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => localToWorldMatrix.lossyScale;
		public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint(p);
		public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint(p);
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		public void Rotate(Vector3 euler) => mLocalRotation = mLocalRotation * Quaternion.Euler(euler);
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
		public void Translate(Vector3 v) => mLocalPosition += v;
		public void DetachChildren() { foreach (var c in mChildren.ToList()) c.SetParent(null); }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }
		public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
		public void SetSizeWithCurrentAnchors(Axis axis, float size) => sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
		public enum Axis { Horizontal, Vertical }
	}
}
