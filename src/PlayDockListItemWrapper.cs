/*
 * Drives one dock slot's spell controls under a deployed unit. It picks the slot's item spell from
 * the unit's equipped item, computes the SP costs and a displayed power value, and wires the spell
 * and revive buttons to the PlayManager's unit manager. InitPlayDockListItemWrapper must run
 * first: it fills unitData, unitItem, itemSpellType, the SP costs and the cooldown length. After
 * that, FixedUpdate advances the cooldown on each physics step. It enables the spell button only
 * when both the cooldown and the current SP allow it, and each successful cast restarts the
 * cooldown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace EllaLor
{
    public class PlayDockListItemWrapper : MonoBehaviour
    {
        /// <summary>
        /// Cached PlayManager, filled on first use of the pm property.
        /// </summary>
        private PlayManager _pm;
        // unit data
        public UnitModel unitData;
        /// <summary>
        /// Equipped item whose spell option selects itemSpellType; when it is null the slot falls
        /// back to the potion spell.
        /// </summary>
        public UnitItem unitItem;
        // intantaited data
        public Transform wrapper;

        // for view
        public TextMeshProUGUI text_label;
        public LanguageComponent lc_label;
        /// <summary>
        /// Holds the item spell controls; hidden on init and shown again after a successful revive.
        /// </summary>
        public GameObject wrapper_spell;
        public Button button_itemspell;
        public Image image_itemspell;
        /// <summary>
        /// Its fillAmount shows cooldown progress, from 0 right after a cast to 1 when ready.
        /// </summary>
        public Image image_itemspellbg;
        public TextMeshProUGUI text_itemspellsp;
        public TextMeshProUGUI text_revivesp;
        public TextMeshProUGUI text_itemspellvalue;

        public Button button_revive;

        /// <summary>
        /// Spell cast by button_itemspell, chosen in InitItemSpell from the item's spell option, or
        /// potion otherwise.
        /// </summary>
        public SpellType itemSpellType;
        /// <summary>
        /// SP the player must hold for the spell button to enable; this class only compares it with
        /// pm.currentSp and never subtracts it.
        /// </summary>
        public int itemSpellSp;
        public int reviveSpellSp;
        /// <summary>
        /// Cooldown length taken from the spell data; coolTimeCurrent counts up to it in
        /// FixedUpdate.
        /// </summary>
        public float coolTimeMax;
        public float coolTimeCurrent;

        /// <summary>
        /// While isCoolReady is true the cooldown stops counting; isSpReady is recomputed on every
        /// physics step.
        /// </summary>
        public bool isCoolReady;
        public bool isSpReady;


        /// <summary>
        /// Looks up the object tagged PlayManager on first access and caches its component, so the
        /// scene must contain an object with that tag.
        /// </summary>
        public PlayManager pm
        {
            get
            {
                if (this._pm == null)
                {
                    this._pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
                }
                return this._pm;
            }
        }

        void Awake()
        {
            // Each branch casts through the unit manager and restarts the cooldown only when the
            // cast returns true, so a refused cast leaves the button ready.
            this.button_itemspell.onClick.AddListener(() =>
            {
                if (this.itemSpellType == SpellType.spell_frenzy)
                {
                    if(pm.um.UseFrenzySpell(this.unitData, this.unitItem))
                    {
                        this.coolTimeCurrent = 0;
                        this.isCoolReady = false;
                    }
                }
                else if (this.itemSpellType == SpellType.spell_tornado)
                {
                    if(pm.um.UseTornadoSpell(this.unitData, this.unitItem))
                    {
                        this.coolTimeCurrent = 0;
                        this.isCoolReady = false;
                    }
                }
                else if(this.itemSpellType == SpellType.spell_thornfloor)
                {
                    if(pm.um.UseThornFloorSpell(this.unitData, this.unitItem))
                    {
                        this.coolTimeCurrent = 0;
                        this.isCoolReady = false;
                    }
                }
                else if(this.itemSpellType == SpellType.spell_arrowrain)
                {
                    if(pm.um.UseArrowRainSpell(this.unitData, this.unitItem))
                    {
                        this.coolTimeCurrent = 0;
                        this.isCoolReady = false;
                    }
                }
                else if(this.itemSpellType == SpellType.spell_bomb)
                {
                    if(pm.um.UseBombSpell(this.unitData, this.unitItem))
                    {
                        this.coolTimeCurrent = 0;
                        this.isCoolReady = false;
                    }
                }
                else if (this.itemSpellType == SpellType.spell_crossfire)
                {
                    if (pm.um.UseCrossFireSpell(this.unitData, this.unitItem))
                    {
                        this.coolTimeCurrent = 0;
                        this.isCoolReady = false;
                    }
                }
                else if(this.itemSpellType == SpellType.spell_heal)
                {
                    // Heal needs a target; if none is found, nothing is cast and the cooldown is
                    // left untouched.
                    UnitThinker t = pm.um.FindHealTarget();
                    if(t != null)
                    {
                        if(pm.um.UseHealSpell(this.unitData, this.unitItem, t))
                        {
                            this.coolTimeCurrent = 0;
                            this.isCoolReady = false;
                        }
                    }
                    else
                    {
                        Debug.Log("there is no heal target");
                    }
                }
                else if(this.itemSpellType == SpellType.spell_potion)
                {
                    // The potion cast passes only unitData; potion is also the spell given to
                    // slots without an item spell option.
                    if (pm.um.UsePotionSpell(this.unitData))
                    {
                        this.coolTimeCurrent = 0;
                        this.isCoolReady = false;
                    }
                }
                else if(this.itemSpellType == SpellType.spell_shield)
                {
                    // Shield follows the same pattern as heal and casts only when a target exists.
                    UnitThinker t = pm.um.FindShieldTarget();
                    if(t != null)
                    {
                        if(pm.um.UseShieldSpell(this.unitData, this.unitItem, t))
                        {
                            this.coolTimeCurrent = 0;
                            this.isCoolReady = false;
                        }
                    }
                    else
                    {
                        Debug.Log("there is no heal target");
                    }
                }
            });

            // A successful revive swaps the revive button back for the spell controls.
            this.button_revive.onClick.AddListener(() =>
            {
                bool s = pm.um.UseReviveSpell(this.unitData);
                if (s)
                {
                    this.SetSpellActive(true);
                    this.SetReviveButtonActive(false);
                }
            });
        }
        /// <summary>
        /// Runs on the fixed timestep, so the cooldown grows by Time.fixedDeltaTime per call; with
        /// a 0.02 s step and a 5 s cooldown, the fill reaches 1 after 250 steps.
        /// </summary>
        void FixedUpdate()
        {
            if (!this.isCoolReady)
            {
                this.coolTimeCurrent += Time.fixedDeltaTime;
                // Clamps to coolTimeMax so the fill ratio never exceeds 1.
                if (this.coolTimeCurrent >= this.coolTimeMax)
                {
                    this.coolTimeCurrent = this.coolTimeMax;
                    this.isCoolReady = true;
                }
                this.image_itemspellbg.fillAmount = this.coolTimeCurrent / this.coolTimeMax;
            }

            // Re-read on every step so the button follows the current value of pm.currentSp.
            this.isSpReady = this.pm.currentSp >= this.itemSpellSp;

            this.button_itemspell.interactable = this.isCoolReady && this.isSpReady;
        }

        /// <summary>
        /// PlayDockPanel.Init calls this for every slot. A null unitData (empty or locked slot)
        /// skips the spell and revive setup and only resets the visuals.
        /// </summary>
        public void InitPlayDockListItemWrapper(UnitModel unitData, UnitItem unitItem)
        {
            this.unitData = unitData;
            this.unitItem = unitItem;
            if(unitData != null)
            {
                this.InitItemSpell(unitData, unitItem);
                this.InitReviveSpell(unitData);
            }

            // Every slot starts with the spell controls and revive button hidden and only the
            // label shown.
            this.SetSpellActive(false);
            this.SetReviveButtonActive(false);
            this.SetLabelActive(true);

            // Shows a full cooldown bar at start; InitItemSpell also sets coolTimeCurrent to
            // coolTimeMax, so the first FixedUpdate marks the spell off cooldown.
            this.image_itemspellbg.fillAmount = 1;
        }
        /// <summary>
        /// Resolves the spell type, SP cost, icon and displayed value for the slot's unit.
        /// </summary>
        private void InitItemSpell(UnitModel unitData, UnitItem unitItem)
        {
            this.button_itemspell.gameObject.SetActive(true);
            if (unitItem != null)
            {
                // The item data must be an EquipmentModel or the cast throws; an item without a
                // spell option falls back to the potion.
                EquipmentModel eq = (EquipmentModel)RepositoryManager.Instance.GetItemData(unitItem.itemId);
                if (eq != null && eq.spellOption != null)
                {
                    // Enum.Parse throws if optionId is not exactly the name of a SpellType member.
                    this.itemSpellType = (SpellType)System.Enum.Parse(typeof(SpellType), eq.spellOption.optionId);
                }
                else
                {
                    this.itemSpellType = SpellType.spell_potion;
                }
            }
            else
            {
                this.itemSpellType = SpellType.spell_potion;
            }

            SpellModel spellData = RepositoryManager.Instance.GetSpellData(itemSpellType.ToString());
            UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);
            UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitMeta.level);
            // The unit's equipped items feed the damage and efficiency stats computed below.
            List<UnitItem> playerUnitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);

            coolTimeMax = spellData.coolTime;
            // Starting at the maximum makes the spell available from the start.
            coolTimeCurrent = spellData.coolTime;

            int itemSpellLevel = -1;
            int itemSpellSp = -1;
            // The non-potion branch reads unitItem.level. It is reached only with a non-null
            // unitItem, because a null item always selects the potion.
            if (itemSpellType == SpellType.spell_potion)
            {
                itemSpellLevel = unitData.unitMeta.level;
                // (itemSpellLevel - 1) / 30 is integer division, so the cost steps up by one base
                // sp per 30 levels: level 30 costs sp and level 31 costs 2 × sp.
                itemSpellSp = (int)(spellData.sp + spellData.sp * ((itemSpellLevel - 1) / 30));
            }
            else
            {
                itemSpellLevel = unitItem.level;
                // Item levels step the cost every 5 levels: level 5 costs sp, level 6 costs 2 × sp
                // and level 11 costs 3 × sp.
                itemSpellSp = (int)(spellData.sp + spellData.sp * ((itemSpellLevel - 1) / 5));
            }

            this.text_itemspellsp.text = itemSpellSp.ToString();
            this.itemSpellSp = itemSpellSp;
            this.image_itemspell.sprite = SpriteManager.Instance.GetSprite(spellData.icon);

            int physicalDamage = (int)Stats.GetDamage(unitData, unitUpgrade, playerUnitItems, 0, DamageType.physical);
            int magicDamage = (int)Stats.GetDamage(unitData, unitUpgrade, playerUnitItems, 0, DamageType.magic);
            int efficiency = (int)Stats.GetEfficiency(unitData, unitUpgrade, playerUnitItems, 0);

            // Damage spells scale from the sum of physical and magic damage.
            int damage = physicalDamage + magicDamage;


            // Each damage spell shows half the damage plus a per-level fraction, truncated to int;
            // frenzy with damage 100 at level 10 gives 50 + 100 × 9 × 0.0566 = 100.94, shown as
            // 100.
            if (itemSpellType == SpellType.spell_frenzy)
            {
                float damageText = damage * 0.5f + damage * (itemSpellLevel - 1) * 0.0566f;
                this.text_itemspellvalue.text = ((int)damageText).ToString();
            }
            else if (itemSpellType == SpellType.spell_tornado || itemSpellType == SpellType.spell_thornfloor)
            {
                float damageText = damage * 0.5f + damage * (itemSpellLevel - 1) * 0.1666f;
                this.text_itemspellvalue.text = ((int)damageText).ToString();
            }
            else if (itemSpellType == SpellType.spell_arrowrain)
            {
                float damageText = damage * 0.5f + damage * (itemSpellLevel - 1) * 0.0833f;
                this.text_itemspellvalue.text = ((int)damageText).ToString();
            }
            else if (itemSpellType == SpellType.spell_crossfire)
            {
                float damageText = damage * 0.5f + damage * (itemSpellLevel - 1) * 0.1111f;
                this.text_itemspellvalue.text = ((int)damageText).ToString();
            }
            else if (itemSpellType == SpellType.spell_bomb)
            {
                // Bomb scales from efficiency instead of damage, using the same
                // half-plus-per-level shape.
                float damageText = efficiency * 0.5f + efficiency * (itemSpellLevel - 1) * 0.08333f;
                this.text_itemspellvalue.text = ((int)damageText).ToString();
            }
            else if (itemSpellType == SpellType.spell_heal)
            {
                // Heal shows a percentage: level 11 gives 30 + 10 × 2.3 = 53, shown as 53%.
                float healText = 30 + (itemSpellLevel - 1) * 2.3f;
                this.text_itemspellvalue.text = ((int)healText).ToString() + "%";
            }
            else if (itemSpellType == SpellType.spell_potion)
            {
                // Potion at level 31 gives 40 + 30 × 0.69 = 60.7, shown as 60%.
                float healText = 40 + (itemSpellLevel - 1) * 0.69f;
                this.text_itemspellvalue.text = ((int)healText).ToString() + "%";
            }
            else if (itemSpellType == SpellType.spell_shield)
            {
                // Shield shows a fixed +2 at every level.
                this.text_itemspellvalue.text = "+2";
            }
            else
            {
                Debug.LogError("should not happened");
            }
        }
        private void InitReviveSpell(UnitModel unitData)
        {
            SpellModel spellData = RepositoryManager.Instance.GetSpellData(SpellType.spell_revive.ToString());
            UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);

            // Revive cost steps up by one base sp per 15 unit levels (integer division), then is
            // floored at 1, so a zero base cost still shows 1.
            int reviveSpellSp = (int)(spellData.sp + spellData.sp * ((unitMeta.level - 1) / 15));
            if (reviveSpellSp < 1)
            {
                reviveSpellSp = 1;
            }
            this.text_revivesp.text = reviveSpellSp.ToString();
            this.reviveSpellSp = reviveSpellSp;
        }

        public void SetSpellActive(bool value)
        {
            this.wrapper_spell.SetActive(value);
        }
        public void SetReviveButtonActive(bool value)
        {
            this.button_revive.gameObject.SetActive(value);
        }
        public void SetLabelActive(bool value)
        {
            this.text_label.gameObject.SetActive(value);
        }
        /// <summary>
        /// Sets the label text, then reapplies the language component's font size and type for the
        /// new text.
        /// </summary>
        public void SetLabelMessage(string message)
        {
            this.text_label.text = message;
            this.lc_label.UpdateFontSize();
            this.lc_label.UpdateFontType();
        }
    }
}
