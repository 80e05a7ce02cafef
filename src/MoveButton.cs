/*
 * Forwards pointer presses on a UI button to the InputManager as a held or released state for one
 * direction. Pointer down sets the direction held. Pointer up, or dragging the pointer off the
 * button, releases it, so leaving the button cannot leave a move stuck on. The InputManager is
 * looked up lazily on the object tagged PlayManager and then cached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class MoveButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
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

        public Direction buttonDirection;
        public Button button;

        public void OnPointerDown(PointerEventData eventData)
        {            
            im.SetMoveButton(buttonDirection, true);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            im.SetMoveButton(buttonDirection, false);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            im.SetMoveButton(buttonDirection, false);
        }

        /// <summary>
        /// Does nothing, so sliding back onto the button does not resume a press.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {

        }


    }

}
