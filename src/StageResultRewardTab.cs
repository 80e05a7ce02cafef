/*
 * A tab button on the stage result panel. Clicking it asks the panel to show this tab's reward
 * type, and the panel then calls SetButtonActive on every tab to tint the active tab's label and
 * count.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor {
    public class StageResultRewardTab : MonoBehaviour {

        public StageResultPanel stageResultPanel;
        public RewardType rewardType;
        public Button button;

        public TextMeshProUGUI text_label;
        public TextMeshProUGUI text_count;
        public int count;

        public Color color_default;
        public Color color_active;

        private void Awake()
        {
            button.onClick.AddListener(() => 
            {
                stageResultPanel.ShowRewardPanel(rewardType);
            });
        }
        public void SetButtonActive(bool value) {
            text_label.color = value ? color_active : color_default;
            text_count.color = value ? color_active : color_default;
        }

    }
}
