/*
 * Shows the outcome of using an item: the experience the unit and the player gained, and the
 * player's level progress. OpenUseItemResultPanel sets the lobby state, clears the previous list
 * entries, reads the response's log entries, adds one experience row for the response's unit and
 * updates the player slider before making the panel visible. Both the close and the confirm
 * buttons hide the panel and set the lobby state back to unitinfo.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class UseItemResultPanel : MonoBehaviour
    {
        private LobbyManager _lm;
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
        public Button button_close;
        public Button button_confirm;
        public CanvasGroup canvasGroup;

        // Player Exp
        [Header("Player Exp")]
        public Slider slider_playerexp;
        public TextMeshProUGUI text_levelup;
        public TextMeshProUGUI text_playerlevel;
        public TextMeshProUGUI text_playerexp;
        public LanguageComponent lc_playerexp;
        public TextMeshProUGUI text_addexp;
        public LanguageComponent lc_addexp;

        // Exp List
        [Header("Exp List")]
        public Transform container_explist;
        public Transform listitem_exp;

        private static System.Action<GameObject> adt;

        private void Awake()
        {
            button_close.onClick.AddListener(() => { CloseUseItemResultPanel(); });
            button_confirm.onClick.AddListener(() => { CloseUseItemResultPanel(); });
        }

        public void OpenUseItemResultPanel(UseItemResponse useItemResponse)
        {
            lm.lobbySceneState = LobbySceneState.useitemresult;
            // Old rows are cleared first, so the list shows only this response's unit. Unity's
            // Destroy removes them at the end of the frame, not immediately.
            DestroyChildGameObject(container_explist);
            text_levelup.gameObject.SetActive(useItemResponse.IsLevelUp);
            int exp_unit = 0;
            // If a log type appears more than once, the last entry wins. With no EXP_UNIT entry
            // the unit row gets 0, and with no EXP_PLAYER entry text_addexp keeps its previous
            // text.
            foreach (DDBLogSet logSet in useItemResponse.Log) {
                if (logSet.LogType.Equals("EXP_UNIT"))
                {
                    exp_unit = logSet.Value;
                }
                else if (logSet.LogType.Equals("EXP_PLAYER")) {
                    text_addexp.text = "+" + logSet.Value.ToString();
                }
            }
            DDBUnit unit = useItemResponse.Unit;
            // A fresh copy of the row template is made and placed under the list container with
            // unit scale.
            Transform newItem = Instantiate(listitem_exp);
            newItem.SetParent(container_explist);
            newItem.localScale = Vector3.one;
            newItem.position = Vector2.zero;
            ExpRewardListItem listitem = newItem.GetComponent<ExpRewardListItem>();
            // unit level up handle
            UnitModel unitModel = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unit.UnitId);
            // The row is filled from the local repository's unit model, looked up by the id in the
            // response, together with the parsed unit exp.
            listitem.Init(unitModel, exp_unit);
            // player level up handle
            text_playerlevel.text = PlayerManager.Instance.playerData.Level.ToString();
            // Player progress is checked against the same cap constant the unit panel uses, and
            // the same within-level slider math. With level thresholds of 300 and 500 and 420 exp,
            // the slider reads 120 of 200.
            if (PlayerManager.Instance.playerData.Level < RepositoryManager.unitUpgradeMaxLevel)
            {
                PlayerUpgrade currPlayerLevel = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level);
                PlayerUpgrade nextPlayerLevel = RepositoryManager.Instance.GetPlayerUpgrade(PlayerManager.Instance.playerData.Level + 1);

                text_playerexp.text = PlayerManager.Instance.playerData.Exp.ToString() + "/" + nextPlayerLevel.exp.ToString();
                Debug.Log(currPlayerLevel);
                Debug.Log(nextPlayerLevel);
                slider_playerexp.maxValue = nextPlayerLevel.exp - currPlayerLevel.exp;
                slider_playerexp.value = PlayerManager.Instance.playerData.Exp - currPlayerLevel.exp;
            }
            else
            {
                // At the cap, the max-level label replaces the exp text and the slider is drawn
                // full.
                text_playerexp.text = LanguageManager.Instance.GetTranslate("ui_maxlevel");
                lc_playerexp.UpdateFontSize();
                lc_playerexp.UpdateFontType();
                slider_playerexp.maxValue = 1;
                slider_playerexp.value = 1;
            }
            // The panel becomes visible only after every field is filled.
            SetUseItemResultPanelActive(true);
        }
        public void CloseUseItemResultPanel()
        {
            lm.lobbySceneState = LobbySceneState.unitinfo;
            SetUseItemResultPanelActive(false);
        }

        private void SetUseItemResultPanelActive(bool value)
        {
            if (value)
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

        /// <summary>
        /// Children are gathered into a list first and destroyed afterwards, so the loop never
        /// walks a hierarchy that is changing.
        /// </summary>
        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> gameObjects = new List<GameObject>();

            foreach (Transform transform in parent)
            {
                gameObjects.Add(transform.gameObject);
            }
            gameObjects.ForEach(child => { Destroy(child); });
        }
    }
}
