using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// Ring under a unit or tornado in its camp's colour. The dead ring marks a unit that was
	/// revived and cannot be revived again.
	/// </summary>
	public class UnitFocus : MonoBehaviour
	{
		public Renderer focusRenderer;
		public GameObject deadRing;

		/// <summary>
		/// A pooled focus keeps its ring, so the dead ring is cleared here on every use.
		/// </summary>
		public void InitUnitFocus(Color color)
		{
			focusRenderer.material.color = color;
			SetDeadRingActive(false);
		}

		public void SetDeadRingActive(bool value)
		{
			deadRing.SetActive(value);
		}
	}
}
