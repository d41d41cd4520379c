// Stand-in for the Unity engine's scene components: renderers, 2D and 3D colliders with picking,
// the orthographic Camera, Canvas, AudioSource (prints what it plays), ParticleSystem, Animator.
// Nothing is drawn or heard: they hold what is set on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public Material material { get; set; }
		/// <summary>
		/// A plain Renderer has zero-size bounds at its position here, unlike Unity, which gives
		/// the world box of what it draws.
		/// </summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		/// <summary>The sprite's bounds in world units.</summary>
		public override Bounds bounds
		{
			get
			{
				if (sprite == null) return new Bounds(transform.position, Vector3.zero);
				var b = sprite.bounds;
				var s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(b.center), new Vector3(b.size.x * s.x, b.size.y * s.y, 0));
			}
		}
	}

	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Collider2D : Behaviour
	{
		/// <summary>The local box: the sprite's bounds on this object, or 1 by 1.</summary>
		internal virtual Rect localBox()
		{
			var sprite = GetComponent<SpriteRenderer>()?.sprite;
			if (sprite == null) return new Rect(-0.5f, -0.5f, 1, 1);
			var b = sprite.bounds;
			return new Rect(b.min.x, b.min.y, b.size.x, b.size.y);
		}

		/// <summary>
		/// Every 2D collider, polygon too, tests the sprite's box here, unlike Unity, which tests
		/// the collider's own shape.
		/// </summary>
		public bool OverlapPoint(Vector2 point)
		{
			var local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
			var box = localBox();
			return local.x >= box.xMin && local.x <= box.xMax && local.y >= box.yMin && local.y <= box.yMax;
		}
	}

	public class BoxCollider2D : Collider2D { }

	public class PolygonCollider2D : Collider2D { }

	public static class Physics2D
	{
		public static Collider2D[] OverlapPointAll(Vector2 point) =>
			Engine.liveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider2D>())
				.Where(c => c.enabled && c.OverlapPoint(point)).ToArray();
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	public struct RaycastHit
	{
		public Vector3 point;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>Hits the plane of this object, facing the camera.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			float z = transform.position.z;
			if (Math.Abs(ray.direction.z) < 1e-6f) return false;
			// Any ray meeting this object's z plane hits, however far from the collider, unlike
			// Unity, which needs the ray to meet the collider's shape.
			float d = (z - ray.origin.z) / ray.direction.z;
			if (d < 0 || d > maxDistance) return false;
			hitInfo = new RaycastHit { point = ray.GetPoint(d) };
			return true;
		}
	}

	public class BoxCollider : Collider { }

	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5;
		public float aspect => (float)Screen.width / Screen.height;

		public static Camera main => Engine.liveObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unit = orthographicSize * 2 / Screen.height;
			var pos = transform.position;
			return new Vector3(pos.x + (p.x - Screen.width / 2f) * unit, pos.y + (p.y - Screen.height / 2f) * unit, pos.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float unit = orthographicSize * 2 / Screen.height;
			var pos = transform.position;
			return new Vector3((p.x - pos.x) / unit + Screen.width / 2f, (p.y - pos.y) / unit + Screen.height / 2f, p.z - pos.z);
		}

		public Ray ScreenPointToRay(Vector3 p)
		{
			var origin = ScreenToWorldPoint(new Vector3(p.x, p.y, 0));
			return new Ray(origin, Vector3.forward);
		}
	}

	public class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
	}

	public class AudioSource : Behaviour
	{
		private float mStart = -1;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1;

		private static readonly List<AudioSource> sStarted = new List<AudioSource>();

		/// <summary>Prints `play clip volume` at the end of the frame, with the volume set in the frame, as Unity's
		/// audio starts only then; the clip then plays for its length unless it loops.</summary>
		public void Play()
		{
			mStart = Time.time;
			if (!sStarted.Contains(this)) sStarted.Add(this);
		}
		internal static void printStarted()
		{
			foreach (var source in sStarted.Where(s => s && s.mStart >= 0))
				Engine.print(string.Format(System.Globalization.CultureInfo.InvariantCulture, "play {0} {1:0.##}", source.clip?.name ?? "(none)", source.volume));
			sStarted.Clear();
		}
		public void Stop() => mStart = -1;
		public bool isPlaying => mStart >= 0 && clip != null && (loop || Time.time - mStart < clip.length);
	}

	public class ParticleSystem : Component
	{
		/// <summary>
		/// Duration is always 1 here, unlike Unity, where it is the system's set duration; Play and
		/// Stop do nothing.
		/// </summary>
		public MainModule main => new MainModule { duration = 1 };
		public void Play() { }
		public void Stop() { }
		public struct MainModule { public float duration; }
	}

	public class Animator : Behaviour { }
}
