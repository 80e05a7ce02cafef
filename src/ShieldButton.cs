/*
 * Keeps the shield on while the player presses this UI element. Pressing turns it on through the
 * InputManager on the PlayManager object, and releasing or dragging off turns it off.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace EllaLor
{
    public class ShieldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
    {
        private InputManager _im;
        public InputManager im
        {
            get
            {
                if (_im == null)
                {
                    _im = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<InputManager>();
                }

                return _im;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            im.SetShieldStatus(true);
        }
        public void OnPointerUp(PointerEventData eventData)
        {
            im.SetShieldStatus(false);
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            im.SetShieldStatus(false);
        }
        /// <summary>
        /// Re-entering while still pressed does not turn the shield back on.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
        }
    }
}
