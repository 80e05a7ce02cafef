// Stand-in for UnityEngine.EventSystems: the event system, pointer data and handler interfaces (no UI raycasting).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Base of the UI components.
	/// </summary>
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	/// <summary>
	/// The scene's event system. Nothing draws UI here, so a UI raycast hits nothing.
	/// </summary>
	public class EventSystem : UIBehaviour
	{
		private static EventSystem s_current;

		/// <summary>
		/// The last enabled event system; when the scene has none, one is made on first use.
		/// </summary>
		public static EventSystem current
		{
			get
			{
				if (s_current == null)
				{
					s_current = new GameObject("EventSystem").AddComponent<EventSystem>();
				}
				return s_current;
			}
		}

		protected virtual void OnEnable()
		{
			s_current = this;
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}
	}

	public class PointerEventData
	{
		public Vector2 position;

		public PointerEventData(EventSystem eventSystem)
		{
		}
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}

	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerEnterHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IDropHandler
	{
		void OnDrop(PointerEventData eventData);
	}
}
