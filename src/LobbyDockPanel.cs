/*
 * Builds and updates the lobby's row of deck slots. Init first clears each wrapper. Then, for each
 * deck slot, it places either a unit card (LobbyDockUnitListItem) or a placeholder slot
 * (LobbyDockSlotListItem), chosen from the player's unlocked slot count and the formation's lock
 * and assignment state. Unit cards are kept both in a list and in a dictionary keyed by unit id,
 * and the id-based update methods route life and status changes to the matching card through that
 * dictionary. Scene managers are found by tag on first use and cached. Init must run before any
 * id-based update, and each new Init replaces every card.
 */
using System;
using System.Collections.Generic;
using SYNONEX;
using UnityEngine;

namespace EllaLor
{
    public class LobbyDockPanel : MonoBehaviour
    {
        /// <summary>
        /// Backing cache for the lm property. Unity's overloaded null check also treats a destroyed
        /// component as null, so a destroyed manager triggers a fresh tag lookup.
        /// </summary>
        private LobbyManager _lm;
        private LobbyUIManager _lum;
        private StageManager _sm;
        private UnitManager _um;
        private UIManager _uim;

        /// <summary>
        /// Looks up the object tagged LobbyManager on first access. If no object carries the tag,
        /// FindGameObjectWithTag returns null and the GetComponent call throws. The other four
        /// properties follow the same pattern with their own tags.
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

        public StageManager sm
        {
            get
            {
                if (_sm == null)
                {
                    _sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
                }

                return _sm;
            }
        }

        public UnitManager um
        {
            get
            {
                if (_um == null)
                {
                    _um = GameObject.FindGameObjectWithTag("UnitManager").GetComponent<UnitManager>();
                }

                return _um;
            }
        }

        public UIManager uim
        {
            get
            {
                if (_uim == null)
                {
                    _uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>();
                }

                return _uim;
            }
        }

        /// <summary>
        /// Unit cards created by the last Init, in slot order. Placeholder slots are not included.
        /// </summary>
        public List<LobbyDockUnitListItem> dockUnits = new List<LobbyDockUnitListItem>();
        /// <summary>
        /// The same cards keyed by unit id. Add throws if two deck slots carry the same unit id.
        /// </summary>
        public Dictionary<string, LobbyDockUnitListItem> dockUnitDictionary = new Dictionary<string, LobbyDockUnitListItem>();

        /// <summary>
        /// Unit id of the selected unit. LobbyDockUnitListItem compares against it to keep that
        /// card highlighted after a hit or heal, and to leave it raised when it dies.
        /// </summary>
        public string unitId;

        /// <summary>
        /// Prefabs that Init instantiates: the first for assigned slots, the second for empty or
        /// locked slots.
        /// </summary>
        public Transform listitem_dockunit;
        public Transform listitem_dockslot;

        /// <summary>
        /// One wrapper per slot index. Init and SetListItemMessage index it by slot, so it needs at
        /// least as many entries as the deck.
        /// </summary>
        public LobbyDockListItemWrapper[] listItemWrappers;

        /// <summary>
        /// Returns null instead of throwing when no card exists for the id.
        /// </summary>
        public LobbyDockUnitListItem GetDockUnitListItem(string unitId)
        {
            if (!dockUnitDictionary.ContainsKey(unitId))
            {
                return null;
            }

            return dockUnitDictionary[unitId];
        }

        public void Init()
        {
            // Remove All before Instantiate
            foreach (LobbyDockListItemWrapper wrapper in listItemWrappers)
            {
                // Unity's Destroy takes effect at the end of the frame, so the old children still
                // sit under each wrapper while the new items are added in this frame.
                DestroyChildGameObject(wrapper.wrapper);
            }

            dockUnits.Clear();
            dockUnitDictionary.Clear();

            List<Formation> deck = RepositoryManager.Instance.GetDeck();

            for (int i = 0; i < deck.Count; i++)
            {
                // Lock and assignment state come from the formation for slot i, while the
                // dictionary key and unit data below use deck[i].unitId.
                Formation formation = RepositoryManager.Instance.GetFormationFromSlotIndex(i);

                // Slots at or beyond unitCountPerDeck are shown as level-locked whatever the
                // formation says. For example, with 4 unlocked slots and 8 deck entries, slots 4
                // to 7 become level-locked placeholders.
                if (i < PlayerManager.Instance.unitCountPerDeck)
                {
                    // Unlocked slot
                    if (!formation.isLocked)
                    {
                        // Unit is Assigned
                        if (!formation.unitId.Equals(string.Empty))
                        {
                            Transform item = Instantiate(listitem_dockunit);
                            item.SetParent(listItemWrappers[i].wrapper);
                            item.localScale = Vector3.one;
                            // Zeroing both offsets stretches the item to fill its wrapper exactly.
                            // SetListItemUp later shifts these same offsets.
                            item.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                            item.GetComponent<RectTransform>().offsetMax = Vector2.zero;

                            LobbyDockUnitListItem unitListItem = item.GetComponent<LobbyDockUnitListItem>();
                            dockUnits.Add(unitListItem);
                            dockUnitDictionary.Add(deck[i].unitId, unitListItem);
                            // Throws if the unit id is missing from playerUnitDictionary. The card
                            // gets no UnitInfoPanel, and its play-dock click path does not use
                            // one.
                            UnitModel unitData = RepositoryManager.Instance.playerUnitDictionary[deck[i].unitId];
                            unitListItem.Init(this, null, i, unitData, DockUnitListItemType.PLAYDOCK);
                        }
                        // Unit is NOT Assigned
                        else
                        {
                            Transform slot = Instantiate(listitem_dockslot);
                            slot.SetParent(listItemWrappers[i].wrapper);
                            slot.localScale = Vector3.one;
                            slot.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                            slot.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                            LobbyDockSlotListItem slotListItem = slot.GetComponent<LobbyDockSlotListItem>();

                            // Empty unlocked slot. The unit info panel is passed so a click can
                            // open it.
                            slotListItem.InitDockSlotListItem(this, lum.panel_unitinfo, i, SlotStatus.unlock, DockUnitListItemType.PLAYDOCK);
                        }
                    }
                    // Locked slot
                    else
                    {
                        Transform slot = Instantiate(listitem_dockslot);
                        slot.SetParent(listItemWrappers[i].wrapper);
                        slot.localScale = Vector3.one;
                        slot.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                        slot.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                        LobbyDockSlotListItem slotListItem = slot.GetComponent<LobbyDockSlotListItem>();

                        // Slots locked by Purchase
                        slotListItem.InitDockSlotListItem(this, lum.panel_unitinfo, i, SlotStatus.locked_purchase, DockUnitListItemType.PLAYDOCK);
                    }
                }
                // Locked by Level
                else
                {
                    Transform slot = Instantiate(listitem_dockslot);
                    slot.SetParent(listItemWrappers[i].wrapper);
                    slot.localScale = Vector3.one;
                    slot.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                    slot.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                    LobbyDockSlotListItem slotListItem = slot.GetComponent<LobbyDockSlotListItem>();
                    slotListItem.InitDockSlotListItem(this, lum.panel_unitinfo, i, SlotStatus.locked_level, DockUnitListItemType.PLAYDOCK);
                }
            }
        }

