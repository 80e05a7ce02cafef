/*
 * Shows the installed and latest client versions and sends the player to the store listing when
 * the update button is pressed. InitClientUpdatePanel only fills the two texts, and open and close
 * only toggle the CanvasGroup, so callers set the versions before opening the panel.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace EllaLor
{
    public class ClientUpdatePanel : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        public Transform transform_panelbody;
        public Button  button_updateclient;
        public TextMeshProUGUI text_currentclientversion;
        public TextMeshProUGUI text_latestclientversion;

        private string applicationStoreUrl = "market://details?id=com.privanor.ellalor";

        void Awake()
        {
            // Application.OpenURL passes the stored store link to the platform to open.
            button_updateclient.onClick.AddListener( () => { Application.OpenURL(applicationStoreUrl); } );
        }

        public void InitClientUpdatePanel(string currentClientVersion, string latestClientVersion)
        {
            text_currentclientversion.text = currentClientVersion;
            text_latestclientversion.text = latestClientVersion;
        }

        public void OpenClientUpdatePanel()
        {
            SetClientUpdatePanelActive(true);
        }

        public void CloseClientUpdatePanel()
        {
            SetClientUpdatePanelActive(false);
        }

        /// <summary>
        /// Hides without deactivating the GameObject, so the update button listener stays attached.
        /// </summary>
        private void SetClientUpdatePanelActive(bool value)
        {
            if(value)
            {
                canvasGroup.alpha = 1;
                canvasGroup.blocksRaycasts = true;
            }
            else
            {
                canvasGroup.alpha = 0;
                canvasGroup.blocksRaycasts = false;
            }
        }
    }
}
