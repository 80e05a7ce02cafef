// Stand-in for TextMesh Pro (TMPro): text components and font assets that hold their state without drawing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : Object
	{
	}

	public abstract class TMP_Text : Graphic
	{
		private string m_text = "";

		public virtual string text
		{
			get { return m_text; }
			set { m_text = value ?? ""; }
		}

		public TMP_FontAsset font;

		public float fontSize = 36f;
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TMP_InputField : Selectable
	{
		private string m_Text = "";

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}
}