        /// <summary>
        /// A null item does nothing, and placeholder slots always call this with null. Otherwise it
        /// opens the unit info panel for the card's unit with EquipmentType.weapon.
        /// </summary>
        public void SelectDockListItem(LobbyDockUnitListItem dockUnitListItem)
        {
            if (dockUnitListItem != null)
            {
                lum.panel_unitinfo.OpenUnitInfoPanel(UnitInfoPanelState.unit, EquipmentType.weapon, dockUnitListItem.unitData.unitId, null);
            }
        }

        /// <summary>
        /// Setting offsetMin and offsetMax both to (0, 30) moves the card up 30 units without
        /// resizing it. False puts it back flush with its wrapper, as Init laid it out.
        /// </summary>
        public void SetListItemUp(LobbyDockUnitListItem dockUnitListItem, bool value)
        {
            if (value)
            {
                dockUnitListItem.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 30f);
                dockUnitListItem.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 30f);
            }
            else
            {
                dockUnitListItem.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                dockUnitListItem.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            }
        }

        /// <summary>
        /// Unlike UpdateUnitLife, this indexer throws KeyNotFoundException for an id not in the
        /// dock.
        /// </summary>
        public void SetListItemUp(string unitId, bool value)
        {
            SetListItemUp(dockUnitDictionary[unitId], value);
        }

        /// <summary>
        /// Puts the literal "Ready" on every wrapper label, untranslated.
        /// </summary>
        public void InitListItemMessage()
        {
            foreach (LobbyDockListItemWrapper wrapper in listItemWrappers)
            {
                wrapper.SetLabelMessage("Ready");
            }
        }

        /// <summary>
        /// slotIndex must lie within listItemWrappers.
        /// </summary>
        public void SetListItemMessage(int slotIndex, string message)
        {
            listItemWrappers[slotIndex].SetLabelMessage(message);
        }

        /// <summary>
        /// Turns off the active highlight on every unit card and resets its color to white.
        /// </summary>
        private void UnselectDockListItem()
        {
            foreach (LobbyDockUnitListItem dockListItem in dockUnits)
            {
                dockListItem.SetActiveState(false, Color.white);
            }
        }

        /// <summary>
        /// Ids with no card in the dock are logged and ignored.
        /// </summary>
        public void UpdateUnitLife(string unitId, int life)
        {
            if (!dockUnitDictionary.ContainsKey(unitId))
            {
                Debug.Log("dockUnitDictionary do not have key :" + unitId);
                return;
            }
            dockUnitDictionary[unitId].UpdateLifeSlider(life);
        }

        public void UpdateUnitStatus(string unitId, UnitStatus unitStatus)
        {
            if (!dockUnitDictionary.ContainsKey(unitId))
            {
                Debug.Log("dockUnitDictionary do not have key :" + unitId);
                return;
            }
            dockUnitDictionary[unitId].SetDockUnitListItemStatus(unitStatus);
        }

        /// <summary>
        /// Resources.FindObjectsOfTypeAll also returns inactive objects, so every HealthUI, shown
        /// or not, has its finger turned off.
        /// </summary>
        private void DeactivateFinger()
        {
            HealthUI[] healthUis = Resources.FindObjectsOfTypeAll(typeof(HealthUI)) as HealthUI[];

            foreach (HealthUI healthUi in healthUis)
            {
                healthUi.SetFingerActive(false);
            }
        }

        /// <summary>
        /// Children are gathered into a list first and destroyed afterwards, which keeps the
        /// destroy calls out of the Transform enumeration.
        /// </summary>
        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> children = new List<GameObject>();

            foreach (Transform child in parent)
            {
                children.Add(child.gameObject);
            }

            children.ForEach(child => Destroy(child));
        }
    }
}
