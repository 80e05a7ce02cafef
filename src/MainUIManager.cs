/*
 * Drives the title screen's UI: it wires every button in Awake, sets the canvas reference
 * resolution, and routes login, player-name and test actions to SyncManager while showing a
 * processing overlay. Other code then calls Init, the Update*UI methods and the Log helpers to
 * refresh the title sprite, currency counters, player level bar and on-screen dev console. Player
 * values are read from PlayerManager and RepositoryManager rather than passed in, so those
 * singletons must be ready before any Update*UI call. Awake must run first, since it leaves every
 * sub-panel and overlay in its closed or reset state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Facebook.Unity;
using UnityEngine.Advertisements;

namespace EllaLor
{
    public class MainUIManager : MonoBehaviour
    {
        /// <summary>
        /// Cache for the mm property; it stays null until the first access.
        /// </summary>
        private MainManager _mm;
        /// <summary>
        /// Looks up the object tagged "MainManager" on first use and caches its MainManager
        /// component, so later reads skip the scene search; it fails if no object carries that tag.
        /// </summary>
        public MainManager mm
        {
            get
            {
                if (_mm == null)
                {
                    _mm = GameObject.FindGameObjectWithTag("MainManager").GetComponent<MainManager>();
                }
                return this._mm;
            }
        }

        public Canvas canvas;

        [Header("Top UI")]
        public Animator animator_topui;

        [Header("Player Info")]
        public TextMeshProUGUI text_playerlevel;
        public Text text_playername;
        public Slider slider_playerexp;
        public Text text_hello;

        [Header("Player Info")]
        public TextMeshProUGUI text_version;
        /// <summary>
        /// Counts taps on button_copyright; every fifth tap (5, 10, 15…) toggles the Consolation
        /// console.
        /// </summary>
        public int consoleCounter;
        public Button button_copyright;
        // 개발자 옵션 활성화

        [Header("Resources Info")]
        public Animator animator_currency;
        public Animator animator_currency_overui;
        /// <summary>
        /// Each currency has two labels (plain and "2"); the Update methods always write the same
        /// value to both.
        /// </summary>
        public TextMeshProUGUI text_coin;
        public TextMeshProUGUI text_coin2;
        public TextMeshProUGUI text_purplegem;
        public TextMeshProUGUI text_purplegem2;
        public TextMeshProUGUI text_orangegem;
        public TextMeshProUGUI text_orangegem2;

        [Header("Start")]
        public Text testText1;
        public Text testText2;

        [Header("Scene Transition")]
        public SceneTransition sceneTransition;

        [Header("Sync")]
        public Button button_facebooklogin;
        public Button button_googlelogin;
        public GameObject wrapper_login;
        public GameObject wrapper_newplayer;
        public GameObject wrapper_existplayer;
        public InputField input_playername;
        public Text text_newplayername;
        public Text text_newplayernameplaceholder;
        public Button button_playerconfirm;
        public Button button_start;

        [Header("Hire Panel")]
        public Button button_hirepanel;
        public HirePanel panel_hire;

        [Header("Change Panel")]
        public ChangePanel panel_change;

        [Header("Client Update Panel")]
        public ClientUpdatePanel panel_clientupdate;

        [Header("Agree Panel")]
        public AgreePanel panel_agree;

        [Header("Test")]
        public Button button_getplayer;
        public Button button_getformation;
        public Button button_getunitlist;
        public Button button_getitemlist;
        public Button button_importequipment_101_125;
        public Button button_importequipment_126_150;
        public Button button_importequipment_151_175;
        public Button button_importequipment_176_200;
        public Button button_importmaterial;
        public Button button_importconsumable;
        public Button button_importspecificorder;
        public TMP_InputField input_importorder;
        public Button button_equipitem;
        public Button button_unequipitem;
        public Button button_auth;
        public Button button_gettransaction;
        public Button button_rewardad;
        public Button button_updatebg;
        public Button button_loadlobby;

        [Header("Toast Panel")]
        public ToastPanel toastPanel;

        [Header("Title")]
        public Image image_title;
        public Sprite sprite_engtitle;
        public Sprite sprite_kortitle;

        [Header("OverUI")]
        public OverUIPanel resourcesOverUI;
        public OverUIPanel processingOverUI;

        [Header("Dev Console")]
        public GameObject panel_console;
        public Button button_consoleclosebutton;
        public Transform container_console;
        public TextMeshProUGUI listitem_consolemessage;
        public ScrollRect scrollrect_console;
        public TextMeshProUGUI text_devmode;

        /// <summary>
        /// Wires all listeners once, then forces each panel active and immediately closes or resets
        /// it, so the scene starts with them hidden whatever their saved active state.
        /// </summary>
        void Awake()
        {
            // Runs before anything else and logs through AddConsoleMessage, so the console
            // template and container must already be assigned.
            this.SetCanvasResolution();
            input_playername.characterValidation = InputField.CharacterValidation.None;
            // Any edit turns the name and placeholder back to white after OnPressPlayerConfirm has
            // marked them red.
            input_playername.onValueChanged.AddListener((string value) =>
            {
                this.text_newplayername.color = Color.white;
                this.text_newplayernameplaceholder.color = Color.white;
            });
            this.sceneTransition.gameObject.SetActive(true);
            button_start.onClick.AddListener(() =>
            {
                string lastPlayCampaign = PlayerManager.Instance.playerData.LastPlayCampaign;
                mm.LoadLobbyScene();
            });
            button_facebooklogin.onClick.AddListener(() =>
            {
                this.OnPressFacebookLogin();
            });
            button_googlelogin.onClick.AddListener(() =>
            {
                this.OnPressGoogleLogin();
            });
            button_playerconfirm.onClick.AddListener(() =>
            {
                this.OnPressPlayerConfirm();
            });
            button_getplayer.onClick.AddListener(() =>
            {
                this.OnPressGetPlayer();
            });
            button_getformation.onClick.AddListener(() =>
            {
            });
            button_getunitlist.onClick.AddListener(() =>
            {
                this.OnPressGetUnitList();
            });
            button_getitemlist.onClick.AddListener(() =>
            {
                this.OnPressGetItemList();
            });
            button_equipitem.onClick.AddListener(() =>
            {
                this.OnPressEquipItem();
            });
            button_hirepanel.onClick.AddListener(() =>
            {
                this.panel_hire.OpenHirePanel();
            });
            button_importequipment_101_125.onClick.AddListener(() =>
            {
                OnPressImportZentabexItem(101, 125);
            });
            button_importequipment_126_150.onClick.AddListener(() =>
            {
                OnPressImportZentabexItem(126, 150);
            });
            button_importequipment_151_175.onClick.AddListener(() =>
            {
                OnPressImportZentabexItem(151, 175);
            });
            button_importequipment_176_200.onClick.AddListener(() =>
            {
                OnPressImportZentabexItem(176, 200);
            });
            button_importmaterial.onClick.AddListener(() =>
            {
                OnPressImportZentabexItem(1, 25);
            });
            button_importconsumable.onClick.AddListener(() =>
            {
                OnPressImportZentabexItem(301, 325);
            });
            button_importspecificorder.onClick.AddListener(() =>
            {
                // int.Parse throws a FormatException on empty or non-numeric text; a valid number
                // n imports the single-entry range n..n.
                int number = int.Parse(input_importorder.text);
                OnPressImportZentabexItem(number, number);
            });
            button_gettransaction.onClick.AddListener(() =>
            {
                OnPressGetTransaction();
            });

            // Activating before closing lets the panel's close routine run on an active object.
            this.panel_hire.gameObject.SetActive(true);
            this.panel_hire.CloseHirePanel();

            this.panel_change.gameObject.SetActive(true);
            this.panel_change.CloseChangePanel();

            this.panel_clientupdate.gameObject.SetActive(true);
            this.panel_clientupdate.CloseClientUpdatePanel();

            this.panel_agree.gameObject.SetActive(true);
            this.panel_agree.CloseAgreePanel();

            this.resourcesOverUI.gameObject.SetActive(true);
            this.resourcesOverUI.Reset();

            this.processingOverUI.gameObject.SetActive(true);
            this.processingOverUI.Reset();

            this.text_version.text = "Zentabex:Rebirth Version " + Application.version;
            // The dev-mode label and console panel are only shown when SyncManager reports dev
            // mode; otherwise they keep their scene state.
            if (SyncManager.Instance.isDevMode)
            {
                this.text_devmode.gameObject.SetActive(true);
                this.panel_console.SetActive(true);
            }
            button_consoleclosebutton.onClick.AddListener(() =>
            {
                this.panel_console.SetActive(false);
            });

            button_rewardad.onClick.AddListener(() =>
            {
                Debug.Log("MainUIManager.button_rewardad.onClick()");
                // Unity Ads reports the outcome through resultCallback, so the result is handled
                // in GetCoinWithAdCallBack after the ad closes.
                ShowOptions options = new ShowOptions();
                options.resultCallback = this.GetCoinWithAdCallBack;
                AdManager.Instance.ShowAd(options, "rewardedVideo");
            });

            button_copyright.onClick.AddListener(() =>
            {
                consoleCounter++;
                // The modulo check opens or closes the console on every fifth press rather than
                // only the first.
                if (consoleCounter % 5 == 0)
                {
                    Consolation.Console console = mm.GetComponent<Consolation.Console>();
                    console.Toggle();
                }
            });

            button_updatebg.onClick.AddListener(() =>
            {
                mm.SetBackgroundColor(Color.red);
            });
        }

        /// <summary>
        /// Receives the ad outcome and only logs which of Finished, Skipped or Failed came back.
        /// </summary>
        private void GetCoinWithAdCallBack(ShowResult result)
        {
            switch (result) {
				case ShowResult.Finished:
                    Debug.Log("ad finished");
					break;
				case ShowResult.Skipped:
                    Debug.Log("skipped");
					break;
				case ShowResult.Failed:
                    Debug.Log("failed");
					break;
            }
        }

        // Use this for initialization
        public void Init()
        {
            // Closes the scene transition that Awake made active.
            this.sceneTransition.CloseSceneTransition();
            LanguageType languageType = LanguageManager.Instance.GetLanguageTypeFromPref();
            // English and any language type other than Korean fall back to the English title
            // sprite.
            if (languageType == LanguageType.english)
            {
                this.image_title.sprite = this.sprite_engtitle;
            }
            else if (languageType == LanguageType.korean)
            {
                this.image_title.sprite = this.sprite_kortitle;
            }
            else
            {
                this.image_title.sprite = this.sprite_engtitle;
            }
        }

        /// <summary>
        /// Keeps the reference height at 640 and derives the width from the screen's aspect ratio,
        /// clamped to 1136–1280.
        /// </summary>
        void SetCanvasResolution()
        {
            Log("MainUIManager.SetCanvasResolution()");
            Log(Screen.currentResolution.height.ToString());
            Log(Screen.currentResolution.width.ToString());

            int height = 640;
            // Examples: 1920x1080 gives 640 × 1.777… = 1137 after truncation, which is kept;
            // 1024x768 gives 853, raised to 1136; 2436x1125 gives 1385, capped at 1280.
            int width = Mathf.Clamp((int)(height * ((float)Screen.currentResolution.width / (float)Screen.currentResolution.height)), 1136, 1280);
            this.canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(width, height);
        }

        /// <summary>
        /// Updates the coin UI with number animation
        /// </summary>
        /// <para name="delta">increase or decrease amount of coin</para>
        public void UpdateCoinUI(int delta, bool withAnimation)
        {
            // Formats with "n0" (group separators, no decimals) from PlayerManager's current coin
            // total; delta is used only for the animation direction.
            this.text_coin2.text = string.Format("{0:n0}", PlayerManager.Instance.coin);
            this.text_coin.text = string.Format("{0:n0}", PlayerManager.Instance.coin);

            if (withAnimation)
            {
                // A delta of 0 or less fires "coin_down"; both animators get the same trigger so
                // the two displays move together.
                animator_currency.SetTrigger("coin_" + (delta > 0 ? "up" : "down"));
                animator_currency_overui.SetTrigger("coin_" + (delta > 0 ? "up" : "down"));
            }
        }

        /// <summary>
        /// Updates the gem UI with number animation
        /// </summary>
        public void UpdateGemUI(int deltaPurple, int deltaOrange, bool withAnimation)
        {
            // Text always comes from PlayerManager's totals, not from the deltas passed in.
            this.text_purplegem.text = string.Format("{0:n0}", PlayerManager.Instance.purpleGem);
            this.text_purplegem2.text = string.Format("{0:n0}", PlayerManager.Instance.purpleGem);
            this.text_orangegem.text = string.Format("{0:n0}", PlayerManager.Instance.orangeGem);
            this.text_orangegem2.text = string.Format("{0:n0}", PlayerManager.Instance.orangeGem);

            if (withAnimation)
            {
                // Trigger choice: both deltas positive fires "gem_up"; only purple positive fires
                // "purplegem_up"; only orange positive fires "orangegem_up". Inside each branch
                // the tested delta is already positive, so the suffix is "up", and when neither
                // delta is positive no trigger fires.
                if (deltaPurple > 0 && deltaOrange > 0)
                {
                    animator_currency.SetTrigger("gem_" + (deltaPurple > 0 ? "up" : "down"));
                    animator_currency_overui.SetTrigger("gem_" + (deltaPurple > 0 ? "up" : "down"));
                }
                else if (deltaPurple > 0)
                {
                    animator_currency.SetTrigger("purplegem_" + (deltaPurple > 0 ? "up" : "down"));
                    animator_currency_overui.SetTrigger("purplegem_" + (deltaPurple > 0 ? "up" : "down"));
                }
                else if (deltaOrange > 0)
                {
                    animator_currency.SetTrigger("orangegem_" + (deltaOrange > 0 ? "up" : "down"));
                    animator_currency_overui.SetTrigger("orangegem_" + (deltaOrange > 0 ? "up" : "down"));
                }
            }
        }

        /// <summary>
        /// Updates the player level, name and experience UI
        /// </summary>
        public void UpdatePlayerLevelUI(bool withAnimation)
        {
            this.text_playerlevel.text = PlayerManager.Instance.playerData.Level.ToString();
            this.text_playername.text = PlayerManager.Instance.playerData.Name;
            this.text_hello.text = "Hello " + PlayerManager.Instance.playerData.Name;

            // At or above RepositoryManager.playerMaxLevel the exp slider is left as it was.
            if (PlayerManager.Instance.playerData.Level >= RepositoryManager.playerMaxLevel)
            {

            }
            else
            {
                // Shows progress within the current level. For example, if the current level needs
                // 100 exp and the next needs 250, a player with 180 exp gets maxValue 150 and
                // value 80.
                PlayerUpgrade playerUpgrade = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level);
                PlayerUpgrade playerUpgrade_next = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level + 1);
                this.slider_playerexp.maxValue = playerUpgrade_next.exp - playerUpgrade.exp;
                this.slider_playerexp.value = PlayerManager.Instance.playerData.Exp - playerUpgrade.exp;
            }

            if (withAnimation)
            {
            }
        }

        public void OnPressFacebookLogin()
        {
            // The processing overlay is shown before the SDK check. When Facebook isn't
            // initialized, the method only logs an error and SyncManager is not called.
            this.processingOverUI.ShowOverUIPanel(true);

            if (!FB.IsInitialized)
            {
                Debug.LogError("Facebool SDK in not initialized. fix the logic");
            }
            else
            {
                SyncManager.Instance.FBLogin();
            }
        }

        public void OnPressGoogleLogin()
        {
            this.processingOverUI.ShowOverUIPanel(true);
            // The login result comes back through SyncManager; this method only starts it under
            // the overlay.
            SyncManager.Instance.GGLogin();
        }

        public void OnPressPlayerConfirm()
        {
            // An empty name marks the placeholder red, a name outside 2–12 characters marks the
            // typed text red, and each case shows a three-second danger toast and returns before
            // any server call.
            if (input_playername.text.Equals(string.Empty))
            {
                Debug.Log("insert player name");
                this.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_enterplayername"), ToastType.danger, 3.0f);
                this.text_newplayernameplaceholder.color = Color.red;
                return;
            }
            // Length counts UTF-16 code units, so 2 and 12 are both accepted and 1 or 13 are
            // rejected.
            if (input_playername.text.Length < 2 || input_playername.text.Length > 12)
            {
                Debug.Log("player name is too short or long");
                this.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_playernameinvalid"), ToastType.danger, 3.0f);
                this.text_newplayername.color = Color.red;
                return;
            }

            this.processingOverUI.ShowOverUIPanel(true);
            // The name is sent to PutPlayer as Base64 of its UTF-8 bytes, which lets non-ASCII
            // names pass as plain ASCII text.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input_playername.text);
            string base64name = System.Convert.ToBase64String(bytes);
            SyncManager.Instance.PutPlayer(base64name);
        }

        // Test
        public void OnPressGetPlayer()
        {
            this.processingOverUI.ShowOverUIPanel(true);
            // Requests a player by a fixed identifier under the processing overlay.
            SyncManager.Instance.GetPlayer("da19cdb0-de7a-11e7-babd-bdf1f31e955b");
        }

        public void OnPressGetFormation()
        {
        }

        public void OnPressGetUnitList()
        {
        }

        public void OnPressGetItemList()
        {
        }

        public void OnPressEquipItem()
        {
            Debug.Log("MainUIManager.OnPressEquipItem()");
            // Sends a fixed identifier pair to SyncManager.EquipItem, with no overlay shown.
            SyncManager.Instance.EquipItem("6b5c1a40-dff1-11e7-b224-75aa8a6c0788", "have_1");
        }

        /// <summary>
        /// Input a range item to roll randomly
        /// </summary>
        public void OnPressImportZentabexItem(int min, int max)
        {

            // Forwards the inclusive range unchanged; Awake's buttons pass 101–125, 126–150,
            // 151–175, 176–200, 1–25, 301–325, or a single typed number.
            SyncManager.Instance.ImportZentabexItem(min, max);
        }

        public void OnPressAuthTest(string message)
        {
        }

        public void OnPressGetTransaction()
        {
        }

        public void SetTestText(string message)
        {
            this.testText1.text = message;
        }

        public void SetTestText2(string message)
        {
            this.testText2.text = message;
        }

        /// <summary>
        /// Writes a white line to the on-screen console; LogError uses red.
        /// </summary>
        public void Log(string message)
        {
            this.AddConsoleMessage(message, Color.white);
        }

        public void LogError(string message)
        {
            this.AddConsoleMessage(message, Color.red);
        }

        public void AddConsoleMessage(string message, Color color)
        {
            // Clones the list-item template for each message, so every call adds one new child to
            // container_console.
            TextMeshProUGUI newTapText = Instantiate(this.listitem_consolemessage);
            newTapText.text = message;
            newTapText.color = color;
            // SetParent keeps the world transform by default, so scale and local position are
            // reset to make the clone lay out like the template.
            newTapText.transform.SetParent(container_console);
            newTapText.transform.localScale = Vector3.one;
            newTapText.transform.localPosition = Vector2.zero;
            // A normalized position of 0 scrolls the ScrollRect to the bottom so the newest
            // message is visible.
            this.scrollrect_console.verticalNormalizedPosition = 0.0f;
        }
    }
}
