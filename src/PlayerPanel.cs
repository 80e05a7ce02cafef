/*
 * Shows the player profile panel in the lobby with level and experience, user code, linked social
 * account, and the registration and last sync dates. Opening and closing switch the lobby
 * manager's scene state and toggle visibility through a CanvasGroup, and the contents are refilled
 * from PlayerManager on every open. The panel can also copy the player id to the system clipboard,
 * and it can log out of both social providers before reloading the main scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using TMPro;
using SYNONEX;
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Amazon.CognitoIdentity;
using Amazon.Runtime;
using Amazon;
using Amazon.CognitoSync.SyncManager;
using Amazon.CognitoSync.SyncManager.Internal;
using Newtonsoft.Json;
using Google;
using Facebook.Unity;

namespace EllaLor
{
    public class PlayerPanel : MonoBehaviour
    {
        /// <summary>
        /// Found by tag on first use and cached; the lookup repeats only while the field is null.
        /// </summary>
        LobbyManager _lm;
        public LobbyManager lm
        {
            get
            {
                if (_lm == null)
                {
                    _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return _lm;
            }
        }

        public CanvasGroup canvasGroup;
        public Transform transform_panelbody;
        public Button button_close;
        public Animator animator;
        public Slider slider_playerexp;
        public TextMeshProUGUI text_playerlevel;
        public TextMeshProUGUI text_playerexp;
        public LanguageComponent lc_playerexp;
        public Text text_username;
        public TextMeshProUGUI text_usercode;
        public TextMeshProUGUI text_socialname;
        public TextMeshProUGUI text_lastsynctime;
        public TextMeshProUGUI text_registrationdate;
        public Button button_copyusercode;
        public Button button_logout;
        public Image image_social;
        public Sprite sprite_facebook;
        public Sprite sprite_google;
        public TextMeshProUGUI text_sociallabel;
        public LanguageComponent lc_sociallabel;

        /// <summary>
        /// Listeners are attached once, in Awake. Closing through the button also resumes the game,
        /// while calling ClosePlayerPanel directly does not.
        /// </summary>
        void Awake()
        {
            button_close.onClick.AddListener(delegate ()
            {
                ClosePlayerPanel();
                GameManager.Instance.ResumeGame();
            });

            button_copyusercode.onClick.AddListener(delegate ()
            {
                ProcessCopyUserCode();
            });

            button_logout.onClick.AddListener(delegate ()
            {
                ProcessLogout();
            });
        }

        public void OpenPlayerPanel()
        {
            lm.lobbySceneState = LobbySceneState.player;
            SetPlayerPanelActive(true);
            InitPlayerPanel();
        }

        public void ClosePlayerPanel()
        {
            lm.lobbySceneState = LobbySceneState.root;
            SetPlayerPanelActive(false);
        }

        /// <summary>
        /// Visibility uses only alpha and blocksRaycasts, so the GameObject stays active and a
        /// hidden panel takes no pointer input.
        /// </summary>
        void SetPlayerPanelActive(bool value)
        {
            if (value)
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

        void InitPlayerPanel()
        {
            text_username.text = PlayerManager.Instance.playerData.Name;
            text_usercode.text = PlayerManager.Instance.playerData.PlayerId;

            text_playerlevel.text = PlayerManager.Instance.playerData.Level.ToString();
            // At or above the maximum level the exp text is replaced by a translated label and the
            // slider is left as it was.
            if (PlayerManager.Instance.playerData.Level >= RepositoryManager.playerMaxLevel)
            {
                text_playerexp.text = LanguageManager.Instance.GetTranslate("ui_maxlevel");
                lc_playerexp.UpdateFontSize();
                lc_playerexp.UpdateFontType();
            }
            else
            {
                PlayerUpgrade currentPlayerUpgrade = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level);
                PlayerUpgrade nextPlayerUpgrade = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level + 1);
                // The text shows total exp against the next level's threshold, while the slider
                // shows progress within the current level. Thresholds of 100 and 250 with 160 exp
                // give "160/250" and a slider at 60 of 150.
                text_playerexp.text = PlayerManager.Instance.playerData.Exp.ToString() + "/" + nextPlayerUpgrade.exp.ToString();
                slider_playerexp.maxValue = nextPlayerUpgrade.exp - currentPlayerUpgrade.exp;
                slider_playerexp.value = PlayerManager.Instance.playerData.Exp - currentPlayerUpgrade.exp;
            }

            // Facebook takes precedence over Google. With neither id set, the icon and label keep
            // whatever they showed before, though the font refresh below still runs.
            if (PlayerManager.Instance.playerData.FacebookId != null &&
                !PlayerManager.Instance.playerData.FacebookId.Equals(String.Empty))
            {
                image_social.sprite = sprite_facebook;
                text_sociallabel.text = LanguageManager.Instance.GetTranslate("ui_facebookconnect");
            }
            else if (PlayerManager.Instance.playerData.GoogleId != null &&
                     !PlayerManager.Instance.playerData.GoogleId.Equals(String.Empty))
            {
                image_social.sprite = sprite_google;
                text_sociallabel.text = LanguageManager.Instance.GetTranslate("ui_googleconnect");
            }

            lc_sociallabel.UpdateFontSize();
            lc_sociallabel.UpdateFontType();

            // DateTime.Parse uses the current culture and throws if the stored string cannot be
            // parsed.
            DateTime dateTime = DateTime.Parse(PlayerManager.Instance.playerData.CreationDateTime);
            text_registrationdate.text = dateTime.ToString("MM/dd/yyyy");
            
            text_lastsynctime.text = PlayerManager.Instance.lastSyncTime.ToString("MM/dd/yyyy h:mm:ss");

            text_socialname.text = PlayerManager.Instance.socialName;
        }

        void ProcessLogout()
        {
            Debug.Log("PlayerPanel.ProcessLogout()");

            // Google auto-login is switched off and the stored ids and login flags are cleared
            // before both SDK sign-outs; the credentials are cleared last.
            GameManager.Instance.SetGoogleAutoLogin(false);

            SyncManager.Instance.googleUserId = String.Empty;
            SyncManager.Instance.facebookUserId = String.Empty;

            SyncManager.Instance.isFBLoggedIn = false;
            SyncManager.Instance.isGGLoggedIn = false;

            Facebook.Unity.FB.LogOut();

            Debug.Log("GoogleSignIn.DefaultInstance.SignOut()");
            GoogleSignIn.DefaultInstance.SignOut();

            SyncManager.Instance.credentials.Clear();

            // The game is resumed before the main scene loads, in the same way the close button
            // resumes it.
            GameManager.Instance.ResumeGame();
            GameManager.Instance.LoadMainScene();
        }

        void ProcessCopyUserCode()
        {
            ClipboardHelper.clipBoard = PlayerManager.Instance.playerData.PlayerId;
        }
    }

    /// <summary>
    /// Wraps Unity's GUIUtility.systemCopyBuffer, which reads and writes the operating system
    /// clipboard.
    /// </summary>
    public class ClipboardHelper
   {
       public static string clipBoard
       {
           get
           {
               return GUIUtility.systemCopyBuffer;
           }
           set
           {
               GUIUtility.systemCopyBuffer = value;
           }
       }
   }
}
