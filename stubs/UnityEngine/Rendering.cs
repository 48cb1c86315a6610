// Stand-in for Unity's engine (UnityEngine): cameras, renderers, materials, textures and colliders. Nothing is
// drawn; what the SDK sets is what it reads back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		Matrix4x4? projection;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public int cullingMask { get; set; } = -1;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public RenderTexture targetTexture { get; set; }

		public Matrix4x4 projectionMatrix {
			get {
				if (projection.HasValue) return projection.Value;
				float f = 1 / (float)Math.Tan(Math.PI / 6);
				var p = new Matrix4x4();
				p[0, 0] = f * Screen.height / Screen.width;
				p[1, 1] = f;
				p[2, 2] = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
				p[2, 3] = -2 * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
				p[3, 2] = -1;
				return p;
			}
			set { projection = value; }
		}

		public static Camera[] allCameras { get { return Host.ActiveObjects().SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled).ToArray(); } }
		public static Camera main { get { return allCameras.FirstOrDefault(c => c.gameObject.tag == "MainCamera"); } }
	}

	public class Renderer : Component
	{
		Material own;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }

		public Material material {
			get {
				if (own == null) own = sharedMaterial == null ? new Material((Shader)null) : new Material(sharedMaterial);
				sharedMaterial = own;
				return own;
			}
			set { own = sharedMaterial = value; }
		}

		public Bounds bounds {
			get {
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = new Color(1, 1, 1, 1);
		public Sprite sprite { get; set; }
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public Vector2[] uv { get; set; }
		public int[] triangles { get; set; }
		public Vector3[] normals { get; private set; }

		public void RecalculateNormals()
		{
			normals = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3) {
				Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
				Vector3 u = b - a, v = c - a;
				Vector3 n = new Vector3(u.y * v.z - u.z * v.y, u.z * v.x - u.x * v.z, u.x * v.y - u.y * v.x);
				foreach (int k in new[] { triangles[i], triangles[i + 1], triangles[i + 2] }) normals[k] = normals[k] + n;
			}
			for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			mainTexture = source.mainTexture;
			floats = new Dictionary<string, float>(source.floats);
		}

		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return floats.TryGetValue(name, out float value) ? value : 0; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		/// <summary>A blank texture of the image's size, read from its PNG or JPEG header; 8 x 8 for anything else.</summary>
		internal static Texture2D Decode(byte[] b)
		{
			int w = 8, h = 8;
			if (b.Length > 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') {
				w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
				h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
			} else if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8) {
				for (int i = 2; i + 8 < b.Length && b[i] == 0xFF; i += 2 + (b[i + 2] << 8 | b[i + 3])) {
					if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xCF && b[i + 1] != 0xC4 && b[i + 1] != 0xC8 && b[i + 1] != 0xCC) {
						h = b[i + 5] << 8 | b[i + 6];
						w = b[i + 7] << 8 | b[i + 8];
						break;
					}
				}
			}
			return new Texture2D(w, h);
		}

		public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
		public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
		public void Apply() { }
	}

	public class RenderTexture : Texture { }

	public class Sprite : Object { }

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	public class Canvas : Behaviour { }

	public static class LayerMask
	{
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		public static string LayerToName(int layer) { return layer >= 0 && layer < builtIn.Length ? builtIn[layer] : ""; }
	}

	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!enabled || !gameObject.activeInHierarchy) return false;
			return LocalRaycast(ray, ref hitInfo) && hitInfo.distance <= maxDistance;
		}

		internal abstract bool LocalRaycast(Ray ray, ref RaycastHit hitInfo);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override bool LocalRaycast(Ray ray, ref RaycastHit hitInfo)
		{
			Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
			float[] origin = { o.x, o.y, o.z }, dir = { d.x, d.y, d.z }, half = { size.x / 2, size.y / 2, size.z / 2 };
			float enter = 0, exit = float.MaxValue;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(dir[i]) < 1e-9f) {
					if (Math.Abs(origin[i]) > half[i]) return false;
					continue;
				}
				float t1 = (-half[i] - origin[i]) / dir[i], t2 = (half[i] - origin[i]) / dir[i];
				enter = Math.Max(enter, Math.Min(t1, t2));
				exit = Math.Min(exit, Math.Max(t1, t2));
				if (enter > exit) return false;
			}
			hitInfo.point = transform.TransformPoint(o + d * enter + center);
			hitInfo.distance = (hitInfo.point - ray.origin).magnitude;
			return true;
		}
	}
}
