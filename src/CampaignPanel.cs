/*
 * Runs the lobby's campaign screen: a list of campaigns, a row of tabs that splits the selected
 * campaign's stages into pages of 100, and a grid of stages for the chosen page. Opening rebuilds
 * the campaign list and preselects the last played campaign. Picking a campaign rebuilds the tabs
 * and selects the tab holding the player's next stage; that rebuilds the stage grid and scrolls it
 * so the stage is visible. Picking a stage needs at least one deck unit, then stores the campaign
 * and stage on PlayerManager and loads the play scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SYNONEX;

namespace EllaLor
{
    public class CampaignPanel : MonoBehaviour
    {
        /// <summary>
        /// LobbyManager and LobbyUIManager are located by tag on first access and cached for later
        /// calls.
        /// </summary>
        private LobbyManager _lm;
        public LobbyManager lm
        {
            get
            {
                if (this._lm == null)
                {
                    this._lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return this._lm;
            }
        }

        private LobbyUIManager _lum;
        public LobbyUIManager lum
        {
            get
            {
                if (this._lum == null)
                {
                    this._lum = GameObject.FindGameObjectWithTag("LobbyUIManager").GetComponent<LobbyUIManager>();
                }
                return this._lum;
            }
        }

        public CanvasGroup canvasGroup;

        public Transform transform_panelbody;

        public Button button_close;

        [Header("Campaign")]
        public Transform listitem_campaign;
        public Transform container_campaign;
        public List<CampaignListItem> campaignItems;

        [Header("Stage Category")]
        public Transform tab_stagecategory;
        public Transform container_stagecategory;
        public List<StageCategoryTab> stageCategoryItems;

        [Header("Stage")]
        public Transform listitem_stage;
        public Transform container_stage;
        public ScrollRect scrollrect_stage;

        private void Awake()
        {
            this.button_close.onClick.AddListener(() =>
            {
                this.CloseCampaignPanel();
            });
        }

        public void OpenCampaignPanel()
        {
            Debug.Log("CampaignPanel.OpenPausePanel()");
            this.lm.lobbySceneState = LobbySceneState.campaign;

            this.SetCampaignPanelActive(true);

            MakeCampaignList();
        }

        public void CloseCampaignPanel()
        {
            this.lm.lobbySceneState = LobbySceneState.root;

            this.SetCampaignPanelActive(false);
        }

        /// <summary>
        /// Hides by alpha and raycast blocking instead of deactivating, so the GameObject and the
        /// listener added in Awake stay live.
        /// </summary>
        private void SetCampaignPanelActive(bool value)
        {
            if (value)
            {
                this.canvasGroup.alpha = 1;
                this.canvasGroup.blocksRaycasts = true;
            }
            else
            {
                this.canvasGroup.alpha = 0;
                this.canvasGroup.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Highlights the clicked campaign by id, then finds the next stage to play:
        /// lastPlayStageId, plus one if that stage is cleared and a later stage exists. E.g. stage
        /// 100 cleared in a 250-stage campaign gives 101, category (101-1)/100 = 1, stages 101 to
        /// 200; stage 250 cleared stays 250, category 2.
        /// </summary>
        public void SelectCampaignListItem(CampaignListItem selectedListItem)
        {
            foreach (CampaignListItem item in this.campaignItems)
            {
                item.SetActiveState(item.campaignData.campaignId.Equals(selectedListItem.campaignData.campaignId));
            }

            CampaignProgress campaignProgress = RepositoryManager.Instance.GetCampaignProgress(selectedListItem.campaignData.campaignId);
            int currentMaxStage = campaignProgress.lastPlayStageId;
            if (PlayerManager.Instance.IsStageCleared(selectedListItem.campaignData.campaignId, campaignProgress.lastPlayStageId) && (campaignProgress.lastPlayStageId + 1) <= selectedListItem.campaignData.stageCount)
            {
                currentMaxStage += 1;
            }
            int categoryValue = (currentMaxStage - 1) / 100;

            MakeStageCategory(selectedListItem.campaignData);
            this.SelectStageCategoryListItem(selectedListItem.campaignData, categoryValue);
        }

        /// <summary>
        /// Tab-click overload: it compares tabs by reference and shows stages categoryValue*100+1
        /// to categoryValue*100+100, e.g. category 1 gives 101 to 200.
        /// </summary>
        public void SelectStageCategoryListItem(StageCategoryTab stageCategoryListItem)
        {
            foreach (StageCategoryTab item in this.stageCategoryItems)
            {
                item.SetListItemActive(stageCategoryListItem == item);
            }

            MakeStageList(stageCategoryListItem.campaignData, stageCategoryListItem.categoryValue * 100 + 1, stageCategoryListItem.categoryValue * 100 + 100);
        }

        /// <summary>
        /// Overload used when the category is computed rather than clicked; it matches tabs by
        /// categoryValue.
        /// </summary>
        public void SelectStageCategoryListItem(CampaignModel campaignData, int categoryValue)
        {
            foreach (StageCategoryTab item in this.stageCategoryItems)
            {
                item.SetListItemActive(item.categoryValue == categoryValue);
            }

            MakeStageList(campaignData, categoryValue * 100 + 1, categoryValue * 100 + 100);
        }

        /// <summary>
        /// Rebuilds the list from RepositoryManager.campaignList. For the campaign matching
        /// LastPlayCampaign it runs the same next-stage selection as SelectCampaignListItem; if
        /// none matches, no tabs or stages are built. Unity's Destroy is deferred to the end of the
        /// frame, so the old children still exist while new ones are added.
        /// </summary>
        private void MakeCampaignList()
        {
            this.campaignItems.Clear();
            this.DestroyChildGameObject(this.container_campaign);

            string campaignId = PlayerManager.Instance.playerData.LastPlayCampaign;
            foreach (CampaignModel item in RepositoryManager.Instance.campaignList)
            {
                // SetParent keeps world position and scale by default, so localScale is reset to
                // one afterwards.
                Transform listitem = Instantiate(this.listitem_campaign);
                listitem.SetParent(this.container_campaign);
                listitem.localScale = Vector3.one;
                listitem.position = Vector2.zero;
                CampaignListItem campaignListItem = listitem.GetComponent<CampaignListItem>();
                campaignListItem.InitCampaignListItem(this, item);
                this.campaignItems.Add(campaignListItem);

                if (campaignId.Equals(item.campaignId))
                {
                    campaignListItem.SetActiveState(campaignId.Equals(item.campaignId));

                    CampaignProgress campaignProgress = RepositoryManager.Instance.GetCampaignProgress(campaignId);
                    int currentMaxStage = campaignProgress.lastPlayStageId;
                    if (PlayerManager.Instance.IsStageCleared(campaignListItem.campaignData.campaignId, campaignProgress.lastPlayStageId) && (campaignProgress.lastPlayStageId + 1) <= campaignListItem.campaignData.stageCount)
                    {
                        currentMaxStage += 1;
                    }
                    int categoryValue = (currentMaxStage - 1) / 100;

                    this.MakeStageCategory(item);
                    this.SelectStageCategoryListItem(item, categoryValue);
                }
            }
        }

        private void MakeStageCategory(CampaignModel campaignData)
        {
            this.DestroyChildGameObject(this.container_stagecategory);
            this.stageCategoryItems.Clear();

            int count = campaignData.stageCount;
            // The tab count is stageCount/100 rounded up: 250 stages give 3 tabs, 200 give 2, and
            // 0 give none.
            int tabCount = count / 100;
            if ((count % 100) != 0)
            {
                tabCount = tabCount + 1;
            }
            for (int i = 0; i < tabCount; i++)
            {
                Transform listitem = Instantiate(this.tab_stagecategory);
                listitem.SetParent(this.container_stagecategory);
                listitem.localScale = Vector3.one;
                listitem.position = Vector2.zero;
                StageCategoryTab tabItem = listitem.GetComponent<StageCategoryTab>();
                tabItem.InitStageCategoryTab(this, campaignData, i);
                this.stageCategoryItems.Add(tabItem);
            }
        }

        /// <summary>
        /// Builds items only for stages whose stageId lies in [start, end]; index counts the built
        /// items and activeIndex records where the next stage to play sits among them.
        /// </summary>
        private void MakeStageList(CampaignModel campaignData, int start, int end)
        {
            this.DestroyChildGameObject(this.container_stage);

            CampaignProgress campaignProgress = RepositoryManager.Instance.GetCampaignProgress(campaignData.campaignId);

            Dictionary<int, StageModel> campaignStageDict = RepositoryManager.Instance.campaignStageDictionary[campaignData.campaignId];
            int activeIndex = -1;
            int index = 0;
            int currentMaxStage = campaignProgress.lastPlayStageId;
            if (PlayerManager.Instance.IsStageCleared(campaignData.campaignId, campaignProgress.lastPlayStageId) && (campaignProgress.lastPlayStageId + 1) <= campaignData.stageCount)
            {
                currentMaxStage += 1;
            }
            foreach (KeyValuePair<int, StageModel> item in campaignStageDict)
            {
                if (start <= item.Value.stageId && item.Value.stageId <= end)
                {
                    Transform listitem = Instantiate(this.listitem_stage);
                    listitem.SetParent(this.container_stage);
                    listitem.localScale = Vector3.one;
                    listitem.position = Vector2.zero;
                    StageListItem stageListItem = listitem.GetComponent<StageListItem>();
                    stageListItem.InitStageListItem(this, campaignData, item.Value);
                    stageListItem.SetActiveState(item.Value.stageId == currentMaxStage);

                    if (item.Value.stageId == currentMaxStage)
                    {
                        activeIndex = index;
                    }
                    index = index + 1;
                }
            }

            // Layout is forced up to date before the container position is read and adjusted.
            Canvas.ForceUpdateCanvases();
            if (activeIndex != -1)
            {
                // Fixed stage-grid layout numbers: viewport height, row height, spacing, padding
                // and 8 items per row. The scroll lands correctly only while these match the
                // grid's real layout.
                float listHeight = 485;

                float listitemHeight = 87;
                float listitemSpacing = 5;
                float paddingTop = 10;
                float paddingBottom = 10;
                int listitemsPerRow = 8;

                int totalCount = index;

                int lineCount = Mathf.CeilToInt((float)totalCount / listitemsPerRow);
                int activeLine = activeIndex / listitemsPerRow;
                // E.g. 100 items make 13 rows, totalHeight 92*13-5+20 = 1211 and maxHeight
                // 1211-485 = 726. With activeIndex 50 on row 6, currentTopPosition is 6*92-5+10 =
                // 557 and minimumTopPosition is 557-485+87+5+10 = 174.
                float totalHeight = (listitemHeight + listitemSpacing) * lineCount - listitemSpacing + paddingBottom * 2;
                float minHeight = 0;
                float maxHeight = totalHeight - listHeight;
                maxHeight = maxHeight < 0f ? 0f : maxHeight;
                float currentTopPosition = activeLine * (listitemHeight + listitemSpacing) - listitemSpacing + paddingTop;
                float minimumTopPosition = currentTopPosition - listHeight + listitemHeight + listitemSpacing + paddingTop;
                float maximumTopPosition = currentTopPosition > maxHeight ? maxHeight : currentTopPosition;
                float minimumBottomPosition = minimumTopPosition < minHeight ? minHeight : minimumTopPosition;
                RectTransform rt = this.container_stage.GetComponent<RectTransform>();
                // The container moves only when its y offset lies outside the window that shows
                // the active row. It is then clamped into that window, with bounds limited to 0
                // and maxHeight, so in the example any y outside 174 to 557 lands on the nearer
                // end.
                if (rt.anchoredPosition.y < minimumTopPosition || rt.anchoredPosition.y > currentTopPosition)
                {
                    float y = Mathf.Clamp(rt.anchoredPosition.y, minimumBottomPosition, maximumTopPosition);
                    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, y);
                }
            }
            else
            {
                // With no next stage on this page, the grid scrolls to the top.
                this.scrollrect_stage.verticalNormalizedPosition = 1;
            }
        }

        /// <summary>
        /// Counts deck slots that have a unit id; an empty deck opens a message panel and leaves
        /// the campaign screen open.
        /// </summary>
        public void SelectStageListItem(StageListItem stageListItem)
        {
            List<Formation> formations = RepositoryManager.Instance.GetDeck();
            int count = 0;
            foreach (Formation item in formations)
            {
                if (!string.IsNullOrEmpty(item.unitId))
                {
                    count++;
                }
            }

            if (count == 0)
            {
                this.lm.lum.panel_message.OpenMessagePanel(lm.lobbySceneState, LanguageManager.Instance.GetTranslate("ui_nowarrior"), LanguageManager.Instance.GetTranslate("ui_nowarrior_desc"), true, null, false);
                return;
            }

            // The campaign and stage are written to PlayerManager before LoadPlayScene is called;
            // during the tutorial, Battle3 is then triggered.
            this.lm.lum.panel_campaign.CloseCampaignPanel();

            PlayerManager.Instance.playerData.LastPlayCampaign = stageListItem.campaignData.campaignId;
            PlayerManager.Instance.stageId = stageListItem.stageData.stageId;

            this.lm.LoadPlayScene();

            if (this.lm.tm.isTutorialRunning)
            {
                this.lm.tm.Battle3();
            }
        }

        /// <summary>
        /// Gathers the children first and destroys them afterwards, so no destruction is requested
        /// while the Transform is being enumerated.
        /// </summary>
        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> tobeDestroyed = new List<GameObject>();
            foreach (Transform child in parent)
            {
                tobeDestroyed.Add(child.gameObject);
            }
            tobeDestroyed.ForEach((child) =>
            {
                Destroy(child);
            });
        }
    }
}
