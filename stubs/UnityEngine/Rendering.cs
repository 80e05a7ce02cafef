// Stand-in for UnityEngine's rendering types: cameras (with a real projection), lights, renderers,
// materials, textures with pixel storage, sprites, particle systems and gizmos. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = Vector3.Normalize(direction);
		}
	}

	/// <summary>
	/// Projects between the world and the screen (Screen.width × Screen.height) from the camera
	/// transform, as a perspective or orthographic camera looking along its forward axis.
	/// </summary>
	public class Camera : Behaviour
	{
		private const float NearClipPlane = 0.3f;

		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;

		/// <summary>
		/// The first enabled camera tagged "MainCamera", else the first enabled camera in the scene.
		/// </summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (!camera.enabled)
					{
						continue;
					}
					if (camera.gameObject.CompareTag("MainCamera"))
					{
						return camera;
					}
					if (first == null)
					{
						first = camera;
					}
				}
				return first;
			}
		}

		private float Aspect
		{
			get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; }
		}

		/// <summary>Half the view's height at distance 1 (perspective) or in world units (orthographic).</summary>
		private float HalfHeight
		{
			get { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0); }
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Quaternion rotation = transform.rotation;
			Vector3 right = rotation * Vector3.right;
			Vector3 up = rotation * Vector3.up;
			Vector3 forward = rotation * Vector3.forward;
			float ndcX = Screen.width > 0 ? position.x / Screen.width * 2f - 1f : 0f;
			float ndcY = Screen.height > 0 ? position.y / Screen.height * 2f - 1f : 0f;
			float halfHeight = HalfHeight;
			Vector3 offset = right * (ndcX * halfHeight * Aspect) + up * (ndcY * halfHeight);
			if (orthographic)
			{
				return new Ray(transform.position + offset + forward * NearClipPlane, forward);
			}
			Vector3 direction = forward + offset;
			return new Ray(transform.position + direction * NearClipPlane, direction);
		}

		/// <summary>Screen x, y in pixels and z as the distance along the camera's forward axis.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Quaternion rotation = transform.rotation;
			Vector3 d = position - transform.position;
			float x = Vector3.Dot(d, rotation * Vector3.right);
			float y = Vector3.Dot(d, rotation * Vector3.up);
			float z = Vector3.Dot(d, rotation * Vector3.forward);
			float halfHeight = orthographic ? HalfHeight : HalfHeight * z;
			if (halfHeight == 0f)
			{
				return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, z);
			}
			float ndcX = x / (halfHeight * Aspect);
			float ndcY = y / halfHeight;
			return new Vector3((ndcX + 1f) * 0.5f * Screen.width, (ndcY + 1f) * 0.5f * Screen.height, z);
		}
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public float range = 10f;
	}

	/// <summary>
	/// Holds a material; a renderer without one gets a blank material on first use.
	/// </summary>
	public class Renderer : Component
	{
		public bool enabled = true;

		private Material m_Material;

		public Material material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = new Material();
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
			}
		}
	}

	/// <summary>
	/// Colour, texture scale and named textures. A blank material (missing art) carries a blank
	/// readable main texture.
	/// </summary>
	public class Material : Object
	{
		public Color color = Color.white;
		public Vector2 mainTextureScale = new Vector2(1f, 1f);

		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		internal Material()
		{
			textures["_MainTex"] = new Texture2D(4, 4);
		}

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTextureScale = source.mainTextureScale;
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Texture GetTexture(string name)
		{
			Texture texture;
			textures.TryGetValue(name, out texture);
			return texture;
		}

		public void SetTexture(string name, Texture value)
		{
			textures[name] = value;
		}
	}

	public enum FilterMode { Point }

	public enum TextureWrapMode { Repeat, Clamp }

	public abstract class Texture : Object
	{
		public abstract int width { get; }
		public abstract int height { get; }
		public FilterMode filterMode;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
	}

	/// <summary>
	/// A readable texture: pixels stored row by row from the bottom left; new pixels are clear.
	/// </summary>
	public class Texture2D : Texture
	{
		private readonly int m_Width;
		private readonly int m_Height;
		private Color[] pixels;

		/// <summary>A blank texture: what an unassigned texture field (missing art) gets.</summary>
		private Texture2D() : this(32, 32)
		{
		}

		public Texture2D(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			pixels = new Color[width * height];
		}

		public override int width { get { return m_Width; } }
		public override int height { get { return m_Height; } }

		/// <summary>Coordinates outside the texture wrap or clamp per wrapMode.</summary>
		public Color GetPixel(int x, int y)
		{
			if (pixels.Length == 0)
			{
				return new Color(0f, 0f, 0f, 0f);
			}
			if (wrapMode == TextureWrapMode.Clamp)
			{
				x = Mathf.Clamp(x, 0, m_Width - 1);
				y = Mathf.Clamp(y, 0, m_Height - 1);
			}
			else
			{
				x = ((x % m_Width) + m_Width) % m_Width;
				y = ((y % m_Height) + m_Height) % m_Height;
			}
			return pixels[y * m_Width + x];
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		/// <summary>Pixels outside the texture are ignored.</summary>
		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && x < m_Width && y >= 0 && y < m_Height)
			{
				pixels[y * m_Width + x] = color;
			}
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != pixels.Length)
			{
				throw new ArgumentException("Array size must be at least width*height");
			}
			pixels = (Color[])colors.Clone();
		}

		/// <summary>Nothing is uploaded; the pixels are already current.</summary>
		public void Apply()
		{
		}
	}

	public class Sprite : Object
	{
		public Rect rect { get; private set; }

		internal Sprite()
		{
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite sprite = new Sprite();
			sprite.rect = rect;
			return sprite;
		}
	}

	public class ParticleSystem : Component
	{
		private float m_Duration = 5f;
		private float m_StartLifetimeMultiplier = 5f;

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		/// <summary>A view on the particle system's main settings.</summary>
		public struct MainModule
		{
			private readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public float duration
			{
				get { return system.m_Duration; }
			}

			public float startLifetimeMultiplier
			{
				get { return system.m_StartLifetimeMultiplier; }
			}
		}
	}

	/// <summary>Scene-view drawing: does nothing here.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}
	}
}
