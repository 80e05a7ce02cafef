/*
 * A single toast entry. It sets its text, font and icon, picks a background color from its type,
 * refreshes its layout, and later triggers its own destroy animation before removing itself.
 */
using UnityEngine;


namespace EllaLor
{
    using UnityEngine.UI;

    public class ToastListItem : MonoBehaviour
    {
        public Image image_bg;
        public Image image_icon;
        public Text text_message;
        public LanguageComponent lc_message;
        public Animator animator;
        public VerticalLayoutGroup verticalLayoutGroup;
        public ContentSizeFitter contentSizeFitter;


        public void InitToastListItem(string message, float timeToLive, ToastType toastType = ToastType.normal, string icon = "smallicon_1")
        {
            text_message.text = message;
            lc_message.UpdateFontSize();
            lc_message.UpdateFontType();
            image_icon.sprite = SpriteManager.Instance.GetSprite(icon);
            // Normal toasts use 50% transparent black. The other listed types take a named color
            // from RepositoryManager, and any type not listed keeps the prefab's color.
            if(toastType == ToastType.normal)
            {
                image_bg.color = new Color(0f, 0f, 0f, 0.5f);
            }else if(toastType == ToastType.success)
            {
                image_bg.color = RepositoryManager.Instance.GetColor("success");
            }else if(toastType == ToastType.warning)
            {
                image_bg.color = RepositoryManager.Instance.GetColor("warning");
            }else if(toastType == ToastType.danger)
            {
                image_bg.color = RepositoryManager.Instance.GetColor("danger");
            }else if(toastType == ToastType.primary)
            {
                image_bg.color = RepositoryManager.Instance.GetColor("primary");
            }else if(toastType == ToastType.info)
            {
                image_bg.color = RepositoryManager.Instance.GetColor("info");
            }else if(toastType == ToastType.message)
            {
                image_bg.color = RepositoryManager.Instance.GetColor("white");
            }
            // Briefly turning the layout group off and calling both layout passes makes the new
            // text size take effect immediately, before the item becomes visible.
            verticalLayoutGroup.enabled = false;
            verticalLayoutGroup.SetLayoutVertical();
            contentSizeFitter.SetLayoutVertical();
            verticalLayoutGroup.enabled = true;
            // Fires one second before timeToLive runs out; for example, with 3 seconds the trigger
            // is set at 2 seconds, leaving one second for the animation.
            Invoke("DestroyAnimation", timeToLive -1f);
        }

        void DestroyAnimation()
        {
            animator.SetTrigger("destroy");
        }

        /// <summary>
        /// DestroyAnimation only sets the trigger, so the toast stays in the scene until this
        /// method runs.
        /// </summary>
        public void ProcessDestroy()
        {
            Destroy(gameObject);
        }
    }
}
