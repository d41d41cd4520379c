// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and RectTransform. Destroyed objects compare equal to null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private static int sNextId = 1;
		private readonly int mId = sNextId++;
		internal bool mDestroyed;
		private string mName = "";

		public virtual string name { get => mName; set => mName = value; }
		public override string ToString() => name;
		public override bool Equals(object o) => ReferenceEquals(this, o) || (o is null && mDestroyed);
		public override int GetHashCode() => mId;

		private static bool alive(Object o) => o is not null && !o.mDestroyed;
		public static bool operator ==(Object a, Object b) => alive(a) || alive(b) ? ReferenceEquals(a, b) : true;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => alive(o);

		public static void Destroy(Object obj) => Destroy(obj, 0);
		public static void Destroy(Object obj, float t) { if (alive(obj)) Engine.scheduleDestroy(obj, t); }
		/// <summary>
		/// This stub marks the root of the object's hierarchy as kept. Unity applies
		/// DontDestroyOnLoad only to root objects and warns when it is given a child.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj)
		{
			var go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.mKeep = true;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Engine.instantiate(original);
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		internal bool mActive = true, mKeep, mAsset;
		private Transform mTransform;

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
		public bool activeSelf => mActive;
		public bool activeInHierarchy => !mDestroyed && mActive && !mAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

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
		public T[] GetComponents<T>() => mComponents.Where(c => !c.mDestroyed).OfType<T>().ToArray();
		public T[] GetComponentsInChildren<T>()
		{
			var list = new List<T>();
			void walk(Transform t)
			{
				if (!t.gameObject.mActive) return;
				list.AddRange(t.gameObject.GetComponents<T>());
				foreach (var child in t.mChildren.ToList()) walk(child);
			}
			walk(transform);
			return list.ToArray();
		}

		/// <summary>Finds an active object by name.</summary>
		public static GameObject Find(string name) => Engine.liveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
	}

	public class Component : Object
	{
		private GameObject mGameObject;
		internal virtual void attach(GameObject go) => mGameObject = go;

		public GameObject gameObject => mGameObject;
		public Transform transform => mGameObject.transform;
		public override string name { get => mGameObject.name; set => mGameObject.name = value; }
		public T GetComponent<T>() => mGameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>() => mGameObject.GetComponentsInChildren<T>();
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Setting enabled only stores the flag here. Unity also calls OnEnable or OnDisable on the
		/// behaviour when its object is active.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken, mStarted;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.startCoroutine(this, routine);
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.mDone = true; }
		public void Invoke(string method, float time) => Engine.invoke(this, method, time);
	}

	public class Transform : Component
	{
		internal readonly List<Transform> mChildren = new List<Transform>();
		private Transform mParent;
		private Vector3 mLocalPosition = Vector3.zero, mLocalScale = Vector3.one;
		private Quaternion mLocalRotation = Quaternion.identity;

		internal void copyLocal(Transform o)
		{
			mLocalPosition = o.mLocalPosition; mLocalScale = o.mLocalScale; mLocalRotation = o.mLocalRotation;
			if (o is RectTransform a && this is RectTransform b) { b.sizeDelta = a.sizeDelta; b.pivot = a.pivot; }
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
		public void SetAsLastSibling() { if (mParent != null) { mParent.mChildren.Remove(this); mParent.mChildren.Add(this); } }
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

		/// <summary>Finds a child by name.</summary>
		public Transform Find(string name) => mChildren.FirstOrDefault(c => c.gameObject.name == name && !c.gameObject.mDestroyed);

		public Vector3 localPosition { get => mLocalPosition; set => mLocalPosition = value; }
		public Vector3 localScale { get => mLocalScale; set => mLocalScale = value; }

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
		public Vector3 lossyScale => localToWorldMatrix.lossyScale;
		public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint(p);
		public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint(p);

		public void Rotate(Vector3 euler) => mLocalRotation = mLocalRotation * Quaternion.Euler(euler);
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// Here sizeDelta is taken as the whole size and the anchors are ignored. In Unity the
		/// rectangle's size equals sizeDelta only when the anchors meet at one point, and
		/// SetSizeWithCurrentAnchors works out sizeDelta from the parent's size.
		/// </summary>
		public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
		public void SetSizeWithCurrentAnchors(Axis axis, float size) => sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
		public enum Axis { Horizontal, Vertical }
	}
}
