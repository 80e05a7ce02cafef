/*
 * Sends a press on this object straight to the scene's InputManager as this button's ActionSignal,
 * finding that manager lazily on first use.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace EllaLor {
    public class ActionButton : MonoBehaviour, IPointerDownHandler
    {
        private InputManager _im = null;
        public InputManager im {
            get {
                if (_im == null) {
                    // Looked up once and cached, so an object tagged PlayManager with an
                    // InputManager must exist by the first press.
                    _im = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<InputManager>();
                }
                return _im;
            }
            
        } 
        public ActionSignal buttonAction;
        public Button button;

        public void OnPointerDown(PointerEventData eventData){
            im.ProcessAction(buttonAction);
        }
    }
}
