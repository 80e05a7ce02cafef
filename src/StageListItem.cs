/*
 * One stage button in the campaign list. It shows the stage id and locks or unlocks itself against
 * a limit taken from campaign progress. Clicks are forwarded to the panel's SelectStageListItem.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace EllaLor
{
    public class StageListItem : MonoBehaviour
    {
        private LobbyManager _lm;
        public CampaignModel campaignData;
        public StageModel stageData;
        public TextMeshProUGUI text_stage;
        public Image image_lock;
        public Sprite sprite_locked;
        public Sprite sprite_unlocked;
        public Button button;
        public Image image_active;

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

        public void InitStageListItem (CampaignPanel campaignPanel, CampaignModel campaignData, StageModel stageData)
        {
            this.campaignData = campaignData;
            this.stageData = stageData;
            text_stage.text = stageData.stageId.ToString();

            CampaignProgress cp = RepositoryManager.Instance.GetCampaignProgress(campaignData.campaignId);
            // The limit starts at the highest stage played and goes up by one if that stage is
            // cleared and a further stage exists. E.g. stage 4 cleared with stageCount 10 gives
            // limit 5, so stage 6 stays locked; with stageCount 4 the limit stays 4.
            int limit = cp.maxPlayStageId;
            if (PlayerManager.Instance.IsStageCleared(campaignData.campaignId, cp.maxPlayStageId))
            {
                if (limit + 1 <= campaignData.stageCount)
                {
                    limit += 1;
                }
            }

            // The same test, stageId <= limit, sets both the lock sprite and the button's
            // interactable flag.
            image_lock.sprite = (stageData.stageId <= limit) ? sprite_unlocked : sprite_locked;
            
            // AddListener adds to existing listeners, so calling Init again adds another click
            // handler.
            this.button.onClick.AddListener(() => {
                Debug.Log("Load play scene, campaignId : " + campaignData.campaignId + ", stageId : " + stageData.stageId.ToString());
                campaignPanel.SelectStageListItem(this);
            });

            button.interactable = (stageData.stageId <= limit);
        }

        public void SetActiveState (bool value)
        {
            this.image_active.enabled = value;
        }
    }
}
