/*
 * Shows a map object only while the pointer is pressed on this UI element. A press activates the
 * map, and either releasing or moving the pointer off the element hides it again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace EllaLor
{
    public class MapButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public Image image_icon;
        public Color color_on;
        public Color color_off;
        public GameObject map;

        public void OnPointerDown(PointerEventData eventData)
        {
            map.SetActive(true);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            map.SetActive(false);
        }

        /// <summary>
        /// Hides the map as soon as the pointer leaves, even if the press is still held.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            map.SetActive(false);
        }
    }
}
