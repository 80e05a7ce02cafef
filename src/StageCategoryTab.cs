/*
 * Tab for one stage category. Init stores the panel, the campaign and a zero-based category value,
 * shows the value counting from one and sends clicks to the panel's SelectStageCategoryListItem.
 * SetListItemActive switches the label between the default and active colours.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace EllaLor
{
    public class StageCategoryTab : MonoBehaviour
    {
        private CampaignPanel campaignPanel;
        public CampaignModel campaignData;
        public TextMeshProUGUI text_label;
        public Button button;
        public int categoryValue;
        public Color color_default;
        public Color color_active;

        public void InitStageCategoryTab (CampaignPanel campaignPanel, CampaignModel campaignData, int value)
        {
            this.campaignPanel = campaignPanel;
            this.campaignData = campaignData;
            this.categoryValue = value;

            // The label counts from one, e.g. value 0 shows "1".
            this.text_label.text = (value + 1).ToString();

            // AddListener adds to any existing listeners, so calling Init twice makes one click
            // run the handler twice.
            this.button.onClick.AddListener(() => {
                campaignPanel.SelectStageCategoryListItem(this);
            });
        }

        public void SetListItemActive (bool value)
        {
            this.text_label.color = (value) ? color_active : color_default;
        }
    }
}
