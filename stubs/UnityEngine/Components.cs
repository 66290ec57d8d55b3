// Stand-in for Unity's engine (UnityEngine): Camera (projection), Physics.Raycast against BoxColliders, Rigidbody (stores
// velocity, nothing moves it), collision data the host sends, renderers, materials, textures and sprites (store what they
// are given; nothing is drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;

		public static Camera main
		{
			get { return EngineHost.components.OfType<Camera>().FirstOrDefault(c => c.live && c.gameObject.CompareTag("MainCamera")); }
		}

		public float aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		Vector3 ViewportToLocal(Vector3 viewport, float depth)
		{
			float x = viewport.x * 2f - 1f;
			float y = viewport.y * 2f - 1f;
			if (orthographic)
				return new Vector3(x * orthographicSize * aspect, y * orthographicSize, depth);
			float tan = (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
			return new Vector3(x * tan * aspect * depth, y * tan * depth, depth);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 viewport = ScreenToViewportPoint(position);
			Vector3 near = ViewportToLocal(viewport, nearClipPlane);
			Vector3 far = ViewportToLocal(viewport, farClipPlane);
			return new Ray(transform.position + transform.rotation * near, (transform.rotation * (far - near)).normalized);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return transform.position + transform.rotation * ViewportToLocal(ScreenToViewportPoint(position), position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = orthographic ? orthographicSize : local.z * (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
			return new Vector3(local.x / (halfHeight * aspect) * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 viewport = WorldToViewportPoint(position);
			return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public float distance { get; internal set; }
	}

	public static class Physics
	{
		/// <summary>
		/// Only BoxColliders are tested in this stub, unlike Unity, which casts against every kind
		/// of collider.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (BoxCollider box in EngineHost.components.OfType<BoxCollider>())
			{
				if (box.destroyed || !box.gameObject.activeInHierarchy || (layerMask & (1 << box.gameObject.layer)) == 0)
					continue;
				Vector3 origin = box.transform.InverseTransformPoint(ray.origin);
				Vector3 direction = box.transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
				Vector3 min = box.center - box.size * 0.5f;
				Vector3 max = box.center + box.size * 0.5f;
				float near = float.NegativeInfinity;
				float far = float.PositiveInfinity;
				bool miss = false;
				for (int axis = 0; axis < 3 && !miss; axis++)
				{
					float o = Axis(origin, axis), d = Axis(direction, axis), lo = Axis(min, axis), hi = Axis(max, axis);
					if (Math.Abs(d) < 1e-9f)
					{
						miss = o < lo || o > hi;
						continue;
					}
					float t1 = (lo - o) / d, t2 = (hi - o) / d;
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if (miss || near > far || near < 0f || near > maxDistance || (found && near >= hitInfo.distance))
					continue;
				found = true;
				hitInfo = new RaycastHit { collider = box, distance = near };
			}
			return found;
		}

		static float Axis(Vector3 v, int axis)
		{
			return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
		}

		/// <summary>
		/// Empty in this stub, so nothing changes, unlike Unity, where the pair of colliders then
		/// stops colliding.
		/// </summary>
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
		}
	}

	public class Collider : Component
	{
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public enum ForceMode
	{
		Impulse = 1,
		Acceleration = 5
	}

	public enum RigidbodyConstraints
	{
		FreezeRotation = 112
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool isKinematic;
		public RigidbodyConstraints constraints;

		/// <summary>
		/// Impulse adds the force to velocity as it is, ignoring mass, where Unity divides it by
		/// the body's mass.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic)
				return;
			if (mode == ForceMode.Acceleration)
				velocity += force * Time.deltaTime;
			else
				velocity += force;
		}

		/// <summary>
		/// The position is ignored in this stub, so no spin is added, unlike Unity, which also
		/// applies torque.
		/// </summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
		}

		/// <summary>
		/// Always true in this stub, unlike Unity, which reports sleep only for a body that has
		/// come to rest.
		/// </summary>
		public bool IsSleeping()
		{
			return true;
		}
	}

	public class Collision
	{
	}

	public class Collision2D
	{
		public Vector2 relativeVelocity;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];

		internal override void AfterClone(Func<Object, Object> map)
		{
			sharedMaterials = (Material[])sharedMaterials.Clone();
		}

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set
			{
				if (sharedMaterials.Length == 0)
					sharedMaterials = new Material[1];
				sharedMaterials[0] = value;
			}
		}

		public Material material
		{
			get { Own(0); return sharedMaterial; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < sharedMaterials.Length; i++)
					Own(i);
				return (Material[])sharedMaterials.Clone();
			}
			set { sharedMaterials = (Material[])value.Clone(); }
		}

		void Own(int index)
		{
			Material m = index < sharedMaterials.Length ? sharedMaterials[index] : null;
			if (m != null && m.owner != this)
				sharedMaterials[index] = new Material(m) { name = m.name + " (Instance)", owner = this };
		}

		/// <summary>
		/// A box the size of the object's scale, centred on its position, unlike Unity, which takes
		/// the mesh's extent.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();

		internal override void AfterClone(Func<Object, Object> map)
		{
			base.AfterClone(map);
			blendShapeWeights = new Dictionary<int, float>(blendShapeWeights);
		}

		public void SetBlendShapeWeight(int index, float value)
		{
			blendShapeWeights[index] = value;
		}

		public float GetBlendShapeWeight(int index)
		{
			float value;
			return blendShapeWeights.TryGetValue(index, out value) ? value : 0f;
		}
	}

	public class Material : Object
	{
		internal Renderer owner;
		Dictionary<string, object> properties = new Dictionary<string, object>();
		public int renderQueue = -1;

		public Material(string name)
		{
			this.name = name;
		}

		public Material(Material source)
		{
			name = source.name;
			properties = new Dictionary<string, object>(source.properties);
			renderQueue = source.renderQueue;
		}

		T Get<T>(string property, T otherwise)
		{
			object value;
			return properties.TryGetValue(property, out value) ? (T)value : otherwise;
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			set { SetTextureScale("_MainTex", value); }
		}

		public void SetColor(string property, Color value) { properties[property] = value; }
		public Color GetColor(string property) { return Get(property, Color.white); }
		public void SetFloat(string property, float value) { properties[property] = value; }
		public void SetVector(string property, Vector4 value) { properties[property] = value; }
		public void SetTexture(string property, Texture value) { properties[property] = value; }
		public Texture GetTexture(string property) { return Get<Texture>(property, null); }
		public void SetTextureScale(string property, Vector2 value) { properties[property + "/scale"] = value; }
		public void SetTextureOffset(string property, Vector2 value) { properties[property + "/offset"] = value; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		byte[] png;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// The bytes are kept and only the image size is read from them, with no pixels decoded.
		/// Anything but PNG is refused, unlike Unity, which also loads JPG.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
			if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature))
				return false;
			width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			png = data;
			return true;
		}

		/// <summary>
		/// Gives back the loaded bytes unchanged, or else a blank image of this size, where Unity
		/// encodes the texture's actual pixels.
		/// </summary>
		public byte[] EncodeToPNG()
		{
			if (png != null)
				return png;
			MemoryStream rows = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(rows, CompressionLevel.Optimal, true))
				zlib.Write(new byte[(width * 4 + 1) * height], 0, (width * 4 + 1) * height);
			MemoryStream file = new MemoryStream();
			file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			WriteChunk(file, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
			WriteChunk(file, "IDAT", rows.ToArray());
			WriteChunk(file, "IEND", new byte[0]);
			return file.ToArray();
		}

		static byte[] BigEndian(int value)
		{
			return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}

		static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			stream.Write(BigEndian(data.Length), 0, 4);
			stream.Write(body, 0, body.Length);
			stream.Write(BigEndian((int)~crc), 0, 4);
		}
	}

	public struct Rect
	{
		/// <summary>
		/// The arguments are dropped in this stub, unlike Unity, where a Rect keeps its position
		/// and size.
		/// </summary>
		public Rect(float x, float y, float width, float height)
		{
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		Sprite()
		{
		}

		/// <summary>
		/// Rect and pivot are ignored in this stub, and only the texture is kept.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture };
		}
	}
}
