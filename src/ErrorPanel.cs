using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    /// <summary>
    /// Modal error dialog of the lobby and of play, showing a server answer's code and message or
    /// a transport error text; it is shown and hidden by alpha, not deactivation.
    /// </summary>
    public class ErrorPanel : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        public Button button_close;
        public TextMeshProUGUI text_code;
        public TextMeshProUGUI text_message;
        public LanguageComponent lc_message;

        private void Awake()
        {
            button_close.onClick.AddListener(() =>
            {
                // A failed stage reward pauses the game before the panel opens, so closing
                // resumes it; elsewhere time already runs and this changes nothing.
                GameManager.Instance.ResumeGame();
                CloseErrorPanel();
            });
        }

        public void OpenErrorPanel()
        {
            SetErrorPanelActive(true);
        }

        public void CloseErrorPanel()
        {
            SetErrorPanelActive(false);
        }

        public void SetErrorMessage(APIResponse response)
        {
            text_code.text = response.code;
            text_message.text = response.message;
            lc_message.UpdateFontSize();
            lc_message.UpdateFontType();
        }

        public void SetErrorMessage(string message)
        {
            text_code.text = string.Empty;
            text_message.text = message;
            lc_message.UpdateFontSize();
            lc_message.UpdateFontType();
        }

        private void SetErrorPanelActive(bool value)
        {
            canvasGroup.alpha = value ? 1f : 0f;
            canvasGroup.blocksRaycasts = value;
        }
    }
}
