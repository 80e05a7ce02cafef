/*
 * Stacks toast items in a container. The AddToast overloads all end in the four-argument version,
 * which creates the item, puts it at the top of the list and refreshes the layout; Reset clears
 * every toast.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    using UnityEngine.UI;

    public class ToastPanel : MonoBehaviour
    {
        public Transform container_toast;
        public ToastListItem toastPrefab;
        public VerticalLayoutGroup verticalLayoutGroup;

        /// <summary>
        /// Unity also calls a method named Reset in the editor when the component is added or
        /// reset.
        /// </summary>
        public void Reset()
        {
            DestroyChildGameObject(container_toast);
        }

        public void AddToast(string message)
        {
            AddToast(message, 3f, ToastType.normal, "smallicon_1");
        }

        /// <summary>
        /// A call with only a message and a type binds here rather than to the overload that also
        /// takes timeToLive, because C# prefers the candidate that needs no omitted optional
        /// arguments.
        /// </summary>
        public void AddToast(string message, ToastType toastType = ToastType.normal)
        {
            AddToast(message, 3f, toastType, "smallicon_1");
        }
        public void AddToast(string message, ToastType toastType = ToastType.normal, float timeToLive = 3f)
        {
            AddToast(message, timeToLive, toastType, "smallicon_1");
        }
        public void AddToast(string message, float timeToLive = 3f, ToastType toastType = ToastType.normal, string icon = "smallicon_1")
        {
            
            var item = Instantiate(toastPrefab);
            // SetParent keeps world placement by default, so scale and local position are reset
            // afterwards; SetAsFirstSibling puts the newest toast at the top.
            item.transform.SetParent(container_toast);
            item.transform.SetAsFirstSibling();
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector2.zero;
            item.InitToastListItem(message, timeToLive, toastType, icon);
            
            // Canvases are flushed first so the vertical layout pass uses the new item's size.
            Canvas.ForceUpdateCanvases();
            verticalLayoutGroup.enabled = false;
            verticalLayoutGroup.SetLayoutVertical();
            verticalLayoutGroup.enabled = true;
            
        }

        public void DestroyChildGameObject(Transform parent)
        {
            // Children are gathered into a list before destroying them, and Destroy takes effect
            // at the end of the frame, so they are still present during this frame.
            List<GameObject> childGameObjects = new List<GameObject>();
            foreach (Transform child in parent)
            {
                childGameObjects.Add(child.gameObject);
            }
            childGameObjects.ForEach(child => { Destroy(child); });
        }
    }
}
