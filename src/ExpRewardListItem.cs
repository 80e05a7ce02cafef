using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    /// <summary>
    /// Exp reward row of one unit, showing its portrait, name and "+exp".
    /// </summary>
    public class ExpRewardListItem : MonoBehaviour
    {
        public Image image_portrait;
        public TextMeshProUGUI text_name;
        public TextMeshProUGUI text_exp;

        public void Init(UnitModel unitData, int exp)
        {
            UnitStyle unitStyle = RepositoryManager.Instance.GetPlayerUnitStyle(unitData.unitId);
            image_portrait.sprite = SpriteManager.Instance.GetPortrait(unitData, unitStyle);
            text_name.text = unitData.name;
            text_exp.text = "+" + exp + " Exp";
        }
    }
}
