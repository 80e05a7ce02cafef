// Stand-in for UnityEngine.UI (uGUI): components that hold their state (text, colour, sprite, value) without drawing.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Base of everything drawn on a canvas; holds its colour.
	/// </summary>
	public abstract class Graphic : UIBehaviour
	{
		private Color m_Color = Color.white;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		/// <summary>Nothing is drawn, so there is no mesh to rebuild.</summary>
		public virtual void SetVerticesDirty()
		{
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite;

		private float m_FillAmount = 1f;

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp(value, 0f, 1f); }
		}

		public void SetNativeSize()
		{
			if (sprite != null)
			{
				RectTransform rectTransform = transform as RectTransform;
				if (rectTransform != null)
				{
					rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
				}
			}
		}
	}

	public class RawImage : Graphic
	{
	}

	public class Text : Graphic
	{
		private string m_Text = "";

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public int fontSize = 14;
		public bool resizeTextForBestFit;
		public int resizeTextMaxSize = 40;

		private TextGenerator m_Generator;

		/// <summary>
		/// Nothing is laid out, so the best-fit size used is taken to be the largest allowed.
		/// </summary>
		public TextGenerator cachedTextGenerator
		{
			get
			{
				if (m_Generator == null)
				{
					m_Generator = new TextGenerator();
				}
				m_Generator.fontSizeUsedForBestFit = resizeTextMaxSize;
				return m_Generator;
			}
		}
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleEvent onValueChanged = new ToggleEvent();

		private bool m_IsOn;

		/// <summary>Setting a different value fires onValueChanged.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
				{
					return;
				}
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ToggleGroup : UIBehaviour
	{
	}

	public class Slider : Selectable
	{
		private float m_MinValue;
		private float m_MaxValue = 1f;
		private float m_Value;

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; Set(m_Value); }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; Set(m_Value); }
		}

		/// <summary>Clamped to the range.</summary>
		public float value
		{
			get { return m_Value; }
			set { Set(value); }
		}

		private void Set(float input)
		{
			m_Value = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
		}
	}

	public class InputField : Selectable
	{
		public enum CharacterValidation { None }

		public class OnChangeEvent : UnityEvent<string>
		{
		}

		public OnChangeEvent onValueChanged = new OnChangeEvent();

		public CharacterValidation characterValidation;

		private string m_Text = "";

		/// <summary>A change fires onValueChanged.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? "";
				if (m_Text == value)
				{
					return;
				}
				m_Text = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;

		public float verticalNormalizedPosition;
	}

	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800, 600);
	}

	public class ContentSizeFitter : UIBehaviour
	{
		public virtual void SetLayoutVertical()
		{
		}
	}

	public class VerticalLayoutGroup : UIBehaviour
	{
		public void SetLayoutVertical()
		{
		}
	}

	/// <summary>
	/// Base of effects that rewrite a graphic's mesh.
	/// </summary>
	public abstract class BaseMeshEffect : UIBehaviour
	{
		public Graphic graphic
		{
			get { return GetComponent<Graphic>(); }
		}

		public abstract void ModifyMesh(VertexHelper vh);
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}

	/// <summary>
	/// A mesh under construction: vertices and triangle indices.
	/// </summary>
	public class VertexHelper
	{
		private readonly List<UIVertex> vertices = new List<UIVertex>();
		private readonly List<int> indices = new List<int>();

		/// <summary>Writes one vertex per triangle corner into stream.</summary>
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int index in indices)
			{
				stream.Add(vertices[index]);
			}
		}

		/// <summary>Adds vertices read as a triangle list.</summary>
		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			for (int i = 0; i < verts.Count; i++)
			{
				indices.Add(vertices.Count);
				vertices.Add(verts[i]);
			}
		}

		public void Clear()
		{
			vertices.Clear();
			indices.Clear();
		}
	}
}

namespace UnityEngine
{
	public class TextGenerator
	{
		public int fontSizeUsedForBestFit;
	}

	public class Canvas : Behaviour
	{
		/// <summary>Layouts are not computed here, so there is nothing to bring up to date.</summary>
		public static void ForceUpdateCanvases()
		{
		}
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool blocksRaycasts = true;
	}
}
