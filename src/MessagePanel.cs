/*
 * Runs a reusable lobby message dialog with a title, a message, an optional icon, an optional
 * close button and up to two action buttons. OpenMessagePanel saves the caller's lobby state,
 * stores three callbacks, switches the lobby to the message state and lays out the dialog. Any of
 * the three buttons first closes the panel, which restores the saved state, and only then runs its
 * stored callback. The panel is shown and hidden through its canvas group rather than by
 * deactivating the object.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace EllaLor
{
    public class MessagePanel : MonoBehaviour
    {
        #region Field

        private LobbyManager _lm;

        /// <summary>
        /// These are shared button colors; an action button opened without a color falls back to
        /// color_buttondefault.
        /// </summary>
        static public Color color_buttondefault = new Color(0.91f, 0.91f, 0.88f, 1f);
        static public Color color_buttonred = new Color(1f, 0.28f, 0.28f, 1f);
        static public Color color_buttonblue = new Color(0.31f, 0.69f, 1f, 1f);
        
        /// <summary>
        /// Each OpenMessagePanel call overwrites all three callbacks, setting null where none is
        /// given.
        /// </summary>
        private System.Action buttonActionClose;

        private System.Action buttonActionA;
        private System.Action buttonActionB;

        /// <summary>
        /// This is the lobby state that CloseMessagePanel restores.
        /// </summary>
        public LobbySceneState beforeState;

        #endregion

        #region Properties
        
        public CanvasGroup canvasGroup;
        public LobbyManager lm
        {
            get
            {
                if (_lm == null) _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                return _lm;
            }
        }
        public Transform transform_panelbody;
        public RectTransform recttransform_panelbg;
        public Button button_close;

        public TextMeshProUGUI text_title;
        public TextMeshProUGUI text_message;
        public LanguageComponent lc_title;
        public LanguageComponent lc_message;
        public RectTransform recttransform_message;

        public Image image_icon;
        public GameObject wrapper_icon;

        public GameObject wrapper_button;
        public Button button_a;
        public Button button_b;

        public Image image_button_a;
        public Image image_button_b;

        public TextMeshProUGUI text_buttontitle_a;
        public TextMeshProUGUI text_buttontitle_b;

        public LanguageComponent lc_buttontitle_a;
        public LanguageComponent lc_buttontitle_b;

        #endregion

        #region Unity Method

        private void Awake()
        {
            button_close.onClick.AddListener(() =>
            {
                // Closing runs before the callback, so a callback that opens another message is
                // not hidden by this close, and that message records the restored state.
                CloseMessagePanel();
                if (buttonActionClose != null) buttonActionClose();
            });

            button_a.onClick.AddListener(() =>
            {
                CloseMessagePanel();
                if (buttonActionA != null) buttonActionA();
            });
            button_b.onClick.AddListener(() =>
            {
                CloseMessagePanel();
                if (buttonActionB != null) buttonActionB();
            });
        }

        #endregion

        #region Encapsulation Method

        public void OpenMessagePanel(
            LobbySceneState state, 
            string title, string message, 
            bool hasCloseButton = true, System.Action buttonActionClose = null,
            bool hasIcon = false, string iconName = "",
            bool hasButtonA = false, string buttonTitleA = "", Color? buttonColorA = null, System.Action buttonActionA = null,
            bool hasButtonB = false, string buttonTitleB = "", Color? buttonColorB = null, System.Action buttonActionB = null
            )
        {
            // The caller's state is saved before the lobby is switched to the message state, so
            // closing can return to it.
            beforeState = state;

            this.buttonActionClose = buttonActionClose;

            this.buttonActionA = buttonActionA;
            this.buttonActionB = buttonActionB;

            lm.lobbySceneState = LobbySceneState.message;
            SetMessagePanelActive(true);

            text_title.text = title;
            lc_title.UpdateFontSize();
            lc_title.UpdateFontType();

            text_message.text = message;
            lc_message.UpdateFontSize();
            lc_message.UpdateFontType();

            button_close.gameObject.SetActive(hasCloseButton);

            button_a.gameObject.SetActive(hasButtonA);
            button_b.gameObject.SetActive(hasButtonB);

            // A nullable Color lets null mean the default: passing color_buttonred gives a red
            // button, and passing nothing gives color_buttondefault.
            image_button_a.color = buttonColorA != null ? (Color)buttonColorA : color_buttondefault;
            image_button_b.color = buttonColorB != null ? (Color)buttonColorB : color_buttondefault;

            // With no action buttons, the button row is hidden and the background shrinks from 330
            // to 270 units tall; the width is 547 in both cases.
            if (!hasButtonA && !hasButtonB)
            {
                wrapper_button.SetActive(false);
                recttransform_panelbg.sizeDelta = new Vector2(547f, 270f);
            }
            else
            {
                wrapper_button.SetActive(true);
                recttransform_panelbg.sizeDelta = new Vector2(547f, 330f);
            }

            wrapper_icon.SetActive(hasIcon);

            // The icon layout is used only when an icon is requested and a name is given. If
            // hasIcon is true but the name is empty, the icon wrapper still shows while the
            // message keeps its full-width layout.
            if (hasIcon && (!iconName.Equals(string.Empty)))
            {
                image_icon.sprite = SpriteManager.Instance.GetSprite(iconName);
                image_icon.SetNativeSize();
                // Relative to its anchors, the message narrows by 177 and moves right by 88.5,
                // which is half of 177. Its right edge stays in place and the left 177 units are
                // left for the icon.
                recttransform_message.sizeDelta = new Vector2(-177f, 0f);
                recttransform_message.anchoredPosition = new Vector2(88.5f, 0f);
                // Setting localPosition last overrides the anchored y, giving -86 while keeping x
                // at 88.5.
                recttransform_message.transform.localPosition = new Vector3(88.5f, -86f, 0f);
            }
            else
            {
                recttransform_message.sizeDelta = new Vector2(0f, 0f);
                recttransform_message.anchoredPosition = new Vector2(0f, 0f);
                recttransform_message.transform.localPosition = new Vector3(0f, -86f, 0f);
            }

            // Titles and fonts are updated only for buttons that are shown, so a hidden button
            // keeps its earlier title.
            if (hasButtonA)
            {
                text_buttontitle_a.text = buttonTitleA;
                lc_buttontitle_a.UpdateFontSize();
                lc_buttontitle_a.UpdateFontType();
            }

            if (hasButtonB)
            {
                text_buttontitle_b.text = buttonTitleB;
                lc_buttontitle_b.UpdateFontSize();
                lc_buttontitle_b.UpdateFontType();
            }            
        }

        public void CloseMessagePanel()
        {
            lm.lobbySceneState = beforeState;
            SetMessagePanelActive(false);
        }

        private void SetMessagePanelActive(bool value)
        {
            // Alpha and raycast blocking are used instead of deactivating the object, so the
            // listeners added in Awake stay attached while the hidden panel lets clicks pass
            // through.
            if (value)
            {
                canvasGroup.alpha = 1f;
                canvasGroup.blocksRaycasts = true;
            }
            else
            {
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
            }
        }

        public void InitTelsatro(int age, string name, bool isMan = true)
        {

        }

        #endregion
    }
}
