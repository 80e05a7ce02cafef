/*
 * A toggleable panel shown and hidden through its CanvasGroup; isChangePanelOpened tracks the
 * state, so the change button flips it while the close button only hides.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class ChangePanel : MonoBehaviour
    {
        public CanvasGroup canvasGroup;

        public Transform transform_panelbody;

        public Button button_close;

        public Button button_change;

        public ScrollRect scrollrect_change;

        private bool isChangePanelOpened = false;

        /// <summary>
        /// The panel starts hidden.
        /// </summary>
        private void Awake()
        {
            this.CloseChangePanel();
            this.button_close.onClick.AddListener(() =>
            {
                this.CloseChangePanel();
            });
            this.button_change.onClick.AddListener(() =>
            {
                if (this.isChangePanelOpened)
                {
                    this.CloseChangePanel();
                }
                else
                {
                    this.OpenChangePanel();
                }
            });
        }

        /// <summary>
        /// Each opening scrolls the list back to the top.
        /// </summary>
        public void OpenChangePanel()
        {
            this.SetChangePanelActive(true);
            this.scrollrect_change.verticalNormalizedPosition = 1;
        }

        public void CloseChangePanel()
        {
            this.SetChangePanelActive(false);
        }

        /// <summary>
        /// This is the only place the open flag is set, which keeps it in step with the alpha and
        /// raycast blocking.
        /// </summary>
        private void SetChangePanelActive(bool value)
        {
            this.isChangePanelOpened = value;
            if (value)
            {
                this.canvasGroup.alpha = 1;
                this.canvasGroup.blocksRaycasts = true;
            }
            else
            {
                this.canvasGroup.alpha = 0;
                this.canvasGroup.blocksRaycasts = false;
            }
        }
    }
}
