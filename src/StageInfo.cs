/*
 * Lobby panel describing the current stage. Showing and hiding change the canvas group's alpha and
 * raycast blocking and set LobbyManager's lobbySceneState to stageinfo or root. OpenStageInfo
 * reads the current stage from lm.sm and looks up its campaign, act and progress in
 * RepositoryManager. It then fills the translated texts and sizes the progress slider. The close
 * button resumes the game and then hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class StageInfo : MonoBehaviour
    {
        private LobbyManager _lm;
        public CanvasGroup canvasGroup;
        public Transform transform_panelbody;
        public Button button_close;
        public Animator animator;
        
        [Header("Campaign")]
        public TextMeshProUGUI text_campaignname;
        public LanguageComponent lc_campaignname;
        public TextMeshProUGUI text_campaigndesc;
        public LanguageComponent lc_campaigndesc;
        public TextMeshProUGUI text_actname;
        public LanguageComponent lc_actname;
        public TextMeshProUGUI text_stagename;
        public TextMeshProUGUI text_stagecount;
        public Slider slider_stageslider;
        public RectTransform wrapper_slider;
        public Image image_campaignicon;

        /// <summary>
        /// The LobbyManager is found by tag on first use and cached.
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

        private void Awake ()
        {
            // The game resumes before the panel closes and the lobby state returns to root.
            button_close.onClick.AddListener(() => {
                GameManager.Instance.ResumeGame();
                CloseStageInfo();
            });
        }

        public void OpenStageInfo ()
        {   
            SetStageInfoActive(true);

            StageModel stage = lm.sm.currentStage;
            CampaignModel campaign = RepositoryManager.Instance.GetCampaign(stage.campaignId);
            ActModel act = RepositoryManager.Instance.GetActData(stage.actId);
            CampaignProgress cp = RepositoryManager.Instance.GetCampaignProgress(campaign.campaignId);
            Debug.Log("cp.maxPlayStageId : " + cp.maxPlayStageId);

            image_campaignicon.sprite = SpriteManager.Instance.GetSprite(campaign.icon);

            // Translation keys are built from the campaign id, e.g. "campaign_" + id + "_title"
            // and "campaign_" + id + "_desc".
            text_campaignname.text = LanguageManager.Instance.GetTranslate("campaign_" + campaign.campaignId + "_title");
            lc_campaignname.UpdateFontSize();
            lc_campaignname.UpdateFontType();

            text_campaigndesc.text = LanguageManager.Instance.GetTranslate("campaign_" + campaign.campaignId + "_desc");
            lc_campaigndesc.UpdateFontSize();
            lc_campaigndesc.UpdateFontType();

            text_stagecount.text = campaign.stageCount.ToString();
            text_actname.text = LanguageManager.Instance.GetTranslate("act_" + act.actId);
            lc_actname.UpdateFontSize();
            lc_actname.UpdateFontType();
            text_stagename.text = stage.stageName;

            // The slider runs from 1 to the highest stage reached, with the handle on the current
            // stage.
            slider_stageslider.maxValue = (float) cp.maxPlayStageId;
            slider_stageslider.minValue = 1;
            slider_stageslider.value = (float) stage.stageId;
            // The float casts prevent integer division, e.g. maxPlayStageId 5 and stageCount 20
            // give a width of 480 × 0.25 = 120. As ints, 5 / 20 would give 0.
            wrapper_slider.sizeDelta = new Vector2(480 * ((float) cp.maxPlayStageId / (float) campaign.stageCount), wrapper_slider.sizeDelta.y);
        }

        public void CloseStageInfo ()
        {
            SetStageInfoActive(false);
        }

        /// <summary>
        /// The panel is hidden by alpha and raycast blocking rather than by deactivating it, so the
        /// close listener set in Awake stays registered.
        /// </summary>
        private void SetStageInfoActive (bool value)
        {
            if (value)
            {
                canvasGroup.alpha = 1f;
                canvasGroup.blocksRaycasts = true;
                lm.lobbySceneState = LobbySceneState.stageinfo;
            }
            else
            {
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
                lm.lobbySceneState = LobbySceneState.root;
            }
        }
    }
}
