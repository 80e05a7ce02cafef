/*
 * Shows a panel for reviving one unit. OpenRecoverPanel remembers the unit and shows the panel
 * body. The recover button then clears that unit's dead flag, writes its meta back through
 * RepositoryManager and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using SYNONEX;

namespace EllaLor
{
    public class RecoverPanelScript : MonoBehaviour
    {
        private PlayUIManager _pum;
        public PlayUIManager pum
        {
            get
            {
                // Found by tag on the first read and cached after that; FindGameObjectWithTag
                // returns null when no object has the tag.
                if(_pum == null)
                {
                    _pum = GameObject.FindGameObjectWithTag("PlayUIManager").GetComponent<PlayUIManager>();
                }
                return _pum;
            }
        }

        private string unitId;

        public Transform panel_body;
        public Button button_close;
        public Button button_recover;

        private void Awake()
        {
            button_close.onClick.AddListener(()=> 
            {
                CloseRecoverPanel();
            });
            button_recover.onClick.AddListener(()=> 
            {
                // The lambda reads unitId when clicked, not when Awake runs, so it acts on the
                // unit passed to the latest OpenRecoverPanel call.
                ProcessRecover(unitId);
            });
        }

        public void OpenRecoverPanel(UnitModel unitData)
        {
            unitId = unitData.unitId;

            SetRecoverPanelActive(true);
        }

        public void CloseRecoverPanel()
        {
            SetRecoverPanelActive(false);
        }

        private void SetRecoverPanelActive(bool value)
        {
            panel_body.gameObject.SetActive(value);
        }

        private void ProcessRecover(string unitId)
        {
            #region Play UI ProcessRecover PROCESS
            UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitId);
            ObjectProperty unitOp = PlayerManager.Instance.GetPlayerUnitOp(unitId);

            unitOp.isDead = false;

            RepositoryManager.Instance.UpdatePlayerUnitMeta(unitMeta);

            CloseRecoverPanel();
            #endregion
        }
    }
}
