/*
 * Shows the reward chest screen: a point bar out of 100, indicators lit per 30 points, an
 * add-chest button and one dock per held reward chest placed in its slot. Opening sets the lobby
 * state to chest, refreshes the bar and rebuilds the docks from RepositoryManager; closing
 * restores the root state. Pressing add shows a processing overlay and starts the SyncManager
 * request; the success handlers refresh player data, repository and UI in a fixed order, and the
 * fail handlers hide the overlay and open the error panel. The request and response classes carry
 * server payloads read with Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace EllaLor
{
    public class ChestPanel : MonoBehaviour
    {
        private LobbyManager _lm;
        /// <summary>
        /// Found by tag on first use and cached; an object tagged LobbyManager must exist, or
        /// GetComponent is called on null. The null check also fetches again once the cached
        /// manager is destroyed, since destroyed Unity objects compare equal to null.
        /// </summary>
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
        public Button  button_close;
        public Animator animator;
        public Slider    slider_rewardpoint;
        public TextMeshProUGUI text_rewardpoint;
        public Image[] image_chestindicator;
        public Color color_indicatoron;
        public Color color_indicatoroff;
        public Button button_addrewardchest;
        public Image image_addrewardchest;
        public Color color_enable;
        public Color color_disable;

        [Header("Reward Chest")]
        public Transform[] rewardChestSlot;
        public Transform rewardChestPrefab;

        [Header("Reward Chest Info")]
        public RewardChestInfoPanel panel_rewardchestinfo;

        [Header("Open Chest Result Panel")]
        public ChestResultPanel panel_chestresult;

        void Awake()
        {
            // Close resumes the game through GameManager before hiding the panel and the resources
            // overlay.
            button_close.onClick.AddListener( () =>
            { 
                GameManager.Instance.ResumeGame(); 
                CloseChestPanel();
                lm.lum.resourcesOverUI.HideOverUIPanel();
            } );

            button_addrewardchest.onClick.AddListener( () => { OnPressAddRewardChest(); } );
            
            // Matches the fixed 100 written after the slash in the point text.
            slider_rewardpoint.maxValue = 100;
        }

        /// <summary>
        /// Texts, button state and docks are filled before the panel becomes visible, so it does
        /// not appear with stale entries.
        /// </summary>
        public void OpenChestPanel()
        {
            lm.lobbySceneState = LobbySceneState.chest;
            lm.lum.resourcesOverUI.ShowOverUIPanel();

            InitChestPanel();
            MakeRewardChestDock();
            SetChestPanelActive(true);
        }

        public void CloseChestPanel()
        {
            lm.lobbySceneState = LobbySceneState.root;
            lm.lum.resourcesOverUI.HideOverUIPanel();
            
            SetChestPanelActive(false);
        }

        /// <summary>
        /// Hides through alpha and raycast blocking instead of deactivating the GameObject, so the
        /// component and its button listeners stay live.
        /// </summary>
        private void SetChestPanelActive(bool value)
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

        private void InitChestPanel()
        {
            ChestProgress chestProgress = RepositoryManager.Instance.GetChestProgress(ChestType.reward);
            if(chestProgress != null)
            {
                // Init Reward Point.
                slider_rewardpoint.value        = chestProgress.point;

                // Adding a chest is enabled from 30 points up; both branches write the same point
                // text.
                if(chestProgress.point >= 30)
                {
                    button_addrewardchest.interactable      = true;
                    image_addrewardchest.color              = color_enable;
                    text_rewardpoint.text                   = chestProgress.point.ToString() + "/" + 100.ToString();
                }
                else
                {
                    button_addrewardchest.interactable      = false;
                    image_addrewardchest.color              = color_disable;
                    text_rewardpoint.text                   = chestProgress.point.ToString() + "/" + 100.ToString();
                }

                // One indicator lights per full 30 points: 75 points gives 2, 29 gives 0, 100
                // gives 3; indicators past that count stay off.
                int indicatorPoint = (int)(chestProgress.point / 30f);
                for(int i = 0; i < image_chestindicator.Length; i++)
                {
                    image_chestindicator[i].color           = i < indicatorPoint ? color_indicatoron : color_indicatoroff;
                }
            }
            else
            {
                // Init Reward Point.
                slider_rewardpoint.value        = 0;
                // Without saved progress the panel shows 0/100, the add button disabled and every
                // indicator off.
                text_rewardpoint.text           = 0.ToString() + "/" + 100.ToString();

                button_addrewardchest.interactable      = false;
                image_addrewardchest.color              = color_disable;

                for(int i = 0; i < image_chestindicator.Length; i++)
                {
                    image_chestindicator[i].color   = color_indicatoroff;
                }
            }

            // Four or more held reward chests disables adding whatever the points, overriding both
            // branches above.
            if(RepositoryManager.Instance.rewardChestList.Count >= 4)
            {
                button_addrewardchest.interactable      = false;
                image_addrewardchest.color              = color_disable;
            }
        }

        /// <summary>
        /// Rebuilds from scratch on each call: old docks are destroyed, then one prefab instance is
        /// made per dictionary entry, its key choosing the slot transform.
        /// </summary>
        private void MakeRewardChestDock()
        {
            // 1. Destroy RewardChestDock within reward chest slot.
            foreach(Transform slot in rewardChestSlot)
            {
                DestroyChildGameObject(slot);
            }

            // 2. Make RewardChestDock within reward chest slot based on chestDictionary.
            foreach(KeyValuePair<int, ChestModel> chestData in RepositoryManager.Instance.rewardChestDictionaryBySlotIndex)
            {
                Transform rewardChestDock = Instantiate(rewardChestPrefab);
                rewardChestDock.SetParent(rewardChestSlot[chestData.Key]);
                rewardChestDock.localScale = Vector3.one;
                // Scale and position are reset after SetParent, which keeps the world transform by
                // default, so the dock sits at its slot's origin at normal size.
                rewardChestDock.localPosition = Vector2.zero;
                
                RewardChestListItem script = rewardChestDock.GetComponent<RewardChestListItem>();
                script.Init(this, chestData.Value);
            }
        }

        private void OnPressAddRewardChest()
        {
            lm.lum.processingOverUI.ShowOverUIPanel();
            // The success and fail handlers below each hide this overlay again.
            StartCoroutine(SyncManager.Instance.AddRewardChest(PlayerManager.Instance.playerData.PlayerId));
        }

        public void OnAddRewardChestSuccess(APIResponse response)
        {
            lm.lum.processingOverUI.HideOverUIPanel();
            
            SoundManager.Instance.Play("success");

            // response.record is a JSON string whose field names must match
            // AddRewardChestResponse.
            AddRewardChestResponse arc = JsonConvert.DeserializeObject<AddRewardChestResponse>(response.record);

            // Player data is set first because chest progress is read back from it next; the
            // repository chest list is replaced before the docks are rebuilt from it, and
            // InitChestPanel runs after both so the point bar and the four-chest limit see the new
            // state.
            PlayerManager.Instance.SetPlayerData(arc.Player);
                        
            RepositoryManager.Instance.InitChestProgress(PlayerManager.Instance.playerData.ChestProgress);
            RepositoryManager.Instance.InitRewardChest(arc.Chests);
            MakeRewardChestDock();

            InitChestPanel();
            lm.lum.UpdateChestButton();

            // Opens the info panel for the chest just added, looked up by its HaveId.
            panel_rewardchestinfo.OpenRewardChestInfoPanel(arc.Chest.HaveId);
        }

        /// <summary>
        /// Two overloads per failure: one hands the APIResponse to the error panel, the other a
        /// plain message.
        /// </summary>
        public void OnAddRewardChestFail(APIResponse response)
        {
            lm.lum.processingOverUI.HideOverUIPanel();

            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(response);
        }

        public void OnAddRewardChestFail(string message)
        {
            lm.lum.processingOverUI.HideOverUIPanel();

            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(message);
        }

        public void OnOpenRewardChestSuccess(APIResponse response)
        {
            lm.lum.processingOverUI.HideOverUIPanel();
            
            SoundManager.Instance.Play("success");

            panel_rewardchestinfo.CloseRewardChestInfoPanel();

            OpenRewardChestResponse orc = JsonConvert.DeserializeObject<OpenRewardChestResponse>(response.record);

            // Step 1. Update resources.
            PlayerDelta playerDelta = PlayerManager.Instance.SetPlayerData(orc.Player);

            // SetPlayerData returns the change from the previous player data; coin and gem UI
            // update only when their delta is non-zero.
            if(playerDelta.Coin != 0)
            {
                lm.lum.UpdateCoinUI(playerDelta.Coin, true);
            }

            if((playerDelta.PurpleGem != 0) || (playerDelta.OrangeGem != 0))
            {
                lm.lum.UpdateGemUI(playerDelta.PurpleGem, playerDelta.OrangeGem, true);
            }
            
            // Step 2. Update RewardChestList UI.
            RepositoryManager.Instance.RemoveRewardChest(orc.Chest.HaveId);
            // The opened chest leaves the repository before the docks are rebuilt, so its slot
            // comes back empty.
            MakeRewardChestDock();
            
            // Step 3. Update Each Chests.
            InitChestPanel();
            lm.lum.UpdateChestButton();

            // Step 4. Add Consumable Item.
            PlayerManager.Instance.AddConsumable(orc.Consumable.ItemId, 1, orc.Consumable.HaveId);


            // Step 5. Open RewardChestResult Panel.
            panel_chestresult.OpenChestResultPanel(orc);
        }

        public void OnOpenRewardChestFail(APIResponse response)
        {
            lm.lum.processingOverUI.HideOverUIPanel();

            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(response);
        }

        public void OnOpenRewardChestFail(string message)
        {
            lm.lum.processingOverUI.HideOverUIPanel();

            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(message);
        }

        /// <summary>
        /// Children are gathered into a list first and destroyed afterward, so the parent's child
        /// collection is not altered while it is being enumerated; Unity finishes Destroy at the
        /// end of the frame.
        /// </summary>
        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> children = new List<GameObject>();
            foreach(Transform child in parent)
            {
                children.Add(child.gameObject);
            }

            children.ForEach(child => Destroy(child));
        }
    }

    /// <summary>
    /// Request body for adding a reward chest; field names become the JSON keys.
    /// </summary>
    [Serializable]
    public class AddRewardChestRequest
    {
        public string PlayerId;
        public string AWSToken;

        public AddRewardChestRequest(string PlayerId, string AWSToken)
        {
            this.PlayerId = PlayerId;
            this.AWSToken = AWSToken;
        }
    }

    /// <summary>
    /// Chests replaces the repository's reward chest list, and Chest is the one shown in the info
    /// panel afterward.
    /// </summary>
    [Serializable]
    public class AddRewardChestResponse
    {
        public DDBPlayer Player;
        public List<DDBChest> Chests;
        public DDBChest Chest;
    }

    [Serializable]
    public class OpenRewardChestRequest
    {
        public string PlayerId;
        public string HaveId;
        public string AWSToken;

        public OpenRewardChestRequest(string PlayerId, string HaveId, string AWSToken)
        {
            this.PlayerId = PlayerId;
            this.HaveId = HaveId;
            this.AWSToken = AWSToken;
        }
    }

    /// <summary>
    /// Player supplies the resource deltas, Chest names the opened chest to remove, Consumable is
    /// the item granted once, and AddCoin and AddGem become rows in the result panel.
    /// </summary>
    [Serializable]
    public class OpenRewardChestResponse
    {
        public DDBPlayer Player;
        public DDBChest  Chest;
        public DDBItem   Consumable;
        public int AddCoin;
        public int AddGem;
    }
}
