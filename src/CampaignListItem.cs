/*
 * Shows one campaign in the campaign list with its title, icon and a progress bar, and reports
 * clicks back to CampaignPanel.SelectCampaignListItem; the panel toggles this item's highlight
 * through SetActiveState.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class CampaignListItem : MonoBehaviour
    {
        private CampaignPanel campaignPanel;
        public CampaignModel campaignData;

        public TextMeshProUGUI text_title;
        public LanguageComponent lc_title;

        public Image image_campaignicon;
        public Image image_active;

        public Button button;

        public Slider slider_progress;
        public TextMeshProUGUI text_progress;

        public void InitCampaignListItem(CampaignPanel campaignPanel, CampaignModel campaignData)
        {
            this.campaignPanel = campaignPanel;
            this.campaignData = campaignData;

            this.text_title.text = LanguageManager.Instance.GetTranslate("campaign_" + this.campaignData.campaignId + "_title");
            this.lc_title.UpdateFontSize();
            this.lc_title.UpdateFontType();

            this.image_campaignicon.sprite = SpriteManager.Instance.GetSprite(this.campaignData.icon);

            this.button.onClick.AddListener(() =>
            {
                campaignPanel.SelectCampaignListItem(this);
            });

            // Progress counts the highest played stage, capped at stageCount; e.g. maxPlayStageId
            // 37 of 120 stages shows "37/120 (30.8%)" with the slider at 37 of 120, while 130 of
            // 120 shows 120/120.
            CampaignProgress campaignProgress = RepositoryManager.Instance.GetCampaignProgress(campaignData.campaignId);
            int stage = campaignProgress.maxPlayStageId > campaignData.stageCount ? campaignData.stageCount : campaignProgress.maxPlayStageId;
            float progress = (float)stage / (float)campaignData.stageCount * 100;
            this.text_progress.text = stage.ToString() + "/" + this.campaignData.stageCount.ToString() + " (" + progress.ToString("0.0") + "%)";
            this.slider_progress.maxValue = this.campaignData.stageCount;
            this.slider_progress.value = stage;
        }

        public void SetActiveState(bool value)
        {
            this.image_active.enabled = value;
        }
    }
}
