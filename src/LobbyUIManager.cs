/*
 * Drives the lobby screen's UI: it builds and sizes the canvas, starts every sub-panel closed,
 * wires the lobby buttons to open their panels, and refreshes the currency, level, stage, buff,
 * chest, gift and SP displays from the player, repository and game managers. Awake must run first
 * so panels exist in their closed state and listeners are attached. After that, Init and LoadStage
 * push the current data into the labels. Two coroutines keep time-based elements current: one
 * ticks the rest timer every second, and one re-runs the buff refresh just after the next active
 * buff expires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
  public class LobbyUIManager : MonoBehaviour
  {
    private LobbyManager _lm;
    public LobbyManager lm
    {
      get
      {
        // Resolved lazily on first access and cached. If no object carries the "LobbyManager" tag,
        // FindGameObjectWithTag returns null and the GetComponent call throws, so the first button
        // click or UpdatePlayerSp call would fail rather than this getter.
        if(_lm == null)
        {
          _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
        }
        return _lm;
      }
    }

    /// <summary>
    /// Its CanvasScaler's reference resolution is overwritten in SetCanvasResolution during Awake.
    /// </summary>
    public Canvas canvas;

    [Header ("UnitInfoPanel")]
    public Button button_unitinfo;
    public Button button_iteminfo;
    public GameObject label_upgradeableunit;
    public TextMeshProUGUI text_upgradeableunit;
    public UnitInfoPanel panel_unitinfo;

    [Header ("CraftPanel")]
    public Button button_craftpanel;
    public CraftPanel panel_craft;

    [Header ("HirePanel")]
    public Button button_hirepanel;
    public HirePanel panel_hire;

    [Header ("Player Info")]
    public TextMeshProUGUI text_playerlevel;
    public Text text_playername;
    public Slider slider_playerexp;

    [Header ("Resources Info")]
    public Animator animator_currency;
    public Animator animator_currency_overui;

    /// <summary>
    /// The lobby shows each currency twice (these and the "2" copies below), and the update methods
    /// always write both together.
    /// </summary>
    public TextMeshProUGUI text_coin;
    public TextMeshProUGUI text_purplegem;
    public TextMeshProUGUI text_orangegem;

    public TextMeshProUGUI text_coin2;
    public TextMeshProUGUI text_purplegem2;
    public TextMeshProUGUI text_orangegem2;

    public Button button_coin;
    public Button button_gem;

    [Header ("Shop Panel")]
    public Button button_shoppanel;
    public ShopPanel panel_shop;

    [Header ("Setting Panel")]
    public Button button_settingpanel;
    public SettingPanel panel_setting;

    [Header ("Chest Panel")]
    public Button button_chestpanel;
    public ChestPanel panel_chest;

    public TextMeshProUGUI text_chestcount;
    public GameObject updowneffect_chestcount;

    [Header ("Player Panel")]
    public Button button_playerpanel;
    public PlayerPanel panel_player;

    [Header ("Stage Info Panel")]
    public TextMeshProUGUI text_stagename;
    public LanguageComponent lc_stagename;
    public StageInfo panel_stageinfo;
    public Button button_stageinfo;

    [Header ("Error Panel")]
    public ErrorPanel panel_error;

    [Header ("Goal Status")]
    public GoalStatus goalStatus;

    [Header ("Buff")]
    public Button button_spboost;
    public Button button_autospell;
    public Button button_expboost;
    public Button button_coinboost;
    
    /// <summary>
    /// Each of these objects is shown only while the matching buff has time left, as set in
    /// UpdateBuffButton.
    /// </summary>
    public GameObject updowneffect_spboost;
    public GameObject updowneffect_autospell;
    public GameObject updowneffect_expboost;
    public GameObject updowneffect_coinboost;

    public Image image_spboost;
    public Image image_autospell;
    public Image image_expboost;
    public Image image_coinboost;

    /// <summary>
    /// The buff icon images switch between these two tints depending on whether their buff is still
    /// running.
    /// </summary>
    public UnityEngine.Color color_buffdefault;
    public UnityEngine.Color color_buffactivated;

    [Header ("Gift")]
    public GameObject wrapper_giftcounter1;
    public GameObject wrapper_giftcounter2;
    public TextMeshProUGUI text_giftcounter1;
    public TextMeshProUGUI text_giftcounter2;

    [Header ("Arena")]
    public ArenaPanel panel_arena;

    [Header ("Campaign")]
    public Button button_campaign;
    public CampaignPanel panel_campaign;

    [Header ("Message")]
    public MessagePanel panel_message;

    [Header ("OverUI")]
    public OverUIPanel resourcesOverUI;
    public OverUIPanel processingOverUI;

    [Header ("Lobby Unit Dock")]
    public LobbyDockPanel lobbyDockPanel;

    [Header ("Rest")]
    public RestPanel panel_rest;
    public Button button_restbonus;
    public TextMeshProUGUI text_resttime;
    public GameObject updowneffect_rest;
    public Slider slider_rest;

    [Header ("Tutorial Overlay")]
    public GameObject panel_tutorialoverlay;

    [Header ("Dev")]
    public TextMeshProUGUI text_devmode;
    public Button button_messagetest1;
    public Button button_messagetest2;
    public Button button_messagetest3;
    public Button button_messagetest4;

    void Awake ()
    {
      // Runs before any panel work so the scaler's reference resolution is in place before panels
      // lay themselves out.
      SetCanvasResolution();

      //Panel Initialization
      panel_unitinfo.gameObject.SetActive(true);
      panel_unitinfo.CloseUnitInfoPanel();
      panel_unitinfo.CloseSalvageResultPanel();

      panel_craft.gameObject.SetActive(true);
      panel_craft.CloseCraftPanel();
      panel_craft.CloseResultPanel();

      panel_hire.gameObject.SetActive(true);
      panel_hire.CloseHirePanel();

      panel_shop.gameObject.SetActive(true);
      panel_shop.CloseShopPanel();
      panel_shop.CloseBuyResultPanel();

      panel_setting.gameObject.SetActive(true);
      panel_setting.CloseSettingPanel();

      panel_chest.gameObject.SetActive(true);
      panel_chest.CloseChestPanel();

      panel_player.gameObject.SetActive(true);
      panel_player.ClosePlayerPanel();

      panel_stageinfo.gameObject.SetActive(true);
      panel_stageinfo.CloseStageInfo();

      panel_arena.gameObject.SetActive(true);
      panel_arena.CloseArenaPanel();

      panel_campaign.gameObject.SetActive(true);
      panel_campaign.CloseCampaignPanel();

      panel_rest.gameObject.SetActive(true);
      panel_rest.CloseRestPanel();

      panel_message.gameObject.SetActive(true);
      panel_message.CloseMessagePanel();

      panel_error.gameObject.SetActive(true);
      panel_error.CloseErrorPanel();

      // The tutorial overlay is only activated here, not closed.
      panel_tutorialoverlay.SetActive(true);

      resourcesOverUI.gameObject.SetActive(true);
      resourcesOverUI.Reset();

      processingOverUI.gameObject.SetActive(true);
      processingOverUI.Reset();
      
      //Event Handler
      button_unitinfo.onClick.AddListener(
        () =>
        {
          // Opens on the unit view with the weapon slot, while the item button below opens the
          // item view with no equipment type.
          panel_unitinfo.OpenUnitInfoPanel(UnitInfoPanelState.unit, EquipmentType.weapon, String.Empty, null);
        }
      );

      button_iteminfo.onClick.AddListener(
        () =>
        {
          panel_unitinfo.OpenUnitInfoPanel(UnitInfoPanelState.item, EquipmentType.none, String.Empty, null);
        }
      );

      button_craftpanel.onClick.AddListener(
        () =>
        {
          panel_craft.OpenCraftPanel(null);
        }
      );

      button_hirepanel.onClick.AddListener(
        () =>
        {
          panel_hire.OpenHirePanel();
          // Cleared after opening, so the flag only reflects changes made while this opening of
          // the hire panel lasts.
          panel_hire.somethingIsChanged = false;
        }
      );

      button_shoppanel.onClick.AddListener(
        () =>
        {
          // The shop button, the coin and gem buttons and all four buff buttons open the same shop
          // panel; only the starting ShopItemType differs.
          panel_shop.OpenShopPanel(ShopItemType.package, null, null);
        }
      );

      button_stageinfo.onClick.AddListener(
        () =>
        {
          panel_stageinfo.OpenStageInfo();
        }
      );

      button_settingpanel.onClick.AddListener(
        () =>
        {
          panel_setting.OpenSettingPanel();
        }
      );

      button_chestpanel.onClick.AddListener(
        () =>
        {
          panel_chest.OpenChestPanel();
        }
      );

      button_playerpanel.onClick.AddListener(
        () =>
        {
          panel_player.OpenPlayerPanel();
        }
      );

      button_gem.onClick.AddListener(
        () =>
        {
          panel_shop.OpenShopPanel(ShopItemType.gem, null, null);
        }
      );

      button_coin.onClick.AddListener(
        () =>
        {
          panel_shop.OpenShopPanel(ShopItemType.coin, null, null);
        }
      );

      button_spboost.onClick.AddListener(
        () =>
        {
          panel_shop.OpenShopPanel(ShopItemType.buff, null, null);
          // While the tutorial is running, each buff button also advances it with Buff2, after the
          // shop has opened.
          if(lm.tm.isTutorialRunning)
          {
            lm.tm.Buff2();
          }
        }
      );
      
      button_autospell.onClick.AddListener(
        () =>
        {
          panel_shop.OpenShopPanel(ShopItemType.buff, null, null);
          if(lm.tm.isTutorialRunning)
          {
            lm.tm.Buff2();
          }
        }
      );
      
      button_expboost.onClick.AddListener(
        () =>
        {
          panel_shop.OpenShopPanel(ShopItemType.buff, null, null);
          if(lm.tm.isTutorialRunning)
          {
            lm.tm.Buff2();
          }
        }
      );
      
      button_coinboost.onClick.AddListener(
        () =>
        {
          panel_shop.OpenShopPanel(ShopItemType.buff, null, null);
          if(lm.tm.isTutorialRunning)
          {
            lm.tm.Buff2();
          }
        }
      );

      button_campaign.onClick.AddListener(
        () =>
        {
          panel_campaign.OpenCampaignPanel();
          if(lm.tm.isTutorialRunning)
          {
            // The campaign button advances the tutorial with Battle2 in the same way, after
            // opening the panel.
            lm.tm.Battle2();
          }
        }
      );

      button_restbonus.onClick.AddListener(
        () =>
        {
          panel_rest.OpenRestPanel();
        }
      );

      //Dev
      button_messagetest1.onClick.AddListener(
        () =>
        {
          // Each test button opens the message panel with a different mix of the close button,
          // icon and two optional action buttons (label, color, callback).
          panel_message.OpenMessagePanel(lm.lobbySceneState, "Hello?", "Nice to meet you", true, null, false, string.Empty, false, string.Empty, null, null, false, string.Empty, null, null);
        }
      );

      button_messagetest2.onClick.AddListener(
        () =>
        {
          panel_message.OpenMessagePanel(lm.lobbySceneState, "No Close Button", "Press blue button to close this panel", false, null, false, string.Empty, true, "close", MessagePanel.color_buttonred, panel_message.CloseMessagePanel, false, string.Empty, MessagePanel.color_buttondefault, null);
        }
      );
      
      button_messagetest3.onClick.AddListener(
        () =>
        {
          // Passes the unit info and shop open methods themselves as the two button callbacks.
          panel_message.OpenMessagePanel(lm.lobbySceneState, "Two buttons", "there is two option", true, null, false, string.Empty, true, "unitinfo", MessagePanel.color_buttonblue, panel_unitinfo.OpenUnitInfoPanel, true, "shop", MessagePanel.color_buttondefault, panel_shop.OpenShopPanel);
        }
      );

      button_messagetest4.onClick.AddListener(
        () =>
        {
          panel_message.OpenMessagePanel(lm.lobbySceneState, "Message with icon", "this is icon", false, null, true, "campaignhd_tutorial", true, "close", MessagePanel.color_buttonred, panel_message.CloseMessagePanel, false, string.Empty, MessagePanel.color_buttondefault, null);
        }
      );

      button_messagetest1.gameObject.SetActive(SyncManager.Instance.isDevMode);
      button_messagetest2.gameObject.SetActive(SyncManager.Instance.isDevMode);
      button_messagetest3.gameObject.SetActive(SyncManager.Instance.isDevMode);
      button_messagetest4.gameObject.SetActive(SyncManager.Instance.isDevMode);
      
      //Hide Dev Buttons
      button_messagetest1.gameObject.SetActive(false);
      button_messagetest2.gameObject.SetActive(false);
      button_messagetest3.gameObject.SetActive(false);
      button_messagetest4.gameObject.SetActive(false);

      // The dev-mode label is only ever switched on here, never off.
      if(SyncManager.Instance.isDevMode)
      {
        text_devmode.gameObject.SetActive(true);
      }
    }

    void Start ()
    {
      // The loop below never ends on its own; Unity stops it when this component's object is
      // disabled or destroyed.
      StartCoroutine(UpdateRestTime());
    }

    IEnumerator UpdateRestTime()
    {
      // Shows only the Minutes and Seconds parts of the span. For example, 125 seconds of rest
      // becomes "02:05".
      TimeSpan interval = TimeSpan.FromSeconds(GameManager.Instance.RestTime);
      text_resttime.text = string.Format("{0:D2}:{1:D2}", interval.Minutes, interval.Seconds);
      // The slider range is set once; later ticks only move the value.
      slider_rest.maxValue = GameManager.maxRestTime;
      slider_rest.value = GameManager.Instance.RestTime;

      while(true)
      {
        yield return new WaitForSeconds(1);
        
        interval = TimeSpan.FromSeconds(GameManager.Instance.RestTime);
        text_resttime.text = string.Format("{0:D2}:{1:D2}", interval.Minutes, interval.Seconds);
        slider_rest.value = GameManager.Instance.RestTime;
        // The effect is visible only once the rest time has reached or passed the maximum.
        updowneffect_rest.SetActive( (GameManager.Instance.RestTime >= GameManager.maxRestTime));
      }
    }

    private void SetCanvasResolution()
    {
      Debug.Log("LobbyUIManager.SetCanvasResolution()");
      Debug.Log("Screen.currentResolution : ");
      Debug.Log(Screen.currentResolution);

      int canvasY = 640;
      // The height stays fixed at 640, and the width follows the screen's aspect ratio, clamped to
      // 1136–1280. For example, 1920×1080 gives 640×1.777 ≈ 1137; 2436×1125 gives about 1385,
      // clamped to 1280; and 1024×768 gives 853, raised to 1136.
      int canvasX = (int)Mathf.Clamp( (float)canvasY * ((float)Screen.currentResolution.width / (float)Screen.currentResolution.height), 1136, 1280);

      Debug.Log("targetCanvasX, targetCanvasY : ");
      Debug.Log("(" + canvasX.ToString() + ", " + canvasY.ToString() + ")");

      canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(canvasX, canvasY);
    }

    public void Init()
    {
      // The stored values are refreshed first, because the UI methods below read straight from
      // PlayerManager.
      PlayerManager.Instance.UpdateCoinAndGemValue();

      // Deltas of zero with animation off just write the current numbers without firing any
      // currency trigger.
      UpdateCoinUI(0, false);
      UpdateGemUI(0, 0, false);
      UpdatePlayerLevelUI(false);

      lobbyDockPanel.Init();
      UpdatePlayerSp();
    }

    public void LoadStage(StageModel stageData, RoomModel roomData)
    {
      ActModel actData = RepositoryManager.Instance.GetActData(stageData.actId);
      // Builds "<act name> - <stage name>" from the translation keys "act_<actId>" and
      // "stage_<campaignId>_<stageId>". The font is then refreshed for the new text.
      text_stagename.text = LanguageManager.Instance.GetTranslate("act_" + actData.actId.ToString()) + " - " + LanguageManager.Instance.GetTranslate("stage_" + actData.campaignId + "_" + stageData.stageId.ToString());
      lc_stagename.UpdateFontSize();
      lc_stagename.UpdateFontType();
      
      goalStatus.InitGoalStatus(roomData);

      // After the stage loads, the badges are recomputed so they match the current repository
      // state.
      UpdateUnitInfoLabel();
      UpdateBuffButton();
      UpdateChestButton();
      UpdateGiftButton();
    }

    public void UpdateCoinUI(int delta, bool withAnimation = true)
    {
      // "{0:n0}" formats with group separators and no decimals, so 12345 shows as "12,345" under
      // an English culture. The same string goes to the lobby, unit info and shop labels.
      text_coin.text = text_coin2.text = String.Format("{0:n0}", PlayerManager.Instance.coin);
      panel_unitinfo.text_coin.text = String.Format("{0:n0}", PlayerManager.Instance.coin);
      panel_shop.text_coin.text = String.Format("{0:n0}", PlayerManager.Instance.coin);
      
      if(withAnimation)
      {
        // Only the sign of delta matters. A positive value fires "coin_up", while zero or a
        // negative value fires "coin_down" on both animators.
        animator_currency.SetTrigger("coin_" + (delta > 0 ? "up" : "down"));
        animator_currency_overui.SetTrigger("coin_" + (delta > 0 ? "up" : "down"));
      }
    }

    public void UpdateGemUI(int deltaPurple, int deltaOrange, bool withAnimation = true)
    {
      text_purplegem.text = text_purplegem2.text = String.Format("{0:n0}", PlayerManager.Instance.purpleGem);
      panel_unitinfo.text_purplegem.text = String.Format("{0:n0}", PlayerManager.Instance.purpleGem);
      panel_shop.text_purplegem.text = String.Format("{0:n0}", PlayerManager.Instance.purpleGem);

      text_orangegem.text = text_orangegem2.text = String.Format("{0:n0}", PlayerManager.Instance.orangeGem);
      panel_unitinfo.text_orangegem.text = String.Format("{0:n0}", PlayerManager.Instance.orangeGem);
      panel_shop.text_orangegem.text = String.Format("{0:n0}", PlayerManager.Instance.orangeGem);

      if(withAnimation)
      {
        // When both gem counts change, one combined "gem_" trigger fires, and its direction
        // follows the purple delta alone. When only one changes, that color's own trigger fires.
        // When neither changes, no trigger fires.
        if(deltaPurple != 0 && deltaOrange != 0)
        {
          animator_currency.SetTrigger("gem_" + (deltaPurple > 0 ? "up" : "down"));
          animator_currency_overui.SetTrigger("gem_" + (deltaPurple > 0 ? "up" : "down"));
        }
        else if(deltaPurple != 0)
        {
          animator_currency.SetTrigger("purplegem_" + (deltaPurple > 0 ? "up" : "down"));
          animator_currency_overui.SetTrigger("purplegem_" + (deltaPurple > 0 ? "up" : "down"));
        }
        else if(deltaOrange != 0)
        {
          animator_currency.SetTrigger("orangegem_" + (deltaOrange > 0 ? "up" : "down"));
          animator_currency_overui.SetTrigger("orangegem_" + (deltaOrange > 0 ? "up" : "down"));
        }
      }
    }

    public void UpdatePlayerLevelUI(bool withAnimation = false)
    {
      text_playerlevel.text = PlayerManager.Instance.playerData.Level.ToString();
      text_playername.text = PlayerManager.Instance.playerData.Name;

      // At or above the max level, the bar is drawn full as 1/1 because there is no next level to
      // compare against.
      if(PlayerManager.Instance.playerData.Level >= RepositoryManager.playerMaxLevel)
      {
        slider_playerexp.maxValue = 1;
        slider_playerexp.value = 1;
      }
      else
      {
        PlayerUpgrade currentPlayerUpgrade = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level);
        PlayerUpgrade nextPlayerUpgrade = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level + 1);

        // The bar spans only the current level's share of experience. For example, with thresholds
        // of 100 for this level and 250 for the next, and 160 exp, it shows 60 out of 150.
        slider_playerexp.maxValue = nextPlayerUpgrade.exp - currentPlayerUpgrade.exp;
        slider_playerexp.value = PlayerManager.Instance.playerData.Exp - currentPlayerUpgrade.exp;
      }
    }

    public void UpdateUnitInfoLabel()
    {
      //Check Upgradeable
      List<UnitModel> unitList = RepositoryManager.Instance.playerUnitList;
      int countUpgradeable = 0;
      
      // A unit counts as upgradeable when it is below the max level and its exp has reached the
      // next level's threshold. The label is hidden when the count is zero.
      foreach(UnitModel data in unitList)
      {
        UnitMeta meta = (UnitMeta) RepositoryManager.Instance.GetPlayerUnitMeta(data.unitId).Clone();

        if(meta.level < RepositoryManager.unitUpgradeMaxLevel)
        {
          UnitUpgrade currentUpgrade = RepositoryManager.Instance.GetUnitUpgrade(data.unitType, meta.level);
          UnitUpgrade nextUpgrade = RepositoryManager.Instance.GetUnitUpgrade(data.unitType, meta.level + 1);
          if(meta.exp >= nextUpgrade.exp)
          {
            countUpgradeable++;
          }
        }
      }

      label_upgradeableunit.SetActive(countUpgradeable > 0);
      text_upgradeableunit.text = countUpgradeable.ToString();
    }

    /// <summary>
    /// Holds the single pending refresh, so that each new UpdateBuffButton call cancels the
    /// previously scheduled one before scheduling again.
    /// </summary>
    private Coroutine refreshBuffButtonCoroutine;
    public void UpdateBuffButton()
    {
      if(refreshBuffButtonCoroutine != null)
      {
        StopCoroutine(refreshBuffButtonCoroutine);
      }

      List<ShopItemModel> data = RepositoryManager.Instance.GetShopItemList(ShopItemType.buff);
      int buffCount = data.Count;
      int activeBuffCount = 0;
      // Stays -1 while no buff has time left. Otherwise it ends as the shortest remaining time
      // among the active buffs.
      int smallestTime = -1;
      foreach(ShopItemModel buffItem in data)
      {
        TimeSpan ts = PlayerManager.Instance.GetBuffExpireTime(buffItem.shopItemId).Subtract(DateTime.Now);

        // The cast truncates, so a buff with half a second left gives 0 and is already shown as
        // expired.
        int expireTimeSec = (int)ts.TotalSeconds;
        if(expireTimeSec > 0)
        {
          if(smallestTime == -1)
          {
            smallestTime = expireTimeSec;
          }
          else
          {
            smallestTime = (expireTimeSec < smallestTime) ? expireTimeSec : smallestTime;
          }
          activeBuffCount++;
        }

        // Only these four shop item ids have lobby buttons; any other buff id is counted but
        // changes no icon.
        if(buffItem.shopItemId.Equals("buff_spboost"))
        {
          updowneffect_spboost.SetActive((expireTimeSec > 0));
          image_spboost.color = expireTimeSec > 0 ? color_buffactivated : color_buffdefault;
        }
        else if(buffItem.shopItemId.Equals("buff_autospell"))
        {
          updowneffect_autospell.SetActive((expireTimeSec > 0));
          image_autospell.color = expireTimeSec > 0 ? color_buffactivated : color_buffdefault;
        }
        else if(buffItem.shopItemId.Equals("buff_expboost"))
        {
          updowneffect_expboost.SetActive((expireTimeSec > 0));
          image_expboost.color = expireTimeSec > 0 ? color_buffactivated : color_buffdefault;
        }
        else if(buffItem.shopItemId.Equals("buff_coinboost"))
        {
          updowneffect_coinboost.SetActive((expireTimeSec > 0));
          image_coinboost.color = expireTimeSec > 0 ? color_buffactivated : color_buffdefault;
        }
      }

      if(smallestTime != -1)
      {
        // Re-checks one second after the earliest expiry. For example, with buffs ending in 90 s
        // and 30 s, the refresh runs after 31 s and then schedules the 90 s one. No refresh is
        // scheduled when nothing is active.
        refreshBuffButtonCoroutine = StartCoroutine(RefreshBuffButton(smallestTime));
      }
    }

    IEnumerator RefreshBuffButton(float delay)
    {
      // The extra second makes sure the buff's expire time has passed by the time UpdateBuffButton
      // runs again.
      yield return new WaitForSeconds(delay + 1);
      UpdateBuffButton();
    }

    public void UpdateChestButton()
    {
      int successChestCount = 0;
      int processingChestCount = 0;
      // The counter label always shows the total out of this fixed 4.
      int maxChestCount = 4;
      foreach(ChestModel data in RepositoryManager.Instance.rewardChestList)
      {
        // A chest whose open time is still in the future counts as processing; every other chest
        // counts as ready.
        if(data.openDateTime.Subtract(DateTime.Now).TotalSeconds > 0)
        {
          processingChestCount++;
        }
        else
        {
          successChestCount++;
        }
      }
      text_chestcount.text = (successChestCount + processingChestCount).ToString() + "/" + maxChestCount.ToString();

      ChestProgress progression = RepositoryManager.Instance.GetChestProgress(ChestType.reward);
      // The badge shows when any chest is ready, or when reward progress has reached 30 points and
      // the chest count is not 4. For example, with 0 ready, 4 processing and 40 points, it stays
      // hidden.
      if(successChestCount > 0 ||
        (progression.point >= 30 && successChestCount + processingChestCount != maxChestCount))
      {
        updowneffect_chestcount.SetActive(true);
      }
      else
      {
        updowneffect_chestcount.SetActive(false);
      }
    }

    public void UpdateGiftButton()
    {
      int giftableChestCount = 0;
      foreach(ChestModel data in RepositoryManager.Instance.giftChestList)
      {
        // Only gift chests in the waiting status count toward the gift badge. At zero, both
        // badges are hidden.
        if(data.chestStatus == ChestStatus.waiting)
        {
          giftableChestCount++;
        }
      }

      wrapper_giftcounter1.SetActive(!(giftableChestCount == 0));
      wrapper_giftcounter2.SetActive(!(giftableChestCount == 0));

      // Both gift counters always show the same number.
      text_giftcounter1.text = text_giftcounter2.text = giftableChestCount.ToString();
    }

    public void UpdatePlayerSp()
    {
      int userLevel = PlayerManager.Instance.playerData.Level;
      // Both values grow linearly with level. Level 1 gives 20 max and 10 current; level 5 gives
      // 60 max and 18 current.
      int maxSp = 20 + ( userLevel - 1) * 10;
      int curSp = 10 + ( userLevel - 1) * 2;
      // With this game setting on, the player starts at full SP instead of the level-based
      // starting value.
      if(GameManager.Instance.startWithFullSP == true)
      {
        curSp = maxSp;
      }
      
      lm.uim.UpdateSpUI(maxSp, curSp);
    }

  }
}
