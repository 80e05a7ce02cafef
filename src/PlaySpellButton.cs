/*
 * Shows one spell as a clickable dock entry. Init fills in the name, the scaled SP cost and the
 * icon from the spell data and the unit's upgrade tier. A click hands this button back to the
 * owning dock, which acts on its spellId.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using SYNONEX;

namespace EllaLor
{
    public class PlaySpellButton : MonoBehaviour
    {
        public PlaySpellDock playSpellDock;
        public Button button;
        public string spellId;
        public Image image_icon;
        public TextMeshProUGUI text_sp;
        public TextMeshProUGUI text_name;

        public void Init(PlaySpellDock playSpellDock, string unitId, SpellModel spellData)
        {
            this.playSpellDock = playSpellDock;
            this.spellId = spellData.spellId;
            {
                UnitModel tmp = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
                // The unit record is cloned before it is read, so nothing here works on the
                // repository's own instance.
                UnitModel unitData = tmp.Clone() as UnitModel;

                UnitMeta playerUnitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);
                int unitLevel = playerUnitMeta.level;

                UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitLevel);

                // The cost is the upgrade multiplier times the spell's base SP, truncated and
                // raised to at least 1. For example, 0.5 × 1 gives 0.5, which truncates to 0 and
                // is shown as 1.
                int sp = (int)(unitUpgrade.sp * spellData.sp);
                if(sp < 1)
                {
                    sp = 1;
                }

                this.text_name.text = spellData.name;
                this.text_sp.text = sp.ToString();
                this.image_icon.sprite = SpriteManager.Instance.GetSprite("spell_" + spellData.spellId);

                this.button.onClick.AddListener(() => 
                {
                    this.playSpellDock.SelectSpellButton(this);
                });
            }
        }
    }
}
