// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering, UnityEngine.Networking), not the
// engine itself: only what the plug-in calls and what the host's part needs to build a scene and run
// frames. Object life, frames, transforms, rect corners and raycasts are computed from what the host
// set up; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private static int nextId;

		private readonly int id = ++nextId;

		private bool destroyed;

		private string objectName;

		public virtual string name
		{
			get => objectName;
			set => objectName = value;
		}

		public int GetInstanceID() => id;

		public override bool Equals(object other) => ReferenceEquals(this, other);

		public override int GetHashCode() => id;

		private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.destroyed;

		public static implicit operator bool(Object obj) => !IsNull(obj);

		public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);

		public static bool operator !=(Object a, Object b) => !(a == b);

		/// <summary>
		/// Destroy acts at once here, as DestroyImmediate does; Unity delays the destruction until
		/// after the current Update loop, so the object stays usable for the rest of that frame.
		/// </summary>
		public static void Destroy(Object obj) => DestroyImmediate(obj);

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
			{
				return;
			}
			obj.destroyed = true;
			obj.OnDestroyed();
		}

		internal virtual void OnDestroyed()
		{
		}

		/// <summary>
		/// Components of type T on active objects.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Component
		{
			return GameObject.live.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
		}
	}

	public class ScriptableObject : Object
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> live = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();

		public int layer;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			Attach(transform);
			live.Add(this);
			foreach (Type type in components.Where(t => t != typeof(RectTransform)))
			{
				AddComponent(type);
			}
		}

		public Transform transform { get; }

		public bool activeSelf { get; private set; } = true;

		public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Only the flag changes: no Awake, OnEnable or OnDisable is sent, all of which Unity sends
		/// when an object's activation changes.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;

		private void Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
		}

		/// <summary>
		/// As in the engine, a MonoBehaviour's Awake runs at once.
		/// </summary>
		public Component AddComponent(Type type)
		{
			// Awake is sent here even on an inactive object, while Unity waits until the object is
			// first active; OnEnable is never sent.
			Component component = (Component)Activator.CreateInstance(type, true);
			Attach(component);
			(component as MonoBehaviour)?.Send("Awake");
			return component;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T GetComponentInParent<T>()
		{
			for (Transform node = transform; node; node = node.parent)
			{
				T found = node.gameObject.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default;
		}

		/// <summary>
		/// Depth first, this object first.
		/// </summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return new T[0];
			}
			return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
		}

		internal override void OnDestroyed()
		{
			live.Remove(this);
			foreach (Transform child in transform.children.ToArray())
			{
				DestroyImmediate(child.gameObject);
			}
			foreach (Component component in components.ToArray())
			{
				DestroyImmediate(component);
			}
			transform.parent?.children.Remove(transform);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public override string name
		{
			get => gameObject.name;
			set => gameObject.name = value;
		}

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

		internal override void OnDestroyed() => gameObject.components.Remove(this);
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Calls the engine message (Awake, Update, LateUpdate, OnDestroy) that the class declares.
		/// </summary>
		internal void Send(string message)
		{
			for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null)
				{
					method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
					return;
				}
			}
		}

		internal override void OnDestroyed()
		{
			base.OnDestroyed();
			Send("OnDestroy");
		}
	}

	/// <summary>
	/// The host's side of the engine loop.
	/// </summary>
	public static class Engine
	{
		/// <summary>
		/// Update, then LateUpdate, on each live, enabled MonoBehaviour of an active object; one added
		/// during the frame starts on the next. Keys pressed for this frame end with it.
		/// </summary>
		public static void RunFrame(float deltaTime)
		{
			Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
			Time.time += deltaTime;
			// Start is never sent; Unity calls it once, before a behaviour's first Update.
			MonoBehaviour[] started = GameObject.live.SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();
			foreach (string message in new[] { "Update", "LateUpdate" })
			{
				foreach (MonoBehaviour behaviour in started)
				{
					if (behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
					{
						behaviour.Send(message);
					}
				}
			}
			Input.down.Clear();
		}

		/// <summary>
		/// Destroys every object and sets the clock back, for a new scene.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject gameObject in GameObject.live.ToArray())
			{
				Object.DestroyImmediate(gameObject);
			}
			Time.time = 0f;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }

		public static float deltaTime { get; internal set; }

		public static float unscaledDeltaTime { get; internal set; }
	}

	public enum KeyCode
	{
		None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, LeftShift, LeftControl, LeftAlt
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

		/// <summary>
		/// Host side: the keys go down together in the next frame and are held through it.
		/// </summary>
		public static void Press(params KeyCode[] keys) => down.UnionWith(keys);

		public static bool GetKeyDown(KeyCode key) => down.Contains(key);

		/// <summary>
		/// True only in the frame the key was pressed, the same as GetKeyDown; in Unity, GetKey
		/// stays true for as long as the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) => down.Contains(key);
	}

	/// <summary>
	/// Translation and scale only; there is no rotation.
	/// </summary>
	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();

		private Vector3 local;

		public Transform parent { get; private set; }

		public int childCount => children.Count;

		public Transform GetChild(int index) => children[index];

		public virtual Vector3 localPosition
		{
			get => local;
			set => local = value;
		}

		public Vector3 localScale { get; set; } = Vector3.one;

		public Vector3 position
		{
			get => parent ? parent.TransformPoint(localPosition) : localPosition;
			set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
		}

		public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, localScale) : localScale;

		public Vector3 TransformPoint(Vector3 point) => position + Vector3.Scale(lossyScale, point);

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 scale = lossyScale;
			Vector3 offset = point - position;
			return new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			Vector3 worldPosition = position;
			Vector3 worldScale = lossyScale;
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays)
			{
				position = worldPosition;
				localScale = newParent ? new Vector3(worldScale.x / newParent.lossyScale.x, worldScale.y / newParent.lossyScale.y, worldScale.z / newParent.lossyScale.z) : worldScale;
			}
		}
	}

	/// <summary>
	/// Laid out from the parent's rect as the engine does: the anchors pick points of the parent's
	/// rect, sizeDelta adds to the span between them, and anchoredPosition places the pivot.
	/// </summary>
	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Vector2 sizeDelta = new Vector2(100f, 100f);

		public Vector2 anchoredPosition;

		private void Anchors(out Vector2 min, out Vector2 max)
		{
			min = max = Vector2.zero;
			if (parent is RectTransform rectParent)
			{
				Rect area = rectParent.rect;
				min = area.min + Vector2.Scale(area.size, anchorMin);
				max = area.min + Vector2.Scale(area.size, anchorMax);
			}
		}

		public Rect rect
		{
			get
			{
				Anchors(out Vector2 min, out Vector2 max);
				Vector2 size = max - min + sizeDelta;
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		private Vector2 AnchorReference()
		{
			Anchors(out Vector2 min, out Vector2 max);
			return min + Vector2.Scale(max - min, pivot);
		}

		public override Vector3 localPosition
		{
			get
			{
				if (!(parent is RectTransform))
				{
					return base.localPosition;
				}
				Vector2 pivotPosition = AnchorReference() + anchoredPosition;
				return new Vector3(pivotPosition.x, pivotPosition.y, base.localPosition.z);
			}
			set
			{
				base.localPosition = value;
				if (parent is RectTransform)
				{
					anchoredPosition = (Vector2)value - AnchorReference();
				}
			}
		}

		/// <summary>
		/// Bottom left, top left, top right, bottom right.
		/// </summary>
		public void GetWorldCorners(Vector3[] corners)
		{
			Rect area = rect;
			corners[0] = TransformPoint(new Vector3(area.xMin, area.yMin));
			corners[1] = TransformPoint(new Vector3(area.xMin, area.yMax));
			corners[2] = TransformPoint(new Vector3(area.xMax, area.yMax));
			corners[3] = TransformPoint(new Vector3(area.xMax, area.yMin));
		}
	}

	public struct Vector2
	{
		public float x;

		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero => default;

		public float sqrMagnitude => x * x + y * y;

		public float magnitude => (float)Math.Sqrt(sqrMagnitude);

		public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

		public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			t = Mathf.Clamp01(t);
			return a + (b - a) * t;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
	}

	public struct Vector3
	{
		public float x;

		public float y;

		public float z;

		public Vector3(float x, float y, float z = 0f)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public float this[int axis] => axis == 0 ? x : (axis == 1 ? y : z);

		public static Vector3 zero => default;

		public static Vector3 one => new Vector3(1f, 1f, 1f);

		public static Vector3 up => new Vector3(0f, 1f, 0f);

		public static Vector3 down => new Vector3(0f, -1f, 0f);

		public float sqrMagnitude => x * x + y * y + z * z;

		public float magnitude => (float)Math.Sqrt(sqrMagnitude);

		/// <summary>
		/// A zero vector gives NaN components here; Unity's normalized returns the zero vector when
		/// the magnitude is very small.
		/// </summary>
		public Vector3 normalized => this / magnitude;

		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
	}

	public struct Color
	{
		public float r;

		public float g;

		public float b;

		public float a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white => new Color(1f, 1f, 1f);
	}

	public struct Rect
	{
		public float x;

		public float y;

		public float width;

		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public float xMin => x;

		public float yMin => y;

		public float xMax => x + width;

		public float yMax => y + height;

		public Vector2 min => new Vector2(x, y);

		public Vector2 size => new Vector2(width, height);

		public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
	}

	public struct Bounds
	{
		public Vector3 center;

		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 min => center - size * 0.5f;

		public Vector3 max => center + size * 0.5f;
	}

	public class RectOffset
	{
		public int left;

		public int right;

		public int top;

		public int bottom;

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;

		public static float Max(float a, float b) => Math.Max(a, b);

		public static int Max(int a, int b) => Math.Max(a, b);

		public static float Min(float a, float b) => Math.Min(a, b);

		public static float Abs(float f) => Math.Abs(f);

		public static float Sqrt(float f) => (float)Math.Sqrt(f);

		public static float Sin(float f) => (float)Math.Sin(f);

		public static float Cos(float f) => (float)Math.Cos(f);

		public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);

		public static float Clamp01(float value) => Math.Min(Math.Max(value, 0f), 1f);

		public static int CeilToInt(float f) => (int)Math.Ceiling(f);

		public static int RoundToInt(float f) => (int)Math.Round(f);

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			return Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
		}
	}

	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public struct LayerMask
	{
		public int value;

		public static implicit operator int(LayerMask mask) => mask.value;

		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
	}

	public struct RaycastHit
	{
		public Vector3 point;

		public float distance;

		public Collider collider;
	}

	public class Collider : Component
	{
		public bool isTrigger;
	}

	/// <summary>
	/// An axis-aligned box: center and size in the object's space.
	/// </summary>
	public sealed class BoxCollider : Collider
	{
		public Vector3 center;

		public Vector3 size = Vector3.one;
	}

	public static class Physics
	{
		/// <summary>
		/// The nearest box, on an active object whose layer is in the mask, that the ray enters within
		/// maxDistance; a ray that starts inside a box doesn't hit it.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			hitInfo = default;
			Vector3 dir = direction.normalized;
			// Only BoxColliders are tested, with no rotation; Unity's Raycast hits every collider
			// type on a layer in the mask.
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
			{
				if ((layerMask & (1 << box.gameObject.layer)) == 0 || (box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
				{
					continue;
				}
				Vector3 center = box.transform.TransformPoint(box.center);
				Vector3 half = Vector3.Scale(box.size, box.transform.lossyScale) * 0.5f;
				float enter = float.NegativeInfinity;
				float exit = float.PositiveInfinity;
				for (int axis = 0; axis < 3; axis++)
				{
					float offset = origin[axis] - center[axis];
					float extent = Math.Abs(half[axis]);
					if (dir[axis] == 0f)
					{
						exit = Math.Abs(offset) <= extent ? exit : float.NegativeInfinity;
						continue;
					}
					float t1 = (-extent - offset) / dir[axis];
					float t2 = (extent - offset) / dir[axis];
					enter = Math.Max(enter, Math.Min(t1, t2));
					exit = Math.Min(exit, Math.Max(t1, t2));
				}
				if (enter >= 0f && enter <= exit && enter <= maxDistance && (!hitInfo.collider || enter < hitInfo.distance))
				{
					hitInfo = new RaycastHit { point = origin + dir * enter, distance = enter, collider = box };
				}
			}
			return hitInfo.collider;
		}
	}

	public enum TextureFormat { RGBA32 = 4 }

	public class Texture : Object
	{
		public int width { get; internal set; }

		public int height { get; internal set; }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
		}
	}

	public static class ImageConversion
	{
		private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		/// <summary>
		/// Reads a PNG's size from its header into the texture; pixels are not decoded.
		/// </summary>
		public static bool LoadImage(Texture2D tex, byte[] data)
		{
			// Anything but PNG returns false, JPG included, although Unity's LoadImage also reads
			// JPG.
			if (data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature))
			{
				return false;
			}
			tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
			tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			return true;
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		/// <summary>
		/// The rect and pivot are ignored; a Unity sprite keeps both.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
	}

	public class Material : Object
	{
		internal Material(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Only the name is copied; Unity's copy constructor also takes the shader and all its
		/// properties.
		/// </summary>
		public Material(Material source)
		{
			name = source.name;
		}
	}

	public class Renderer : Component
	{
		public Material sharedMaterial;

		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

		public bool receiveShadows = true;
	}

	public sealed class SpriteRenderer : Renderer
	{
		private static readonly Material DefaultMaterial = new Material("Sprites-Default");

		public SpriteRenderer()
		{
			sharedMaterial = DefaultMaterial;
		}
	}

	public enum LineAlignment { View, TransformZ }

	public enum LineTextureMode { Stretch, Tile }

	public sealed class LineRenderer : Renderer
	{
		private Vector3[] positions = new Vector3[0];

		public Color startColor = Color.white;

		public Color endColor = Color.white;

		public float widthMultiplier = 1f;

		public bool loop;

		public bool useWorldSpace = true;

		public int numCornerVertices;

		public int numCapVertices;

		public LineAlignment alignment;

		public LineTextureMode textureMode;

		public int positionCount
		{
			get => positions.Length;
			set => Array.Resize(ref positions, value);
		}

		public void SetPositions(Vector3[] values) => Array.Copy(values, positions, Math.Min(values.Length, positions.Length));

		public Vector3 GetPosition(int index) => positions[index];
	}

	public sealed class Canvas : Behaviour
	{
		/// <summary>
		/// The outermost canvas above this one, or this one.
		/// </summary>
		public Canvas rootCanvas
		{
			get
			{
				Canvas root = this;
				for (Transform node = transform.parent; node; node = node.parent)
				{
					root = node.GetComponent<Canvas>() ?? root;
				}
				return root;
			}
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;

		public bool interactable = true;

		public bool blocksRaycasts = true;
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.Networking
{
	public static class NetworkServer
	{
		/// <summary>
		/// Set by the host: true on the server or a single-player host.
		/// </summary>
		public static bool active { get; set; }
	}
}
