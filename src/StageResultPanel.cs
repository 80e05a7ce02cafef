/*
 * Shows the end-of-stage result and reports it. OpenStageResultPanel styles the title for victory
 * or defeat and starts a six-second countdown. It packs the reward dictionaries into a
 * StageRewardRequest for SyncManager's GetStageReward coroutine, records campaign progress locally
 * and leaves the waiting panel up. OnStageRewardSuccess fills the exp and spoil lists, exp bar,
 * reward points and currency text from a StageRewardResponse and stores the returned player,
 * chest, unit and material data; the fail overloads pause the game and open the error panel. When
 * the countdown ends or Go Now is clicked, the panel closes and the next stage or the lobby loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using Amazon.Lambda.Model;
using Facebook.Unity;


namespace EllaLor {
    public class StageResultPanel : MonoBehaviour {

		/// <summary>
		/// Cached PlayManager. The pm property fills it on first use by finding the object tagged
		/// PlayManager, so later reads skip the scene search.
		/// </summary>
		PlayManager _pm;
		public PlayManager pm {
			get {
				if (_pm == null) {
					_pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
				}
				return _pm;
			}
		}

        public CanvasGroup canvasGroup;

		public Transform transform_panelbody;

		public TextMeshProUGUI text_title;
		public Image image_titlebg;
		public Color color_titlebgvictory;
		public Color color_titlebgdefeat;
		public Color color_victory;
		public Color color_defeat;
		public Color color_skull;
		public Color color_star;
		public Image[] image_titleicon;
		public Sprite sprite_skull;
		public Sprite sprite_star;
		public LanguageComponent lc_title;

		/// <summary>
		/// stageProgressType decides where the panel leads. Awake sets it from GameManager,
		/// OpenStageResultPanel overwrites it from the result, and both Go Now and the countdown
		/// read it.
		/// </summary>
		[Header("Stage Progress")]
		public StageProgressType stageProgressType;
		public Image image_backwardbg;
		public Image image_currentbg;
		public Image image_forwardbg;
		public Button button_gonow;
		public TextMeshProUGUI text_nextstage;
		public LanguageComponent lc_nextstage;
		public GameObject panel_waiting;
		public TextMeshProUGUI text_stageresultmessage;
		public LanguageComponent lc_stageresultmessage;

		public Animator animator;

		/// <summary>
		/// The running countdown. It is kept so that Go Now, or a reopened panel, can stop it
		/// before it loads a stage a second time.
		/// </summary>
		Coroutine timerCoroutine;
		public Color color_default;
		public Color color_activated;
		public Color color_normal;
		public Color color_boost;

        [Header("Reward Tab")]
        public StageResultRewardTab[] button_stageresultrewardTab;

        [Header("Player Exp")]
		public Slider slider_playerexp;
		public TextMeshProUGUI text_levelup;
        public TextMeshProUGUI text_playerlevel;
        public TextMeshProUGUI text_playerexp;
        public LanguageComponent lc_playerexp;
        public TextMeshProUGUI text_addexp;
        public LanguageComponent lc_addexp;
        public GameObject wrapper_buffedtext1;
        public GameObject wrapper_buffedtext2;
        public GameObject wrapper_coinboosttext;

        public Slider slider_rewardpoint;
        public TextMeshProUGUI text_rewardpoint;
        public TextMeshProUGUI text_addrewardpoint;
        public LanguageComponent lc_addrewardpoint;
        public Image[] image_chestindicator;

        public Color color_indicatoron;
        public Color color_indicatoroff;

        [Header("Currency")]
        public TextMeshProUGUI text_addcoin;
        public TextMeshProUGUI text_addgem;

        [Header("Exp List")]
        public GameObject wrapper_explist;
        public Transform container_explist;
        public Transform listitem_exp;
        public GameObject panel_noexp;

        [Header("Spoil List")]
        public GameObject wrapper_spoillist;
        public Transform container_spoillist;
        public Transform listitem_spoil;
        public GameObject panel_nospoil;

        void Awake()
        {            
            // Stops the countdown first so that its own load call cannot also run, then closes the
            // panel without waiting and loads the next stage or the lobby.
            button_gonow.onClick.AddListener(() => {
                if(timerCoroutine != null)
                {
                    StopCoroutine(timerCoroutine);
                }
                CloseStageResultPanel(true);

                if(stageProgressType == StageProgressType.forward)
                {
                    pm.LoadNextStage();
                }
                else if(stageProgressType == StageProgressType.lobby)
                {
                    pm.LoadLobbyScene();
                }
            });
            // Reward points are shown on a fixed 0 to 100 scale, which matches the "/100" text
            // written in OnStageRewardSuccess.
            slider_rewardpoint.maxValue = 100f;
            // This is only a starting value; OpenStageResultPanel sets it again from the result
            // and the stage's nextStageId.
            stageProgressType = GameManager.Instance.GetStageProgressType();
            lc_nextstage.UpdateText();
            lc_nextstage.UpdateFontSize();
            lc_nextstage.UpdateFontType();
            // The exp tab is the default view when the panel wakes.
            ShowRewardPanel(RewardType.exp);
        }

        /// <summary>
        /// Tints each tab whose rewardType matches and shows only the matching list. A type other
        /// than exp or spoil still recolors the tabs but leaves both lists as they were.
        /// </summary>
        public void ShowRewardPanel(RewardType rewardType) {
            foreach(StageResultRewardTab tab in button_stageresultrewardTab) {
                tab.SetButtonActive(tab.rewardType == rewardType);
            }
            switch (rewardType) {
                case RewardType.exp:
                    wrapper_explist.SetActive(true);
                    wrapper_spoillist.SetActive(false);
                    break;
                case RewardType.spoil:
                    wrapper_explist.SetActive(false);
                    wrapper_spoillist.SetActive(true);
                    break;
            }
        }

		/// <summary>
		/// Needs pm.sm.currentStage, pm.rewardTransaction and GameManager's current campaign to be
		/// set before the call. Neither dictionary is null-checked.
		/// </summary>
		public void OpenStageResultPanel(StageResultType resultType, Dictionary<string,int> expDictionary, Dictionary<string, int> itemDictionary, bool useFade = true) {
            pm.playSceneState = PlaySceneState.stageresult;

            if (useFade) {
                animator.SetTrigger("fadein");
            }
            else {
                animator.SetTrigger("show");
            }

            text_levelup.gameObject.SetActive(false);
            button_gonow.gameObject.SetActive(true);


            // A defeat, or a stage whose nextStageId is -1, leads back to the lobby. Any other
            // result goes forward, including one that is neither clear nor defeat.
            if (resultType == StageResultType.defeat || pm.sm.currentStage.nextStageId == -1) {
				stageProgressType = StageProgressType.lobby;
			}
			else {
				stageProgressType = StageProgressType.forward;
			}

			// Only clear and defeat restyle the title. Any other result keeps the previous title
			// text, colors and icons.
			if (resultType == StageResultType.clear) {
                SoundManager.Instance.Play("FX_High");
                    text_title.text = LanguageManager.Instance.GetTranslate("ui_victory");
				text_title.color = color_victory;
				image_titlebg.color = color_titlebgvictory;
				foreach(Image image in image_titleicon) {
					image.sprite = sprite_star;
					image.color = color_star;
				}
				lc_title.UpdateFontSize();
				lc_title.UpdateFontType();

			}
			else if (resultType == StageResultType.defeat) {
                SoundManager.Instance.Play("FX_Low");
                text_title.text = LanguageManager.Instance.GetTranslate("ui_defeat");
				text_title.color = color_defeat;
				image_titlebg.color = color_titlebgdefeat;
				foreach(Image image in image_titleicon) {
					image.sprite = sprite_skull;
					image.color = color_skull;
				}
				lc_title.UpdateFontSize();
				lc_title.UpdateFontType();
			}

			// Stays visible until a success or fail handler hides it.
			panel_waiting.SetActive(true);

			// Only one countdown may run. Reopening the panel stops the old count before starting
			// a fresh six-second one.
			if(timerCoroutine != null) {
				StopCoroutine(timerCoroutine);
			}
			timerCoroutine = StartCoroutine(StageResultHelper(resultType, 6));

            #region StageReward

            List<ItemQuantitySet> Items = new List<ItemQuantitySet>();
            int Coin = 0;
            int Gem = 0;


            // The "coin" and "gem" keys become the currency amounts, and every other key is sent
            // as an item. Example: {coin:50, gem:2, iron:3} gives Coin 50, Gem 2 and one item,
            // iron x3.
            foreach (KeyValuePair<string, int> i in itemDictionary)
            {
                if (i.Key.Equals("coin"))
                {
                    Coin = i.Value;
                }
                else if (i.Key.Equals("gem"))
                {
                    Gem = i.Value;
                }
                else
                {
                    Items.Add(new ItemQuantitySet(i.Key, i.Value));
                }
            }

            List<UnitExpSet> UnitsExp = new List<UnitExpSet>();
            int expTotal = 0;
            // Per-unit exp is sent as given and also summed into the player's exp. Example: {a:10,
            // b:5} gives Player 15.
            foreach(KeyValuePair<string, int> i in expDictionary)
            {
                UnitsExp.Add(new UnitExpSet(i.Key, i.Value));
                expTotal += i.Value;
            }

            ExpWrapper Exp = new ExpWrapper(expTotal, UnitsExp);

            CurrencySet Currency = new CurrencySet(Coin, Gem);

            // TransactionId comes from pm.rewardTransaction.HistoryId. Result is the enum name,
            // such as "clear" or "defeat".
            StageRewardRequest sr = new StageRewardRequest(
                pm.rewardTransaction.HistoryId,
                PlayerManager.Instance.playerData.PlayerId,
                GameManager.Instance.currentCampaign.campaignId,
                GameManager.Instance.currentStageId,
                resultType.ToString(),
                Items,
                Currency,
                Exp,
                SyncManager.Instance.awsToken,
                PatchManager.Instance.hashString
                );

            // The coroutine object comes from SyncManager but is started on this component, so it
            // stops if this object is disabled or destroyed.
            StartCoroutine(SyncManager.Instance.GetStageReward(sr));

            // Progress is updated locally right away, before any response arrives. maxPlayStageId
            // only ever rises, and only on a clear; lastPlayStageId is set for every result.
            CampaignProgress campaignProgress = RepositoryManager.Instance.GetCampaignProgress(GameManager.Instance.currentCampaign.campaignId);
            if (resultType == StageResultType.clear)
            {

                if (pm.sm.currentStage.stageId > campaignProgress.maxPlayStageId)
                {
                    campaignProgress.maxPlayStageId = pm.sm.currentStage.stageId;
                }

            }
            campaignProgress.lastPlayStageId = pm.sm.currentStage.stageId;
            #endregion
        }

        /// <summary>
        /// Counts down and then leaves the scene. The loop decrements before writing, so with count
        /// 6 the first "6..." text is replaced in the same frame and the message reads 5 down to 0,
        /// one second each, six seconds in all. The load target is read from stageProgressType at
        /// the end, not at the start.
        /// </summary>
        IEnumerator StageResultHelper(StageResultType resultType, int count)
        {

            string translateId = (resultType == StageResultType.clear) ? "ui_movenextstage" : "ui_movelobby";

            text_stageresultmessage.text = LanguageManager.Instance.GetTranslate(translateId) + " " + count.ToString() + "...";
            lc_stageresultmessage.UpdateFontSize();
            lc_stageresultmessage.UpdateFontType();
            while (count > 0)
            {
                count--;
                text_stageresultmessage.text = LanguageManager.Instance.GetTranslate(translateId) + " " + count.ToString() + "...";
                yield return new WaitForSeconds(1);
            }
            if (stageProgressType == StageProgressType.forward)
            {
                pm.LoadNextStage();
            }
            else if (stageProgressType == StageProgressType.lobby)
            {
                pm.LoadLobbyScene();
            }
            // Unlike Go Now, this path closes the panel after starting the load.
            CloseStageResultPanel(true);
        }

        /// <summary>
        /// Returns the play scene to its root state and hides the panel. It does not stop the
        /// countdown and does not load anything.
        /// </summary>
        public void CloseStageResultPanel(bool useFade = true) {

            pm.playSceneState = PlaySceneState.root;

            if (useFade) {
                animator.SetTrigger("fadeout");
            }
            else {
                animator.SetTrigger("hide");
            }
            
        }

        /// <summary>
        /// Unity also calls a method named Reset in the editor when the component is added or
        /// reset.
        /// </summary>
        public void Reset()
        {
            animator.SetTrigger("reset");
        }

        /// <summary>
        /// Builds the result view from a response whose record field holds StageRewardResponse
        /// JSON. Log, Units and Items are read without a null check, so the record must carry all
        /// three.
        /// </summary>
        public void OnStageRewardSuccess(APIResponse response) {


            // Removes list items left from an earlier result, so that entries do not pile up.
            DestroyChildGameObject(container_explist);
            DestroyChildGameObject(container_spoillist);

            panel_waiting.SetActive(false);
            StageRewardResponse record = JsonConvert.DeserializeObject<StageRewardResponse>(response.record);
            // In this method the level-up and clear-gift flags are only set on PlayManager, never
            // cleared.
            if (record.IsLevelUp)
            {
                pm.isLevelUp = true;
            }

            if (record.IsClearGift)
            {
                pm.isClearGift = true;
            }

            // Adds each returned chest to the repository; a null or empty list adds none.
            if (record.Chest != null) {
                if (record.Chest.Count > 0) {
                    foreach (DDBChest chest in record.Chest) {
                        RepositoryManager.Instance.AddGiftChest(chest);
                    }
                }
            }
            text_levelup.gameObject.SetActive(record.IsLevelUp);
            wrapper_buffedtext1.SetActive(record.IsExpBoost);
            wrapper_buffedtext2.SetActive(record.IsExpBoost);
            wrapper_coinboosttext.SetActive(record.IsCoinBoost);


            text_addcoin.color = record.IsCoinBoost ? color_boost : color_normal;
            text_addrewardpoint.color = record.IsExpBoost ? color_boost : color_normal;
            text_addexp.color = record.IsExpBoost ? color_boost : color_normal;


            // Player data is stored before the log is read. This way the chest progress read for
            // POINT_REWARD, and the level and exp used for the bar, already include this reward.
            PlayerDelta playerDelta = PlayerManager.Instance.SetPlayerData(record.Player);
            RepositoryManager.Instance.InitChestProgress(PlayerManager.Instance.playerData.ChestProgress);
            PlayerManager.Instance.UpdateBuffData(PlayerManager.Instance.playerData.Buff);
            PlayerManager.Instance.UpdateUnitCountPerDeck();

            // Only the currencies that changed get their top bar updated, with the animated flag
            // set.
            if (playerDelta.Coin != 0) {
                pm.pum.UpdateCoinUI(playerDelta.Coin, true);
            }
            if (playerDelta.PurpleGem != 0 || playerDelta.OrangeGem != 0) {
                pm.pum.UpdateGemUI(playerDelta.PurpleGem, playerDelta.OrangeGem, true);
            }
            if (playerDelta.Exp != 0)
            {
                pm.pum.UpdatePlayerLevelUI(true);
            }
            // Holds per-unit exp and per-material quantities from the log, looked up below when
            // list items are built. Dictionary.Add throws if the log names the same target twice
            // under one type.
            Dictionary<string, int> unitExpDictionary = new Dictionary<string, int>();
            Dictionary<string, int> materialQuantityDictionary = new Dictionary<string, int>();

            // Coin, gem and player exp entries set the "+N" labels directly. Any LogType not
            // handled here is ignored.
            foreach (DDBLogSet log in record.Log)
            {

                if (log.LogType.Equals("EXP_UNIT"))
                {
                    unitExpDictionary.Add(log.Target, log.Value);
                }
                else if (log.LogType.Equals("ITEM_MATERIAL"))
                {
                    materialQuantityDictionary.Add(log.Target, log.Value);
                }
                else if (log.LogType.Equals("CURRENCY_COIN"))
                {
                    text_addcoin.text = "+" + log.Value.ToString();
                }
                else if (log.LogType.Equals("CURRENCY_GEM"))
                {
                    text_addgem.text = "+" + log.Value.ToString();
                }
                else if (log.LogType.Equals("EXP_PLAYER"))
                {
                    text_addexp.text = "+" + log.Value.ToString();
                }
                else if (log.LogType.Equals("POINT_REWARD"))
                {
                    // The point total comes from the chest progress just reinitialized from player
                    // data. The log value is only shown as the "+N" gain.
                    ChestProgress cp = RepositoryManager.Instance.GetChestProgress(ChestType.reward);
                    if(cp != null)
                    {
                        slider_rewardpoint.value = cp.point;
                        text_rewardpoint.text = cp.point.ToString() + "/" + 100.ToString();
                    }
                    else
                    {
                        slider_rewardpoint.value = 0;
                        text_rewardpoint.text = 0.ToString() + "/" + 100.ToString();
                    }

                    text_addrewardpoint.text = "+" + log.Value.ToString();
                    // One indicator lights for each full 30 points. Example: 65 points gives
                    // (int)(65/30f) = 2, so indicators 0 and 1 use the on color and the rest use
                    // the off color.
                    int indicatorCount = (cp != null) ? (int)(cp.point / 30f) : 0;
                    for (int i=0; i< image_chestindicator.Length;i++) {
                        image_chestindicator[i].color = (i < indicatorCount) ? color_indicatoron : color_indicatoroff;
                    }
                }
            }


            text_playerlevel.text = PlayerManager.Instance.playerData.Level.ToString();

            // Below the max level, the bar shows progress within the current level. Example: with
            // GetPlayerUpgrade(Level).exp 100, GetPlayerUpgrade(Level+1).exp 250 and Exp 160, the
            // text reads 160/250 and the slider shows 60 of 150. At the max level the bar is full
            // and the text shows the max-level label.
            if (PlayerManager.Instance.playerData.Level < RepositoryManager.unitUpgradeMaxLevel) {
                PlayerUpgrade prevPlayerUpgrade = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level);
                PlayerUpgrade nextPlayerUpgrade = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level + 1);
                
                text_playerexp.text = PlayerManager.Instance.playerData.Exp.ToString() + "/" + nextPlayerUpgrade.exp.ToString();

                slider_playerexp.maxValue = nextPlayerUpgrade.exp - prevPlayerUpgrade.exp;
                slider_playerexp.value = PlayerManager.Instance.playerData.Exp - prevPlayerUpgrade.exp;
            }
            else {
                text_playerexp.text = LanguageManager.Instance.GetTranslate("ui_maxlevel");
                lc_playerexp.UpdateFontSize();
                lc_playerexp.UpdateFontType();
                slider_playerexp.maxValue = 1f;
                slider_playerexp.value = 1f;
                
            }


            // Tab 0 gets the unit count and tab 1 gets the item count, so the exp tab must come
            // first in button_stageresultrewardTab and the spoil tab second.
            button_stageresultrewardTab[0].count = record.Units.Count;
            button_stageresultrewardTab[0].text_count.text = record.Units.Count.ToString();

            

            if (record.Units.Count > 0)
            {
                panel_noexp.SetActive(false);
                foreach (DDBUnit unit in record.Units)
                {
                    // Replaces the unit's stored exp with the returned value and saves it back
                    // before the unit's row is built.
                    UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unit.UnitId);
                    unitMeta.exp = unit.UnitMeta.Exp;
                    
                    RepositoryManager.Instance.UpdatePlayerUnitMeta(unitMeta);
                    Transform listItemTransform = Instantiate(listitem_exp);
                    listItemTransform.SetParent(container_explist);
                    // SetParent keeps the world transform by default, which can change the local
                    // scale under a scaled canvas, so the scale is reset to one.
                    listItemTransform.localScale = Vector3.one;
                    listItemTransform.position = Vector2.zero;
                    ExpRewardListItem expRewardListItem = listItemTransform.GetComponent<ExpRewardListItem>();

                    UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unit.UnitId);
                    // Each returned unit needs an EXP_UNIT log entry with its id, otherwise the
                    // dictionary indexer throws KeyNotFoundException.
                    expRewardListItem.Init(unitData, unitExpDictionary[unit.UnitId]);
                }
            }
            else
            {
                panel_noexp.SetActive(true);
            }









            button_stageresultrewardTab[1].count = record.Items.Count;
            button_stageresultrewardTab[1].text_count.text = record.Items.Count.ToString();
            if (record.Items.Count > 0)
            {
                panel_nospoil.SetActive(false);
                foreach (DDBItem item in record.Items)
                {
                    // Stores the returned quantity and HaveId for the material before its row is
                    // built.
                    PlayerManager.Instance.SetMaterialQuantity(item.ItemId, item.Quantity, item.HaveId);
                    Transform listItemTransform = Instantiate(listitem_spoil);
                    listItemTransform.SetParent(container_spoillist);
                    listItemTransform.localScale = Vector3.one;
                    listItemTransform.position = Vector2.zero;
                    SpoilRewardListItem spoilRewardListItem = listItemTransform.GetComponent<SpoilRewardListItem>();

                    // GetItemData must return a MaterialModel, or the cast throws. The material's
                    // itemId must also appear in an ITEM_MATERIAL log entry.
                    MaterialModel materialData = (MaterialModel)RepositoryManager.Instance.GetItemData(item.ItemId);
                    spoilRewardListItem.Init(materialData, materialQuantityDictionary[materialData.itemId]);
                }
            }
            else
            {
                panel_nospoil.SetActive(true);
            }

        }
        /// <summary>
        /// Pauses the game and replaces the waiting panel with the error panel showing the
        /// response. The string overload below does the same with a plain message.
        /// </summary>
        public void OnStageRewardFail(APIResponse response) {
            Debug.Log("CraftPanel.OnStageRewardFail(" + response.message + ")");
            GameManager.Instance.PauseGame();
            panel_waiting.SetActive(false);

			
			pm.pum.panel_error.OpenErrorPanel();
            pm.pum.panel_error.SetErrorMessage(response);
        }

        public void OnStageRewardFail(string message)
        {
            Debug.Log("CraftPanel.OnStageRewardFail(" + message + ")");
            GameManager.Instance.PauseGame();
            panel_waiting.SetActive(false);


            pm.pum.panel_error.OpenErrorPanel();
            pm.pum.panel_error.SetErrorMessage(message);
        }




        /// <summary>
        /// Children are collected first and destroyed afterwards, so the transform is not changed
        /// while it is being enumerated. Destroy takes effect at the end of the frame, so the
        /// children still exist until then.
        /// </summary>
        public void DestroyChildGameObject(Transform parent) {
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in parent) {
                children.Add(child.gameObject);
            }

            children.ForEach(child => Destroy(child));
        }
    }

	/// <summary>
	/// Holds everything OpenStageResultPanel gathers for GetStageReward, set in one go by the
	/// constructor.
	/// </summary>
	[Serializable]
	public class StageRewardRequest {
		public string TransactionId;
		public string PlayerId;
		public string CampaignId;
		public int StageId;
		public string Result;
		public List<ItemQuantitySet> Items;
		public CurrencySet Currency;
        public ExpWrapper Exp;

        public string AWSToken;
        public string DBHashString;
        public StageRewardRequest(
            string TransactionId,
            string PlayerId,
            string CampaignId,
            int StageId,
            string Result,
            List<ItemQuantitySet> Items,
            CurrencySet Currency,
            ExpWrapper Exp,
            string AWSToken,
            string DBHashString
            )
        {
            this.TransactionId = TransactionId;
            this.PlayerId = PlayerId;
            this.CampaignId = CampaignId;
            this.StageId = StageId;
            this.Result = Result;
            this.Items = Items;
            this.Currency = Currency;
            this.Exp = Exp;
            this.AWSToken = AWSToken;
            this.DBHashString = DBHashString;
        }
	}

    [Serializable]
    public class ItemQuantitySet
    {
        public string ItemId;
        public int Quantity;
        public ItemQuantitySet(string ItemId, int Quantity)
        {
            this.ItemId = ItemId;
            this.Quantity = Quantity;
        }
    }

    [Serializable]
    public class CurrencySet {
        public int Coin;
        public int Gem;
        public CurrencySet(int Coin, int Gem)
        {
            this.Coin = Coin;
            this.Gem = Gem;
        }
    }

    /// <summary>
    /// As built by OpenStageResultPanel, Player is the sum of the Quantity values in Units.
    /// </summary>
    [Serializable]
    public class ExpWrapper
    {
        public int Player;
        public List<UnitExpSet> Units;
        public ExpWrapper(int Player, List<UnitExpSet> Units)
        {
            this.Player = Player;
            this.Units = Units;
        }
    }

    [Serializable]
	public class UnitExpSet {
		public string UnitId;
		public int Quantity;
        public UnitExpSet(string UnitId, int Quantity)
        {
            this.UnitId = UnitId;
            this.Quantity = Quantity;
        }
    }

    /// <summary>
    /// JsonConvert fills this in OnStageRewardSuccess, matching JSON keys to these public field
    /// names (case-insensitive by default). Only Chest is checked for null there.
    /// </summary>
    [Serializable]
    public class StageRewardResponse
    {
        public DDBPlayer Player;

        public List<DDBItem> Items;
        public List<DDBUnit> Units;
        public List<DDBLogSet> Log;

        public bool IsExpBoost;
        public bool IsCoinBoost;
        public bool IsLevelUp;
        public bool IsClearGift;

        public List<DDBChest> Chest;

    }
}
