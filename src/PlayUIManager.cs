/*
 * Drives the in-play HUD. Awake sizes the canvas, resets the overlay panels, and wires the pause,
 * auto-spell, auto-spawn, follow-camera, flag and help buttons. Each toggle flips a flag on
 * PlayManager, stores it through GameManager, recolours its button and shows a translated toast.
 * The auto modes also start or stop routines on PlayManager. Init, LoadStage and the Update
 * methods refresh the currency, player level, stage title and buff indicators from PlayerManager
 * and RepositoryManager. The PlayManager is looked up by tag on first use, and toasts go through
 * its UI manager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using SYNONEX;

namespace EllaLor
{
    public class PlayUIManager : MonoBehaviour
    {
        private PlayManager _pm;
        public PlayManager pm
        {
            get
            {
                // Found by tag once and cached. If the tagged object is missing, this throws on
                // first use.
                if (_pm == null) _pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
                return _pm;
            }
        }

        public Canvas canvas;

        [Header("Play Unit Dock")]
        public PlayDockPanel dockPanel;

        [Header("Player Info")]
        public TextMeshProUGUI text_playerlevel;
        public Text text_playername;
        public Slider slider_playerexp;

        [Header("Resources Info")]
        public Animator animator_currency;
        public Animator animator_currency_overui;
        public TextMeshProUGUI text_coin;
        public TextMeshProUGUI text_purplegem;
        public TextMeshProUGUI text_orangegem;
        /// <summary>
        /// These second currency labels are written in the same statements as the first set, so the
        /// two always show the same numbers.
        /// </summary>
        public TextMeshProUGUI text_coin2;
        public TextMeshProUGUI text_purplegem2;
        public TextMeshProUGUI text_orangegem2;

        [Header("Stage Info Panel")]
        public TextMeshProUGUI text_stagename;
        public LanguageComponent lc_stagename;
        public TextMeshProUGUI text_time;
        public StageInfo panel_stageinfo;
        public Button button_stageinfo;

        [Header("Pause Panel")]
        public PausePanel panel_pause;
        public Button button_pause;

        [Header("Error Panel")]
        public ErrorPanel panel_error;

        [Header("Goal Status")]
        public GoalStatus goalStatus;
        [Header("Flag")]
        public Image image_flag;
        public Button button_flag;
        public Flag flag;
        [Header("Follow Camera")]
        public Image image_followcamera;
        public TextMeshProUGUI text_followcamera;
        public Button button_followcamera;
        [Header("Auto Spell")]
        public Image image_autospell;
        public TextMeshProUGUI text_autospell;
        public Button button_autospell;
        [Header("Auto Spawn")]
        public Image image_autospawn;
        public TextMeshProUGUI text_autospawn;
        public Button button_autospawn;
        /// <summary>
        /// A single on/off colour pair is shared by all four toggle buttons.
        /// </summary>
        public Color color_on;
        public Color color_off;

        [Header("Buff")]
        public GameObject updowneffect_spboost;
        public GameObject updowneffect_autospell;
        public GameObject updowneffect_expboost;
        public GameObject updowneffect_coinboost;
        public Image image_spboost;
        public Image image_buffautospell;
        public Image image_expboost;
        public Image image_coinboost;
        public Color color_buffdefault;
        public Color color_buffactivated;

        [Header("Tutorial Helper")]
        public TutorialHelper tutorialHelper;
        public Button button_help;

        [Header("Spoils")]
        public SpoilPanel panel_spoil;

        [Header("Result Panel")]
        public StageResultPanel panel_stageresult;

        [Header("Control Panel")]
        public ControlPanel panel_control;

        [Header("OverUI")]
        public OverUIPanel resourcesOverUI;
        public OverUIPanel processingOverUI;

        [Header("Stage Transition")]
        public StageTransition stageTransition;

        [Header("Dev")]
        public TextMeshProUGUI text_devmode;

        private void Awake()
        {
            SetCanvasResolution();

            // Each panel is switched on and then closed or reset, so every one starts in its
            // closed or reset state whatever its active state was in the scene.
            this.panel_pause.gameObject.SetActive(true);
            this.panel_pause.ClosePausePanel();

            this.panel_error.gameObject.SetActive(true);
            this.panel_error.CloseErrorPanel();

            this.stageTransition.gameObject.SetActive(true);

            this.resourcesOverUI.gameObject.SetActive(true);
            this.resourcesOverUI.Reset();

            this.processingOverUI.gameObject.SetActive(true);
            this.processingOverUI.Reset();

            this.panel_stageresult.gameObject.SetActive(true);
            this.panel_stageresult.Reset();

            this.button_pause.onClick.AddListener(() =>
            {
                GameManager.Instance.PauseGame();

                this.panel_pause.OpenPausePanel();
            });

            this.button_autospell.onClick.AddListener(() =>
            {
                bool isActivated = false;
                {
                    // Time left is the buff's expiry minus the current time, truncated to whole
                    // seconds. For example, 0.9 s left becomes 0 and counts as expired.
                    System.TimeSpan diff = PlayerManager.Instance.GetBuffExpireTime("buff_autospell").Subtract(System.DateTime.Now);
                    int remainingSeconds = (int)diff.TotalSeconds;

                    if (remainingSeconds > 0)
                    {
                        isActivated = true;
                    }
                }   

                if(isActivated == true)
                {
                    AutoSpellToggle();
                }
                else
                {
                    // When the buff has run out, only a five-second info toast is shown and auto
                    // spell stays as it was.
                    this.pm.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_unableautospell"), ToastType.info, 5f);
                }            
            });
            this.button_autospawn.onClick.AddListener(() =>
            {
                AutoSpawnToggle();
            });
            this.button_followcamera.onClick.AddListener(() =>
            {
                FollowCameraToggle();
            });
            this.button_flag.onClick.AddListener(() =>
            {
                UseFlagToggle();
            });

            this.button_help.onClick.AddListener(() =>
            {
                this.pm.uim.toastPanel.AddToast("Show me help overlay!");
            });

            // The dev mode label is only ever switched on here, never off, so outside dev mode it
            // keeps its scene state.
            if(SyncManager.Instance.isDevMode)
            {
                this.text_devmode.gameObject.SetActive(true);
            }
        }

        private void SetCanvasResolution()
        {
            int heightBasePixel = 640;
            // The reference width follows the display's aspect ratio at a height of 640, clamped
            // to 1136–1280. A 1920×1080 screen gives 1137. A 4:3 screen gives 853, which is raised
            // to 1136. A 21:9 screen is capped at 1280.
            int widthBasePixel = Mathf.Clamp((int)(640f * ((float)Screen.currentResolution.width / (float)Screen.currentResolution.height)), 1136, 1280);

            canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(widthBasePixel, heightBasePixel);
        }

        private void AutoSpellToggle()
        {
            Debug.Log("PlayUIManager.AutoSpellToggle()");

            // The flag is flipped first, so GameManager, the button colour and the start/stop call
            // below all see the new value.
            pm.isAutoSpellOn = !pm.isAutoSpellOn;
            GameManager.Instance.SetAutoSpell(pm.isAutoSpellOn);
            SetAutoSpellButtonState(pm.isAutoSpellOn);

            if (pm.isAutoSpellOn == true)
            {
                pm.AutoSpell();

                this.pm.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_autospell_activate"));
            }
            else
            {
                pm.StopAutoSpell();

                this.pm.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_autospell_deactivate"));
            }
        }

        public void SetAutoSpellButtonState(bool value)
        {
            // Both the icon and the label are recoloured. The follow-camera and flag toggles
            // recolour only their image.
            image_autospell.color = (value == true) ? color_on : color_off;
            text_autospell.color = (value == true) ? color_on : color_off;
        }

        private void AutoSpawnToggle()
        {
            pm.isAutoSpawn = !pm.isAutoSpawn;
            GameManager.Instance.SetAutoSpawn(pm.isAutoSpawn);
            SetAutoSpawnButtonState(pm.isAutoSpawn);

            if (pm.isAutoSpawn == true)
            {
                pm.AutoSpawn();

                this.pm.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_autospawn_activate"));
            }
            else
            {
                pm.StopAutoSpawn();

                this.pm.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_autospawn_deactivate"));
            }
        }

        public void SetAutoSpawnButtonState(bool value)
        {
            image_autospawn.color = (value == true) ? color_on : color_off;
            text_autospawn.color = (value == true) ? color_on : color_off;
        }

        private void FollowCameraToggle()
        {
            pm.isFollowCamera = !pm.isFollowCamera;
            GameManager.Instance.SetFollowCamera(pm.isFollowCamera);
            SetFollowCameraButtonState(pm.isFollowCamera);
            // The camera controller keeps its own copy of the setting, so it is updated here as
            // well.
            pm.cc.isFollowCamera = pm.isFollowCamera;

            if (pm.isFollowCamera == true)
            {
                this.pm.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_followcam_activate"));
            }
            else
            {
                this.pm.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_followcam_deactivate"));
            }
        }

        public void SetFollowCameraButtonState(bool value)
        {
            image_followcamera.color = (value == true) ? color_on : color_off;
        }

        private void UseFlagToggle()
        {
            pm.isUseFlag = !pm.isUseFlag;
            GameManager.Instance.SetUseFlag(pm.isUseFlag);
            SetUseFlagButtonState(pm.isUseFlag);

            if (pm.isUseFlag == true)
            {
                this.pm.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_flag_activate"));

                // The on-screen flag object is shown or hidden in step with the setting.
                this.flag.SetFlagActive(true);
            }
            else
            {
                this.pm.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_flag_deactivate"));

                this.flag.SetFlagActive(false);
            }
        }

        public void SetUseFlagButtonState(bool value)
        {
            image_flag.color = (value == true) ? color_on : color_off;
        }

        public void Init()
        {
            // Currency values are refreshed before they are drawn. Zero deltas with false skip
            // every animation trigger.
            PlayerManager.Instance.UpdateCoinAndGemValue();

            UpdateCoinUI(0, false);
            UpdateGemUI(0, 0, false);
            UpdatePlayerLevelUI(false);
        }

        public void LoadStage(StageModel stageData, RoomModel roomData)
        {
            ActModel actData = RepositoryManager.Instance.GetActData(stageData.actId);

            // The title is the translated "act_" + id text, then "- ", then the stage name.
            this.text_stagename.text = LanguageManager.Instance.GetTranslate("act_" + actData.actId.ToString()) + "- " + stageData.stageName;

            // The language component is refreshed after the text is set.
            lc_stagename.UpdateFontSize();
            lc_stagename.UpdateFontType();

            this.goalStatus.InitGoalStatus(roomData);
        }

        public void UpdateCoinUI(int delta, bool withAnimation)
        {
            // The "n0" format groups thousands with no decimals. For example, 12345 becomes
            // "12,345" under a culture that uses commas.
            this.text_coin.text = this.text_coin2.text = string.Format("{0:n0}", PlayerManager.Instance.coin);

            if(withAnimation == true)
            {
                {
                    // Only a positive delta picks "coin_up"; zero or a negative delta picks
                    // "coin_down". The same trigger fires on both animators.
                    string triggerName = "coin_" + ((delta > 0) ? "up" : "down");
                    this.animator_currency.SetTrigger(triggerName);
                    this.animator_currency_overui.SetTrigger(triggerName);
                }
            }
        }

        public void UpdateGemUI(int deltaPurple, int deltaOrange, bool withAnimation)
        {
            this.text_purplegem.text = this.text_purplegem2.text = string.Format("{0:n0}", PlayerManager.Instance.purpleGem);
            this.text_orangegem.text = this.text_orangegem2.text = string.Format("{0:n0}", PlayerManager.Instance.orangeGem);

            if(withAnimation == true)
            {
                // When both gems change, one combined "gem_" trigger uses the sign of the purple
                // delta. For example, +5 purple and -3 orange give "gem_up". With both deltas at
                // zero, no trigger fires.
                if (deltaPurple != 0 && deltaOrange != 0)
                {
                    string triggerName = "gem_" + ((deltaPurple > 0) ? "up" : "down");
                    this.animator_currency.SetTrigger(triggerName);
                    this.animator_currency_overui.SetTrigger(triggerName);
                }
                else if (deltaPurple != 0)
                {
                    string triggerName = "purplegem_" + ((deltaPurple > 0) ? "up" : "down");
                    this.animator_currency.SetTrigger(triggerName);
                    this.animator_currency_overui.SetTrigger(triggerName);
                }
                else if (deltaOrange != 0)
                {
                    string triggerName = "orangegem_" + ((deltaOrange > 0) ? "up" : "down");
                    this.animator_currency.SetTrigger(triggerName);
                    this.animator_currency_overui.SetTrigger(triggerName);
                }
            }
        }

        public void UpdatePlayerLevelUI(bool withAnimation)
        {
            this.text_playerlevel.text = PlayerManager.Instance.playerData.Level.ToString();
            this.text_playername.text = PlayerManager.Instance.playerData.Name;

            // At or above the maximum level the bar is pinned full, so no next-level upgrade is
            // looked up.
            if(PlayerManager.Instance.playerData.Level >= RepositoryManager.playerMaxLevel)
            {
                this.slider_playerexp.maxValue = 1f;
                this.slider_playerexp.value = 1f;
            }
            else
            {
                PlayerUpgrade thisUpgrade = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level);
                PlayerUpgrade nextUpgrade = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level + 1);

                // The bar shows progress within the current level. For example, thresholds of 100
                // and 250 with 160 exp give a max of 150 and a value of 60.
                this.slider_playerexp.maxValue = (nextUpgrade.exp - thisUpgrade.exp);
                this.slider_playerexp.value = (PlayerManager.Instance.playerData.Exp - thisUpgrade.exp);
            }

            if(withAnimation == true)
            {
            }
        }

        public void UpdateBuffButton()
        {
            // Every buff item's time left is checked. Items whose remaining seconds are above zero
            // raise remainingCount. Only the four known ids change an effect object and icon
            // colour.
            List<ShopItemModel> shopItemList = RepositoryManager.Instance.GetShopItemList(ShopItemType.buff);
            int count = shopItemList.Count;
            int remainingCount = 0;

            foreach (ShopItemModel shopItemData in shopItemList)
            {
                System.TimeSpan diff = PlayerManager.Instance.GetBuffExpireTime(shopItemData.shopItemId).Subtract(System.DateTime.Now);
                // The same whole-second truncation as the auto-spell check applies, so under one
                // second left counts as inactive.
                int remainingSeconds = (int)diff.TotalSeconds;

                if (remainingSeconds > 0)
                {
                    remainingCount++;
                }

                if (shopItemData.shopItemId.Equals("buff_spboost"))
                {
                    updowneffect_spboost.SetActive(remainingSeconds > 0);
                    image_spboost.color = remainingSeconds > 0 ? color_buffactivated : color_buffdefault;
                }
                else if (shopItemData.shopItemId.Equals("buff_autospell"))
                {
                    updowneffect_autospell.SetActive(remainingSeconds > 0);
                    image_buffautospell.color = remainingSeconds > 0 ? color_buffactivated : color_buffdefault;
                }
                else if (shopItemData.shopItemId.Equals("buff_expboost"))
                {
                    updowneffect_expboost.SetActive(remainingSeconds > 0);
                    image_expboost.color = remainingSeconds > 0 ? color_buffactivated : color_buffdefault;
                }
                else if (shopItemData.shopItemId.Equals("buff_coinboost"))
                {
                    updowneffect_coinboost.SetActive(remainingSeconds > 0);
                    image_coinboost.color = remainingSeconds > 0 ? color_buffactivated : color_buffdefault;
                }
            }
        }
    }
}
