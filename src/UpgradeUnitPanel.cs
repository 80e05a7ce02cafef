/*
 * Runs the lobby panel that shows one unit's level, experience, stats and rebirth state, and lets
 * the player request an upgrade or a rebirth. OpenUpgradeUnitPanel stores the unit id, switches
 * the lobby scene state, shows the canvas group and calls UpdateUpgradeUnitPanel.
 * UpdateUpgradeUnitPanel reads RepositoryManager, PlayerManager, SpriteManager and LanguageManager
 * to fill every widget and to enable or disable both action buttons. The button listeners added in
 * Awake read the stored unitId when clicked, so a unit must be opened before either button does
 * anything useful. Each action shows the processing overlay and starts a SyncManager coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class UpgradeUnitPanel : MonoBehaviour
    {
        /// <summary>
        /// Both managers are cached and looked up by tag only on first access. If no object carries
        /// the tag, that first access fails.
        /// </summary>
        private LobbyManager _lm;
        private LobbyUIManager _lum;
        public LobbyManager lm
        {
            get
            {
                // Unity's overloaded == also treats a destroyed component as null, so the lookup
                // runs again if the cached manager was destroyed.
                if (_lm == null)
                {
                    _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return _lm;
            }
        }
        public LobbyUIManager lum
        {
            get
            {
                if (_lum == null)
                {
                    _lum = GameObject.FindGameObjectWithTag("LobbyUIManager").GetComponent<LobbyUIManager>();
                }
                return _lum;
            }
        }
        // Unit Upgrade
        [Header("Unit Upgrade")]
        public UnitInfoPanel panel_unitinfo;
        public TextMeshProUGUI text_sp;
        public Image image_portrait;
        public Image image_weapon;
        public Image image_unittype;
        public Text text_name;
        public TextMeshProUGUI text_level;
        public Image image_upgradable;
        public Image image_cardbg;
        public GameObject wrapper_rebirthpattern;
        public Image image_rebirthpattern;
        public LanguageComponent lc_level;
        public Slider slider_exp;
        public Image image_sliderfill;
        public TextMeshProUGUI text_exp;
        public LanguageComponent lc_exp;
        public TextMeshProUGUI text_unitgrade;
        public LanguageComponent lc_unitgrade;
        public TextMeshProUGUI text_unittype;
        public LanguageComponent lc_unittype;
        public TextMeshProUGUI text_life;
        public TextMeshProUGUI text_efficiency;
        public TextMeshProUGUI text_attack;
        public TextMeshProUGUI text_defense;
        public TextMeshProUGUI text_magic;
        public TextMeshProUGUI text_resist;
        public Button button_upgrade;
        public Image image_upgradebutton;
        public Button button_close;
        public Color color_sliderfillnormal;
        public Color color_sliderfillfull;
        public Color color_upgradable;
        public Color color_disable;
        public TextMeshProUGUI text_upgradeunitcost;
        public Image image_upgradeunitcurrencytype;
        public Sprite sprite_coin;
        public Sprite sprite_gem;
        public CanvasGroup canvasGroup;

        /// <summary>
        /// Set by OpenUpgradeUnitPanel and read by the upgrade and rebirth listeners at click time,
        /// not when the listeners are added.
        /// </summary>
        private string unitId;
        public GameObject updowneffect_unitupgrade;
        public GameObject updowneffect_unitrebirth;
        private void Awake()
        {
            // The lambdas read this.unitId each time they run, so a click always acts on the unit
            // opened most recently.
            button_close.onClick.AddListener(() => { CloseUpgradeUnitPanel(); });
            button_upgrade.onClick.AddListener(() => { ProcessUnitUpgrade(this.unitId); });
            // button_rebirth is declared in the Unit Rebirth section further down, and it must be
            // assigned as well because Awake uses it.
            button_rebirth.onClick.AddListener(() => { ProcessUnitRebirth(this.unitId); });
        }

        /// <summary>
        /// The id is stored before the refresh, so the buttons and the widgets refer to the same
        /// unit.
        /// </summary>
        public void OpenUpgradeUnitPanel(string unitId)
        {
            lm.lobbySceneState = LobbySceneState.unitupgrade;
            this.unitId = unitId;
            SetUpgradeUnitPanelActive(true);
            UpdateUpgradeUnitPanel(unitId);
        }
        public void CloseUpgradeUnitPanel()
        {
            lm.lobbySceneState = LobbySceneState.unitinfo;
            SetUpgradeUnitPanelActive(false);
        }

        /// <summary>
        /// Hiding uses alpha and raycast blocking instead of deactivating the GameObject. The
        /// object stays active, so StartCoroutine on this component can still run.
        /// </summary>
        private void SetUpgradeUnitPanelActive(bool value)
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
        /// Rebuilds every widget from repository data for the given unit. It can be called again at
        /// any time to show the current values.
        /// </summary>
        public void UpdateUpgradeUnitPanel(string unitId)
        {
            UnitModel unit = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
            // The upgrade row for the current level holds the cumulative stat bonus and the
            // experience threshold of that level. Both serve as the base for the stat totals and
            // the progress slider below.
            UnitUpgrade upgrade = RepositoryManager.Instance.GetUnitUpgrade(unit.unitType, unit.unitMeta.level);
            text_sp.text = upgrade.sp.ToString();
            // The weapon slot takes priority over the tool slot, and "fist" is used when both are
            // empty. An empty unit loads the sprite "itemmask_fist".
            string weaponName = "fist";
            List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unit.unitId);
            // Indexing assumes the returned list has an entry, possibly null, for every equipment
            // slot.
            if (unitItems[UnitEquipment.weaponSlotIndex] != null)
            {
                WeaponModel weapon = (WeaponModel)RepositoryManager.Instance.GetItemData(unitItems[UnitEquipment.weaponSlotIndex].itemId);
                weaponName = weapon.weaponType.ToString();
            }
            else if (unitItems[UnitEquipment.toolSlotIndex] != null)
            {
                ToolModel tool = (ToolModel)RepositoryManager.Instance.GetItemData(unitItems[UnitEquipment.toolSlotIndex].itemId);
                weaponName = tool.toolType.ToString();
            }
            image_weapon.sprite = SpriteManager.Instance.GetSprite("itemmask_" + weaponName);
            image_unittype.sprite = SpriteManager.Instance.GetSprite("unittype_" + unit.unitType.ToString());
            text_name.text = unit.name.ToString();
            text_level.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + unit.unitMeta.level.ToString();
            lc_level.UpdateFontSize();
            lc_level.UpdateFontType();

            UnitMeta unitMeta = (UnitMeta)RepositoryManager.Instance.GetPlayerUnitMeta(unit.unitId).Clone();
            // These indicators are reset first because the branches below only turn them on.
            // Without the reset, a state left over from a previously shown unit would stay
            // visible.
            image_upgradable.gameObject.SetActive(false);
            updowneffect_unitupgrade.SetActive(false);
            image_upgradeunitcurrencytype.gameObject.SetActive(true);
            text_upgradeunitcost.gameObject.SetActive(true);
            if (unitMeta.level < RepositoryManager.unitUpgradeMaxLevel)
            {
                UnitUpgrade nextUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unit.unitType, unitMeta.level + 1);
                // Experience thresholds are cumulative, so the slider shows progress inside the
                // current level. With a current threshold of 100, a next threshold of 250 and 180
                // exp, the text reads "180/250" and the slider reads 80 of 150.
                text_exp.text = unitMeta.exp + "/" + nextUpgrade.exp.ToString(); ;
                slider_exp.maxValue = nextUpgrade.exp - upgrade.exp;
                slider_exp.value = unitMeta.exp - upgrade.exp;

                // The n0 format adds group separators and drops decimals, so 12500 shows as
                // "12,500" under an English culture.
                text_upgradeunitcost.text = $"{nextUpgrade.currencyValue:n0}";
                text_upgradeunitcost.color = Color.white;
                // The unit qualifies once its exp reaches the next threshold. Whether the button
                // is enabled then depends on whether the player can afford the cost.
                if (unitMeta.exp >= nextUpgrade.exp)
                {
                    image_upgradable.gameObject.SetActive(true);
                    image_sliderfill.color = color_sliderfillfull;
                    // A currency type other than coin or gem falls to the else branch, which
                    // disables the button and turns the cost red.
                    if (nextUpgrade.currencyType == MaterialType.coin && PlayerManager.Instance.HasEnoughCoin(nextUpgrade.currencyValue))
                    {
                        image_upgradebutton.color = color_upgradable;
                        button_upgrade.interactable = true;
                        updowneffect_unitupgrade.SetActive(true);
                    }
                    else if (nextUpgrade.currencyType == MaterialType.gem && PlayerManager.Instance.HasEnoughGem(nextUpgrade.currencyValue))
                    {
                        image_upgradebutton.color = color_upgradable;
                        button_upgrade.interactable = true;
                        updowneffect_unitupgrade.SetActive(true);
                    }
                    else
                    {
                        text_upgradeunitcost.color = Color.red;
                        image_upgradebutton.color = color_disable;
                        button_upgrade.interactable = false;
                    }
                }
                else
                {
                    // Without enough exp the button is always disabled. The empty branches leave
                    // the cost white when it is affordable, so only an unaffordable cost turns
                    // red.
                    image_sliderfill.color = color_sliderfillnormal;
                    image_upgradebutton.color = color_disable;
                    button_upgrade.interactable = false;
                    if (nextUpgrade.currencyType == MaterialType.coin && PlayerManager.Instance.HasEnoughCoin(nextUpgrade.currencyValue))
                    {

                    }
                    else if (nextUpgrade.currencyType == MaterialType.gem && PlayerManager.Instance.HasEnoughGem(nextUpgrade.currencyValue))
                    {

                    }
                    else
                    {
                        text_upgradeunitcost.color = Color.red;
                    }
                }
                // Currency types other than coin and gem keep whatever sprite the icon had before.
                if (nextUpgrade.currencyType == MaterialType.coin)
                {
                    image_upgradeunitcurrencytype.sprite = sprite_coin;
                }
                else if (nextUpgrade.currencyType == MaterialType.gem)
                {
                    image_upgradeunitcurrencytype.sprite = sprite_gem;
                }
            }
            else
            {
                // At the level cap the cost is hidden and the slider is shown full. The button
                // gets the upgradable color but stays non-interactable.
                image_upgradeunitcurrencytype.gameObject.SetActive(false);
                text_upgradeunitcost.gameObject.SetActive(false);

                text_exp.text = LanguageManager.Instance.GetTranslate("ui_maxlevel");
                lc_exp.UpdateFontSize();
                lc_exp.UpdateFontType();
                slider_exp.maxValue = 1;
                slider_exp.value = 1;
                image_sliderfill.color = color_sliderfillfull;
                image_upgradebutton.color = color_upgradable;
                button_upgrade.interactable = false;
            }

            // The card background color is keyed by rebirth count, for example "rebirthlevel_2". A
            // rebirth count of 0 also requests "rebirthlevel_0".
            image_cardbg.color = RepositoryManager.Instance.GetColor("rebirthlevel_" + unitMeta.rebirth);
            // The pattern is shown only when the rebirth count is above zero, and its sprite key
            // follows the same numbering, such as "rebirthicon_1".
            if (unit.unitMeta.rebirth > 0)
            {
                wrapper_rebirthpattern.SetActive(true);
                image_rebirthpattern.sprite = SpriteManager.Instance.GetSprite("rebirthicon_" + unit.unitMeta.rebirth);
            }
            else
            {
                wrapper_rebirthpattern.SetActive(false);
            }

            text_unitgrade.text = LanguageManager.Instance.GetTranslate("ui_unitgrade_" + unit.unitGrade.ToString());
            lc_unitgrade.UpdateFontSize();
            lc_unitgrade.UpdateFontType();
            text_unittype.text = LanguageManager.Instance.GetTranslate("ui_unittype_" + unit.unitType.ToString());
            lc_unittype.UpdateFontSize();
            lc_unittype.UpdateFontType();

            // Each displayed stat is the unit's base value plus the cumulative bonus of its
            // current level.
            int life = unit.baseLife + upgrade.life;
            int attack = unit.baseAttack + upgrade.attack;
            int magic = unit.baseMagicAttack + upgrade.magicAttack;
            int efficiency = unit.baseEfficiency + upgrade.efficiency;
            int defense = unit.baseDefense + upgrade.defense;
            int resist = unit.baseMagicResist + upgrade.magicResist;

            string textlife = life.ToString();
            string textattack = attack.ToString();
            string textmagicattack = magic.ToString();
            string textefficiency = efficiency.ToString();
            string textdefense = defense.ToString();
            string textresist = resist.ToString();

            // Below the cap, the gain from the next level is appended as green rich text. A base
            // life of 100, a current bonus of 20 and a next bonus of 35 display as 120 followed by
            // a green +15.
            if (unitMeta.level < RepositoryManager.unitUpgradeMaxLevel)
            {
                UnitUpgrade nextUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unit.unitType, unitMeta.level + 1);
                textlife += " <color=#3AE449>+" + (nextUpgrade.life - upgrade.life).ToString() + "</color>";
                textattack += " <color=#3AE449>+" + (nextUpgrade.attack - upgrade.attack).ToString() + "</color>";
                textmagicattack += " <color=#3AE449>+" + (nextUpgrade.magicAttack - upgrade.magicAttack).ToString() + "</color>";
                textefficiency += " <color=#3AE449>+" + (nextUpgrade.efficiency - upgrade.efficiency).ToString() + "</color>";
                textdefense += " <color=#3AE449>+" + (nextUpgrade.defense - upgrade.defense).ToString() + "</color>";
                textresist += " <color=#3AE449>+" + (nextUpgrade.magicResist - upgrade.magicResist).ToString() + "</color>";
            }

            text_attack.text = textattack;
            text_magic.text = textmagicattack;
            text_efficiency.text = textefficiency;
            text_defense.text = textdefense;
            text_life.text = textlife;
            text_resist.text = textresist;

            // The portrait depends on both the unit and its stored style.
            UnitStyle unitStyle = RepositoryManager.Instance.GetPlayerUnitStyle(unit.unitId);
            Sprite sprite_portrait = SpriteManager.Instance.GetPortrait(unit, unitStyle);
            image_portrait.sprite = sprite_portrait;

            // Unit Rebirth
            UnitRebirth unitRebirth = RepositoryManager.Instance.GetUnitRebirth(unitMeta.rebirth);
            // The label is translated from a per-count key. Count 0 is drawn white, and higher
            // counts use the same repository color as the card background.
            text_rebirthlevel.text = LanguageManager.Instance.GetTranslate("ui_rebirthlevel_" + unitMeta.rebirth.ToString());
            if (unitMeta.rebirth == 0)
            {
                text_rebirthlevel.color = Color.white;
            }
            else
            {
                text_rebirthlevel.color = RepositoryManager.Instance.GetColor("rebirthlevel_" + unitMeta.rebirth.ToString());
            }
            lc_rebirthlevel.UpdateFontSize();
            lc_rebirthlevel.UpdateFontType();

            // rebirth button handle
            if (unitMeta.rebirth < RepositoryManager.unitRebirthMaxLevel)
            {
                image_rebirthunitcurrencytype.gameObject.SetActive(true);
                text_rebirthunitcost.gameObject.SetActive(true);
                updowneffect_unitrebirth.SetActive(false);
                UnitRebirth _rebirth = RepositoryManager.Instance.GetUnitRebirth(unitMeta.rebirth + 1);
                text_rebirthunitcost.text = $"{_rebirth.currencyValue:n0}";
                text_rebirthunitcost.color = Color.white;
                if (_rebirth.currencyType == MaterialType.coin)
                {
                    image_rebirthunitcurrencytype.sprite = sprite_coin;
                }
                else if (_rebirth.currencyType == MaterialType.gem)
                {
                    image_rebirthunitcurrencytype.sprite = sprite_gem;
                }
                // Affordability is checked first, and only a coin or gem cost can enable the
                // button.
                if (_rebirth.currencyType == MaterialType.coin && PlayerManager.Instance.HasEnoughCoin(_rebirth.currencyValue))
                {
                    image_rebirthbutton.color = color_rebirthable;
                    button_rebirth.interactable = true;
                    updowneffect_unitrebirth.SetActive(true);
                }
                else if (_rebirth.currencyType == MaterialType.gem && PlayerManager.Instance.HasEnoughGem(_rebirth.currencyValue))
                {
                    image_rebirthbutton.color = color_rebirthable;
                    button_rebirth.interactable = true;
                    updowneffect_unitrebirth.SetActive(true);
                }
                else
                {
                    text_rebirthunitcost.color = Color.red;
                    image_rebirthbutton.color = color_disable;
                    button_rebirth.interactable = false;
                    updowneffect_unitrebirth.SetActive(false);
                }

                // The level gate runs after the affordability check and overrides it. An
                // affordable rebirth below minUnitLevelToRebirth is disabled while its cost stays
                // white.
                if (unitMeta.level < RepositoryManager.minUnitLevelToRebirth)
                {
                    image_rebirthbutton.color = color_disable;
                    button_rebirth.interactable = false;
                    updowneffect_unitrebirth.SetActive(false);
                }
            }
            else
            {
                // At the rebirth cap the cost is hidden, and the button keeps the rebirthable
                // color but cannot be clicked.
                image_rebirthunitcurrencytype.gameObject.SetActive(false);
                text_rebirthunitcost.gameObject.SetActive(false);
                image_rebirthbutton.color = color_rebirthable;
                button_rebirth.interactable = false;
                updowneffect_unitrebirth.SetActive(false);
            }
        }

        /// <summary>
        /// Shows the processing overlay, starts the request and disables the upgrade button, so a
        /// second click cannot start another request while this one runs.
        /// </summary>
        public void ProcessUnitUpgrade(string unitId)
        {
            lum.processingOverUI.ShowOverUIPanel(true);
            StartCoroutine(this.ProcessUnitUpgradeHelper(unitId));
            this.button_upgrade.interactable = false;
        }

        /// <summary>
        /// Finishes when SyncManager's UpgradeUnit coroutine finishes, and does nothing more
        /// itself.
        /// </summary>
        public IEnumerator ProcessUnitUpgradeHelper(string unitId)
        {
            // request server for upgrading the unit
            yield return StartCoroutine(SyncManager.Instance.UpgradeUnit(unitId));
        }


        // Unit Rebirth
        [Header("Unit Rebirth")]
        public Button button_rebirth;
        /// <summary>
        /// These rebirth widgets are filled by UpdateUpgradeUnitPanel. color_rebirthable is used
        /// both when a rebirth is available and at the rebirth cap.
        /// </summary>
        public Image image_rebirthbutton;
        public TextMeshProUGUI text_rebirthunitcost;
        public Image image_rebirthunitcurrencytype;
        public TextMeshProUGUI text_rebirthlevel;
        public LanguageComponent lc_rebirthlevel;
        public Color color_rebirthable;

        /// <summary>
        /// Unlike ProcessUnitUpgrade, this does not change whether button_rebirth is interactable.
        /// </summary>
        public void ProcessUnitRebirth(string unitId)
        {
            lum.processingOverUI.ShowOverUIPanel(true);
            StartCoroutine(this.ProcessUnitRebirthHelper(unitId));
        }
        /// <summary>
        /// Finishes when SyncManager's RebirthUnit coroutine finishes, and does nothing more
        /// itself.
        /// </summary>
        public IEnumerator ProcessUnitRebirthHelper(string unitId)
        {
            // request server for rebirthing the unit
            yield return StartCoroutine(SyncManager.Instance.RebirthUnit(unitId));
        }
    }
}
