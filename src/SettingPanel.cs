/*
 * Drives the lobby's options screen. Awake wires every button once and fills the version labels,
 * and OpenSettingPanel shows the panel and rebuilds each label from the stored quality, language,
 * music and sound settings. Each toggle reads the current value from its manager, applies the new
 * one and rewrites its localized label before refreshing that label's font. Opening or closing the
 * language, credit, contact or camera sub-panel updates LobbyManager's lobbySceneState and the
 * title, so the lobby state follows the view on screen.
 */
using Consolation;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class SettingPanel : MonoBehaviour
    {
        /// <summary>
        /// Found through the object tagged LobbyManager on first use and cached afterwards.
        /// </summary>
        private LobbyManager _lm;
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
        public TextMeshProUGUI text_title;
        /// <summary>
        /// Each LanguageComponent is paired with a label and gets its font type and size refreshed
        /// right after that label's text changes.
        /// </summary>
        public LanguageComponent lc_title;

        [Header("Quality")]
        public Button button_quality;
        public TextMeshProUGUI text_quality;
        public LanguageComponent lc_quality;

        [Header("Language")]
        public Button button_language;
        public Button button_languageback;
        public GameObject panel_language;
        public TextMeshProUGUI text_language;
        public LanguageComponent lc_language;

        [Header("Camera Zoom")]
        public Button button_camera;
        public Button button_cameraback;
        public GameObject panel_camera;
        public Button button_camerazoom;
        public TextMeshProUGUI text_camerazoom;
        public LanguageComponent lc_camerazoom;
        public Button button_cameraprojection;
        public TextMeshProUGUI text_cameraprojection;
        public LanguageComponent lc_cameraprojection;

        [Header("Music")]
        public Button button_music;
        public TextMeshProUGUI text_music;
        public LanguageComponent lc_music;

        [Header("SFX")]
        public Button button_sfx;
        public TextMeshProUGUI text_sfx;
        public LanguageComponent lc_sfx;

        [Header("Push")]
        public Button button_push;

        [Header("Restore Purchase")]
        public Button button_restorepurchase;

        [Header("Privacy")]
        public Button button_privacy;

        [Header("Terms of service")]
        public Button button_termsofservice;

        [Header("Credit")]
        public Button button_credit;
        public Button button_creditback;
        public GameObject panel_credit;
        public ScrollRect scrollrect_credit;

        [Header("Contact")]
        public Button button_contact;
        public Button button_contactback;
        public GameObject panel_contact;
        /// <summary>
        /// Recipient of the mail drafts built by the contact buttons.
        /// </summary>
        public string contactEmail = "support@studio.example";
        public Button button_contact_type_0;
        public Button button_contact_type_1;
        public Button button_contact_type_2;
        public Button button_contact_type_3;
        public Button button_facebook;
        public Button button_twitter;
        public Button button_discord;

        [Header("Version")]
        public int consoleCounter = 0;
        public Button button_clientversion;
        public TextMeshProUGUI text_databaseversion;
        public TextMeshProUGUI text_clientversion;
        private void Awake()
        {
            // Closing from this button also resumes the game, which CloseSettingPanel alone does
            // not do.
            button_close.onClick.AddListener(() =>
            {
                CloseSettingPanel();
                GameManager.Instance.ResumeGame();
            });

            button_quality.onClick.AddListener(() =>
            {
                ToggleQualityState();
            });

            button_language.onClick.AddListener(() =>
            {
                SetLanguagePanelActive(true);
            });
            button_languageback.onClick.AddListener(() =>
            {
                SetLanguagePanelActive(false);
            });

            button_credit.onClick.AddListener(() =>
            {
                SetCreditPanelActive(true);
            });
            button_creditback.onClick.AddListener(() =>
            {
                SetCreditPanelActive(false);
            });

            button_camera.onClick.AddListener(() =>
            {
                SetCameraPanelActive(true);
            });
            button_cameraback.onClick.AddListener(() =>
            {
                SetCameraPanelActive(false);
            });

            button_camerazoom.onClick.AddListener(() =>
            {
                ToggleCameraZoom();
            });

            button_cameraprojection.onClick.AddListener(() =>
            {
                ToggleCameraProjection();
            });

            button_music.onClick.AddListener(() =>
            {
                ToggleMusicState();
            });
            button_sfx.onClick.AddListener(() =>
            {
                ToggleSFXState();
            });

            button_contact.onClick.AddListener(() =>
            {
                SetContactPanelActive(true);
            });
            button_contactback.onClick.AddListener(() =>
            {
                SetContactPanelActive(false);
            });

            // Each contact type opens a mail draft whose subject is the translated type name and
            // whose body carries the player id, both escaped so spaces and the line break survive
            // in the mailto URL.
            button_contact_type_0.onClick.AddListener(() =>
            {
                string email = contactEmail;
                string subject = MyEscapeURL(LanguageManager.Instance.GetTranslate("ui_contact_type_0"));
                string body = MyEscapeURL("UserCode : " + PlayerManager.Instance.playerData.PlayerId + "\r\n");
                Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
            });

            button_contact_type_1.onClick.AddListener(() =>
            {
                string email = contactEmail;
                string subject = MyEscapeURL(LanguageManager.Instance.GetTranslate("ui_contact_type_1"));
                string body = MyEscapeURL("UserCode : " + PlayerManager.Instance.playerData.PlayerId + "\r\n");
                Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
            });

            button_contact_type_2.onClick.AddListener(() =>
            {
                string email = contactEmail;
                string subject = MyEscapeURL(LanguageManager.Instance.GetTranslate("ui_contact_type_2"));
                string body = MyEscapeURL("UserCode : " + PlayerManager.Instance.playerData.PlayerId + "\r\n");
                Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
            });

            button_contact_type_3.onClick.AddListener(() =>
            {
                string email = contactEmail;
                string subject = MyEscapeURL(LanguageManager.Instance.GetTranslate("ui_contact_type_3"));
                string body = MyEscapeURL("UserCode : " + PlayerManager.Instance.playerData.PlayerId + "\r\n");
                Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
            });

            button_facebook.onClick.AddListener(() =>
            {
                Application.OpenURL("http://####");
            });
            button_twitter.onClick.AddListener(() =>
            {
                Application.OpenURL("https://twitter.com/examplestudio");
            });
            button_discord.onClick.AddListener(() =>
            {
                Application.OpenURL("https://discord.gg/example");
            });

            // Korean as the stored language selects the Korean page; every other language gets the
            // English one.
            button_privacy.onClick.AddListener(() =>
            {
                if(LanguageManager.Instance.GetLanguageTypeFromPref() == LanguageType.korean)
                {
                    Application.OpenURL(AgreePanel.privacypolicy_kor);
                }
                else
                {
                    Application.OpenURL(AgreePanel.privacypolicy_eng);
                }
            });

            button_termsofservice.onClick.AddListener(() =>
            {
                if (LanguageManager.Instance.GetLanguageTypeFromPref() == LanguageType.korean)
                {
                    Application.OpenURL(AgreePanel.termsofservice_kor);
                }
                else
                {
                    Application.OpenURL(AgreePanel.termsofservice_eng);
                }
            });

            button_clientversion.onClick.AddListener(() =>
            {
                consoleCounter++;
                // Every fifth tap toggles the console component on LobbyManager's object, so taps
                // 5 and 10 each flip it.
                if (consoleCounter % 5 == 0)
                {
                    Consolation.Console console = lm.GetComponent<Consolation.Console>();
                    console.Toggle();
                } 
            });

            // Version labels are filled once here and not refreshed when the panel reopens.
            text_databaseversion.text = RepositoryManager.Instance.databaseVersion;
            text_clientversion.text = Application.version;
        }
        /// <summary>
        /// Labels are rebuilt from the stored settings on every open rather than kept from the last
        /// time.
        /// </summary>
        public void OpenSettingPanel()
        {
            lm.lobbySceneState = LobbySceneState.setting;

            SetSettingPanelActive(true);

            int quality = GameManager.Instance.GetQualityFromPref();
            SetQualityState(quality);

            LanguageType languageType = LanguageManager.Instance.GetLanguageTypeFromPref();
            // The language name is translated through a key made of ui_ and the enum name.
            text_language.text = LanguageManager.Instance.GetTranslate("ui_language") + " : " + LanguageManager.Instance.GetTranslate("ui_" + languageType.ToString());
            lc_language.UpdateFontType();
            lc_language.UpdateFontSize();

            SetMusicState(MusicManager.Instance.GetMusicState());

            SetSFXState(SoundManager.Instance.GetSFXState());

            text_title.text = LanguageManager.Instance.GetTranslate("ui_option");
            lc_title.UpdateFontSize();
            lc_title.UpdateFontType();
        }
        public void CloseSettingPanel()
        {
            // Every sub-panel close resets the state to setting, so root has to be assigned last
            // or it would be overwritten.
            SetCreditPanelActive(false);

            SetLanguagePanelActive(false);

            SetSettingPanelActive(false);

            SetContactPanelActive(false);

            lm.lobbySceneState = LobbySceneState.root;
        }
        private void ToggleQualityState()
        {
            int quality = GameManager.Instance.GetQualityFromPref();

            // Only 1 and 5 are switched between; any other stored quality stays unchanged when the
            // button is clicked.
            if (quality == 1)
            {
                SetQualityState(5);
            }
            else if (quality == 5)
            {
                SetQualityState(1);
            }
        }
        public void SetQualityState(int quality)
        {
            GameManager.Instance.SetQuality(quality);
            // Any quality other than 1 is labelled high.
            text_quality.text = LanguageManager.Instance.GetTranslate("ui_quality") + " : " + LanguageManager.Instance.GetTranslate(quality == 1 ? "ui_low" : "ui_high");
            lc_quality.UpdateFontType();
            lc_quality.UpdateFontSize();
        }
        public void SetLanguagePanelActive(bool value)
        {
            panel_language.SetActive(value);

            if(value)
            {
                lm.lobbySceneState = LobbySceneState.setting_language;
                // A sub-panel title appends the sub-panel name to the options title after a dash,
                // and closing restores the plain title.
                text_title.text = LanguageManager.Instance.GetTranslate("ui_option") + " - " + LanguageManager.Instance.GetTranslate("ui_language");
            }
            else
            {
                lm.lobbySceneState = LobbySceneState.setting;
                text_title.text = LanguageManager.Instance.GetTranslate("ui_option");
            }
            lc_title.UpdateFontSize();
            lc_title.UpdateFontType();
        }
        public void SetCreditPanelActive(bool value)
        {
            panel_credit.SetActive(value);

            if (value)
            {
                lm.lobbySceneState = LobbySceneState.setting_credit;
                // A normalized vertical position of 1 scrolls the credits back to the top each
                // time they open.
                scrollrect_credit.verticalNormalizedPosition = 1f;
                text_title.text = LanguageManager.Instance.GetTranslate("ui_option") + " - " + LanguageManager.Instance.GetTranslate("ui_credit");
            }
            else
            {
                lm.lobbySceneState = LobbySceneState.setting;
                text_title.text = LanguageManager.Instance.GetTranslate("ui_option");
            }
            lc_title.UpdateFontSize();
            lc_title.UpdateFontType();
        }
        public void SetContactPanelActive(bool value)
        {
            panel_contact.SetActive(value);

            if (value)
            {
                lm.lobbySceneState = LobbySceneState.setting_contact;
                text_title.text = LanguageManager.Instance.GetTranslate("ui_option") + " - " + LanguageManager.Instance.GetTranslate("ui_contact");
            }
            else
            {
                lm.lobbySceneState = LobbySceneState.setting;
                text_title.text = LanguageManager.Instance.GetTranslate("ui_option");
            }
            lc_title.UpdateFontSize();
            lc_title.UpdateFontType();
        }
        public void SetCameraPanelActive(bool value)
        {
            panel_camera.SetActive(value);

            if (value)
            {
                lm.lobbySceneState = LobbySceneState.setting_camera;
                text_title.text = LanguageManager.Instance.GetTranslate("ui_option") + " - " + LanguageManager.Instance.GetTranslate("ui_camera");

                // Zoom and projection labels are refreshed from GameManager only when the camera
                // panel opens.
                SetCameraZoomButtonText(GameManager.Instance.GetCameraZoom());
                SetCameraProjectionButtonText(GameManager.Instance.IsCameraOrthographic());
            }
            else
            {
                lm.lobbySceneState = LobbySceneState.setting;
                text_title.text = LanguageManager.Instance.GetTranslate("ui_option");
            }
            lc_title.UpdateFontSize();
            lc_title.UpdateFontType();
        }
        private void SetSettingPanelActive(bool value)
        {
            // Hiding by alpha and raycast blocking keeps the GameObject active while the panel
            // becomes invisible and lets clicks pass through it.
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
        private void ToggleCameraZoom()
        {
            int cameraZoom = GameManager.Instance.GetCameraZoom();

            // Zoom levels cycle 0, 1, 2 and back to 0; for example a stored 2 becomes (2+1)%3 = 0.
            int newCameraZoom = (cameraZoom + 1) % 3;

            // The camera controller is changed first, then the value is stored in GameManager so
            // the next GetCameraZoom read matches.
            lm.cc.SetCameraSize(newCameraZoom);
            GameManager.Instance.SetCameraZoom(newCameraZoom);

            SetCameraZoomButtonText(newCameraZoom);
        }
        private void SetCameraZoomButtonText(int cameraZoom)
        {
            // The key is built from the level, so camerazoom_0 through camerazoom_2 must exist in
            // the translations.
            text_camerazoom.text = LanguageManager.Instance.GetTranslate("ui_camerazoom") + " : " + LanguageManager.Instance.GetTranslate("camerazoom_" + cameraZoom);
            lc_camerazoom.UpdateFontSize();
            lc_camerazoom.UpdateFontType();
        }
        private void ToggleCameraProjection()
        {
            bool cameraProjection = GameManager.Instance.IsCameraOrthographic();

            // The current mode is read from the stored flag, not from the camera, and the negated
            // value is applied, saved and shown.
            lm.cc.SetCameraProjection(!cameraProjection);
            GameManager.Instance.SetCameraOrthographic(!cameraProjection);

            SetCameraProjectionButtonText(!cameraProjection);
        }
        private void SetCameraProjectionButtonText(bool isOrthographic)
        {
            text_cameraprojection.text = LanguageManager.Instance.GetTranslate("ui_cameraprojection") + " : " + LanguageManager.Instance.GetTranslate("cameraprojection_" + (isOrthographic ? "orthographic" : "perspective"));
            lc_cameraprojection.UpdateFontSize();
            lc_cameraprojection.UpdateFontType();
        }
        private void ToggleMusicState()
        {
            // The current state comes from MusicManager, so the toggle stays correct even if it
            // was changed elsewhere.
            SetMusicState(!GetMusicState());
        }
        public void SetMusicState(bool value)
        {
            MusicManager.Instance.SetMusicState(value);
            text_music.text = LanguageManager.Instance.GetTranslate("ui_music") + " : " + (value ? LanguageManager.Instance.GetTranslate("ui_on") : LanguageManager.Instance.GetTranslate("ui_off"));
            lc_music.UpdateFontType();
            lc_music.UpdateFontSize();
        }
        public bool GetMusicState()
        {
            return MusicManager.Instance.GetMusicState();
        }
        private void ToggleSFXState()
        {
            SetSFXState(!GetSFXState());
        }
        public void SetSFXState(bool value)
        {
            SoundManager.Instance.SetSFXState(value);
            text_sfx.text = LanguageManager.Instance.GetTranslate("ui_sfx") + " : " + (value ? LanguageManager.Instance.GetTranslate("ui_on") : LanguageManager.Instance.GetTranslate("ui_off"));
            lc_sfx.UpdateFontType();
            lc_sfx.UpdateFontSize();
        }
        public bool GetSFXState()
        {
            return SoundManager.Instance.GetSFXState();
        }

        private string MyEscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }
    }
}
