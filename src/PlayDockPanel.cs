/*
 * Builds and runs the play deck of unit slots. Init rebuilds every slot from the saved deck: a
 * unit tile for filled slots, or a placeholder tile for empty, purchase-locked or level-locked
 * ones. It records unit tiles in dockUnits and in two dictionaries keyed by unitId, and
 * initializes each slot's spell wrapper. SelectDockListItem toggles the selected tile. Depending
 * on whether that unit is spawned, dead or revived, it drives the spell dock, camera target,
 * attack range and the unit manager's spawn-wait state. Other code updates tiles by unitId through
 * UpdateUnitLife, UpdateUnitStatus and the message setters.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SYNONEX;
namespace EllaLor
{
    public class PlayDockPanel : MonoBehaviour
    {
        /// <summary>
        /// Scene managers are found by tag on first use of their properties and cached in these
        /// fields.
        /// </summary>
        private PlayManager _pm;
        private PlayUIManager _pum;
        private StageManager _sm;
        private UnitManager _um;
        private UIManager _uim;
        private CameraController _cc;

        /// <summary>
        /// Unit id of the selected tile, or string.Empty when nothing is selected.
        /// </summary>
        public string unitId;

        public Transform listitem_dockunit;
        public Transform listitem_dockslot;
        /// <summary>
        /// One wrapper per deck slot, indexed by slot index; Init needs at least as many wrappers
        /// as the deck has entries.
        /// </summary>
        public PlayDockListItemWrapper[] listItemWrappers;
        public Transform wrapper_spawnwarn;

        /// <summary>
        /// Only filled slots get entries here; placeholder tiles are not tracked.
        /// </summary>
        public List<PlayDockUnitListItem> dockUnits = new List<PlayDockUnitListItem>();
        public Dictionary<string, PlayDockUnitListItem> dockUnitDictionary = new Dictionary<string, PlayDockUnitListItem>();
        /// <summary>
        /// Maps a unitId to the wrapper that holds that unit's spell and revive controls.
        /// </summary>
        public Dictionary<string, PlayDockListItemWrapper> dockUnitWrapperDictionary = new Dictionary<string, PlayDockListItemWrapper>();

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
        public PlayUIManager pum
        {
            get
            {
                if (this._pum == null)
                {
                    this._pum = GameObject.FindGameObjectWithTag("PlayUIManager").GetComponent<PlayUIManager>();
                }
                return this._pum;
            }
        }
        public StageManager sm
        {
            get
            {
                if (this._sm == null)
                {
                    this._sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
                }
                return this._sm;
            }
        }
        public UnitManager um
        {
            get
            {
                if (this._um == null)
                {
                    this._um = GameObject.FindGameObjectWithTag("UnitManager").GetComponent<UnitManager>();
                }
                return this._um;
            }
        }
        public UIManager uim
        {
            get
            {
                if (this._uim == null)
                {
                    this._uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>();
                }
                return this._uim;
            }
        }
        public CameraController cc
        {
            get
            {
                if (this._cc == null)
                {
                    this._cc = GameObject.FindGameObjectWithTag("CameraController").GetComponent<CameraController>();
                }
                return this._cc;
            }
        }

        /// <summary>
        /// Returns null for any unitId that has no unit tile, such as an id not placed in the deck.
        /// </summary>
        public PlayDockUnitListItem GetDockUnitListItem(string unitId)
        {
            if (!this.dockUnitDictionary.ContainsKey(unitId))
            {
                return null;
            }
            return this.dockUnitDictionary[unitId];
        }

        void Awake()
        {
        }

        /// <summary>
        /// Can run again to rebuild the deck: old tiles are destroyed and all lookups are cleared
        /// first.
        /// </summary>
        public void Init()
        {
            foreach (PlayDockListItemWrapper p in this.listItemWrappers)
            {
                // Destroy takes effect after the current frame's update, so the old tiles are
                // still children of the wrappers while the new ones are added.
                this.DestroyChildGameObject(p.wrapper);
            }
            this.dockUnits.Clear();
            this.dockUnitDictionary.Clear();
            this.dockUnitWrapperDictionary.Clear();

            List<Formation> deck = RepositoryManager.Instance.GetDeck();
            for (int i = 0; i < deck.Count; i++)
            {
                Formation formation = RepositoryManager.Instance.GetFormationFromSlotIndex(i);
                // Slots at or beyond unitCountPerDeck are level-locked. Below that limit, a locked
                // formation needs a purchase, and an unlocked one is either filled or empty.
                if (i < PlayerManager.Instance.unitCountPerDeck)
                {
                    if (!formation.isLocked)
                    {
                        // The checks use GetFormationFromSlotIndex(i), while the keys and the unit
                        // lookup use deck[i].unitId, so both must describe the same slot.
                        if (!formation.unitId.Equals(string.Empty))
                        {
                            Transform t = Instantiate(this.listitem_dockunit);
                            t.SetParent(this.listItemWrappers[i].wrapper);
                            // Resets the scale and zeroes both offsets so the tile's edges sit on
                            // its anchors inside the wrapper; SetListItemUp later shifts these
                            // same offsets.
                            t.localScale = Vector3.one;
                            t.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                            t.GetComponent<RectTransform>().offsetMax = Vector2.zero;

                            PlayDockUnitListItem li = t.GetComponent<PlayDockUnitListItem>();

                            this.dockUnits.Add(li);
                            // Dictionary.Add throws on a repeated unitId, so a unit can occupy
                            // only one deck slot.
                            this.dockUnitDictionary.Add(deck[i].unitId, li);

                            UnitModel pud = RepositoryManager.Instance.playerUnitDictionary[deck[i].unitId];
                            li.Init(this, null, i, pud);

                            List<UnitItem> playerUnitItem = PlayerManager.Instance.GetUnitItems(true, pud.unitId);
                            // The weapon's spell takes priority over the tool's; with neither, the
                            // wrapper gets a null item and uses the potion. The item list must be
                            // long enough to reach both slot indices.
                            if(playerUnitItem[UnitEquipment.weaponSlotIndex] != null)
                            {
                                this.listItemWrappers[i].InitPlayDockListItemWrapper(pud, playerUnitItem[UnitEquipment.weaponSlotIndex]);
                            }
                            else if(playerUnitItem[UnitEquipment.toolSlotIndex] != null)
                            {
                                this.listItemWrappers[i].InitPlayDockListItemWrapper(pud, playerUnitItem[UnitEquipment.toolSlotIndex]);
                            }
                            else
                            {
                                this.listItemWrappers[i].InitPlayDockListItemWrapper(pud, null);
                            }

                            this.dockUnitWrapperDictionary.Add(deck[i].unitId, this.listItemWrappers[i]);
                        }
                        else
                        {
                            Transform t = Instantiate(this.listitem_dockslot);
                            t.SetParent(this.listItemWrappers[i].wrapper);
                            t.localScale = Vector3.one;
                            t.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                            t.GetComponent<RectTransform>().offsetMax = Vector2.zero;

                            PlayDockSlotListItem li = t.GetComponent<PlayDockSlotListItem>();
                            li.InitDockSlotListItem(this, null, i, SlotStatus.unlock);

                            // Empty and locked slots pass nulls to their wrapper, which hides the
                            // spell and revive controls and skips the cost setup.
                            this.listItemWrappers[i].InitPlayDockListItemWrapper(null, null);
                        }
                    }
                    else
                    {
                        Transform t = Instantiate(this.listitem_dockslot);
                        t.SetParent(this.listItemWrappers[i].wrapper);
                        t.localScale = Vector3.one;
                        t.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                        t.GetComponent<RectTransform>().offsetMax = Vector2.zero;

                        PlayDockSlotListItem li = t.GetComponent<PlayDockSlotListItem>();
                        li.InitDockSlotListItem(this, null, i, SlotStatus.locked_purchase);

                        this.listItemWrappers[i].InitPlayDockListItemWrapper(null, null);
                    }
                }
                else
                {
                    Transform t = Instantiate(this.listitem_dockslot);
                    t.SetParent(this.listItemWrappers[i].wrapper);
                    t.localScale = Vector3.one;
                    t.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                    t.GetComponent<RectTransform>().offsetMax = Vector2.zero;

                    PlayDockSlotListItem li = t.GetComponent<PlayDockSlotListItem>();
                    // Level-locked tiles show the unlock level for their slot index.
                    li.InitDockSlotListItem(this, null, i, SlotStatus.locked_level);

                    this.listItemWrappers[i].InitPlayDockListItemWrapper(null, null);
                }
            }
        }

        /// <summary>
        /// Passing null clears the selection; passing the tile that is already selected deselects
        /// it.
        /// </summary>
        public void SelectDockListItem(PlayDockUnitListItem dockUnitListItem)
        {
            // Hides every finger marker before the new state turns one on again for a running
            // unit.
            this.DeactivateFinger();

            // Every tile is reset first: raised if its unit is on the field or dead and not
            // revived, lowered otherwise, and all highlights cleared.
            foreach (PlayDockUnitListItem du in this.dockUnits)
            {
                ObjectProperty op = PlayerManager.Instance.GetPlayerUnitOp(du.unitData.unitId);
                if (this.um.spawnedPlayerUnitIdList.Contains(du.unitData.unitId))
                {
                    this.SetListItemUp(du, true);
                }
                else
                {
                    if(op.isDead && !op.isRevived)
                    {
                        this.SetListItemUp(du, true);
                    }
                    else
                    {
                        this.SetListItemUp(du, false);
                    }
                }
                du.SetActiveState(false, Color.white);
            }

            if (dockUnitListItem != null)
            {
                // A second click on the selected tile closes the spell dock, cancels the spawn
                // wait, drops the camera target, hides the attack range and disables the gather
                // button.
                if (this.unitId == dockUnitListItem.unitData.unitId)
                {
                    this.uim.playSpellDock.SetSpellDockActive(false);
                    // The tile of a spawned unit stays raised after deselection.
                    if (this.um.spawnedPlayerUnitIdList.Contains(this.unitId))
                    {
                        this.SetListItemUp(dockUnitListItem, true);
                    }
                    else
                    {
                        this.SetListItemUp(dockUnitListItem, false);
                    }

                    this.unitId = string.Empty;
                    this.pum.panel_control.button_gather.interactable = false;
                    this.um.WaitUnitSpawnState(false);
                    this.cc.SetTarget(null);
                    this.uim.playSpellDock.ClearPlaySpellDock();
                    this.uim.attackRange.SetAttackRangeActive(false);
                }
                else
                {
                    // Highlights only the clicked tile.
                    foreach (PlayDockUnitListItem du in this.dockUnits)
                    {
                        du.SetActiveState(du == dockUnitListItem, Color.white);
                    }

                    this.unitId = dockUnitListItem.unitData.unitId;
                    this.pum.panel_control.button_gather.interactable = true;
                    // Cancels any spawn wait left from an earlier selection; only the ready branch
                    // below turns it back on.
                    this.um.WaitUnitSpawnState(false);

                    Formation formation = RepositoryManager.Instance.GetFormation(this.unitId);
                    ObjectProperty op = PlayerManager.Instance.GetPlayerUnitOp(this.unitId);
                    // Spawned units get the spell dock placed at their slot. A dead one shows the
                    // dead message and drops the camera target. A living one shows running,
                    // becomes the camera target, and gets its attack range and finger marker.
                    if (this.um.spawnedPlayerUnitIdList.Contains(this.unitId))
                    {
                        this.uim.playSpellDock.SetSpellDockActive(true);
                        this.uim.playSpellDock.SetSpellDockPosition(dockUnitListItem.slotIndex);
                        this.uim.playSpellDock.MakePlaySpellDock(dockUnitListItem.unitData.unitId);
                        if (op.isDead)
                        {
                            if(!op.isRevived)
                            {
                                this.uim.dockPanel.SetListItemMessage(formation.slotIndex, LanguageManager.Instance.GetTranslate("ui_dead"));
                            }
                            else
                            {
                                this.uim.dockPanel.SetListItemMessage(formation.slotIndex, LanguageManager.Instance.GetTranslate("ui_dead"));
                            }
                            this.SetListItemUp(dockUnitListItem, true);
                            this.cc.SetTarget(null);
                            this.uim.attackRange.SetAttackRangeActive(false);
                        }
                        else
                        {
                            this.uim.dockPanel.SetListItemMessage(formation.slotIndex, LanguageManager.Instance.GetTranslate("ui_running"));
                            this.SetListItemUp(dockUnitListItem, true);
                            // This indexer throws if the spawned unit has no entry in
                            // playerUnitComponentDictionary.
                            UnitThinker ut = this.um.playerUnitComponentDictionary[dockUnitListItem.unitData.unitId];
                            this.cc.SetTarget(ut.unitMovement);
                            this.uim.UpdateAttackGrid(this.um.playerUnitComponentDictionary[this.unitId]);
                            this.uim.attackRange.SetAttackRangeActive(true);
                            ut.unitHealth.healthUI.SetFingerActive(true);
                        }
                    }
                    else
                    {
                        // A unit that is not on the field never keeps a camera target or attack
                        // range.
                        this.cc.SetTarget(null);
                        this.uim.attackRange.SetAttackRangeActive(false);
                        if (op.isDead)
                        {
                            // A dead, unrevived unit gets the spell dock at its slot; a revived
                            // one has the dock hidden.
                            if(!op.isRevived)
                            {
                                this.uim.playSpellDock.SetSpellDockActive(true);
                                this.uim.playSpellDock.SetSpellDockPosition(dockUnitListItem.slotIndex);
                                this.uim.playSpellDock.MakePlaySpellDock(dockUnitListItem.unitData.unitId);
                            }
                            else
                            {
                                this.uim.playSpellDock.SetSpellDockActive(false);
                            }
                            this.uim.dockPanel.SetListItemMessage(formation.slotIndex, LanguageManager.Instance.GetTranslate("ui_dead"));
                            this.SetListItemUp(dockUnitListItem, true);

                        }
                        else
                        {
                            this.uim.playSpellDock.SetSpellDockActive(false);
                            this.uim.dockPanel.SetListItemMessage(formation.slotIndex, LanguageManager.Instance.GetTranslate("ui_ready"));
                            // A living unit not yet on the field puts the unit manager into
                            // spawn-wait and records this unitId as isWaitUnitId.
                            this.um.WaitUnitSpawnState(true);
                            this.um.isWaitUnitId = this.unitId;
                            this.SetListItemUp(dockUnitListItem, true);
                        }
                    }
                }
            }
            else
            {
                // A null selection resets the same state as a deselect; tile positions stay as the
                // reset loop left them.
                this.unitId = string.Empty;
                this.pum.panel_control.button_gather.interactable = false;
                this.um.WaitUnitSpawnState(false);
                this.cc.SetTarget(null);
                this.uim.playSpellDock.ClearPlaySpellDock();
                this.uim.attackRange.SetAttackRangeActive(false);
                this.uim.playSpellDock.SetSpellDockActive(false);
            }
        }

        /// <summary>
        /// Raising sets both offsets to (0, 55), which moves the whole rect up 55 units without
        /// resizing it; lowering returns both offsets to zero.
        /// </summary>
        public void SetListItemUp(PlayDockUnitListItem dockUnitListItem, bool value)
        {
            if (value)
            {
                dockUnitListItem.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 55f);
                dockUnitListItem.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 55f);
            }
            else
            {
                dockUnitListItem.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                dockUnitListItem.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a unitId that has no tile.
        /// </summary>
        public void SetListItemUp(string unitId, bool value)
        {
            this.SetListItemUp(this.dockUnitDictionary[unitId], value);
        }
        /// <summary>
        /// Writes the literal "Ready" on every wrapper, filled or not, without translation.
        /// </summary>
        public void InitListItemMessage()
        {
            foreach (PlayDockListItemWrapper w in this.listItemWrappers)
            {
                w.SetLabelMessage("Ready");
            }
        }
        /// <summary>
        /// slotIndex must be a valid index into listItemWrappers.
        /// </summary>
        public void SetListItemMessage(int slotIndex, string message)
        {
            this.listItemWrappers[slotIndex].SetLabelMessage(message);
        }

        /// <summary>
        /// Clears every tile highlight without changing the selection or tile positions.
        /// </summary>
        private void UnselectDockListItem()
        {
            foreach (PlayDockUnitListItem du in this.dockUnits)
            {
                du.SetActiveState(false, Color.white);
            }
        }

        /// <summary>
        /// Compares the new life with the slider value truncated to int. For example, with a slider
        /// at 40.6, a life of 41 plays the heal effect, while 40 plays the damage effect because
        /// equal values count as damage. The slider is updated after the effect.
        /// </summary>
        public void UpdateUnitLife(string unitId, int life)
        {
            // Unknown ids are logged and ignored.
            if (!this.dockUnitDictionary.ContainsKey(unitId))
            {
                Debug.Log("dockUnitDictionary do not have key :" + unitId);
                return;
            }
            int before = (int)this.dockUnitDictionary[unitId].slider_life.value;
            if (life > before)
            {
                this.dockUnitDictionary[unitId].TakeHeal();
            }
            else
            {
                this.dockUnitDictionary[unitId].TakeDamage();
            }
            this.dockUnitDictionary[unitId].UpdateLifeSlider(life);
        }

        /// <summary>
        /// Forwards the status to the unit's tile; unknown ids are logged and ignored.
        /// </summary>
        public void UpdateUnitStatus(string unitId, UnitStatus unitStatus)
        {
            if (!this.dockUnitDictionary.ContainsKey(unitId))
            {
                Debug.Log("dockUnitDictionary do not have key :" + unitId);
                return;
            }
            this.dockUnitDictionary[unitId].SetDockUnitListItemStatus(unitStatus);
        }

        private void DeactivateFinger()
        {
            // Resources.FindObjectsOfTypeAll also returns inactive objects, so markers on disabled
            // health bars are cleared too.
            HealthUI[] ListOfGameObjects = Resources.FindObjectsOfTypeAll(typeof(HealthUI)) as HealthUI[];
            foreach (HealthUI hui in ListOfGameObjects)
            {
                hui.SetFingerActive(false);
            }
        }

        /// <summary>
        /// Gathers the children into a list first, then destroys each one.
        /// </summary>
        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in parent)
            {
                children.Add(child.gameObject);
            }

            children.ForEach((GameObject child) =>
            {
                Destroy(child);
            });
        }
    }
}
