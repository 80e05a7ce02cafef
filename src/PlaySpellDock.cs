/*
 * Builds and manages the row of spell buttons for one player unit. MakePlaySpellDock empties the
 * slot wrappers and then fills them. A living unit gets heal, bomb, fireball and shield buttons in
 * fixed slots. A dead unit that has not yet been revived gets a single revive button. Every button
 * created is recorded in playSpellButtons. A clicked button calls SelectSpellButton, which matches
 * its spell id against the SpellType names and forwards fireball, bomb and key to the unit
 * manager.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using SYNONEX;

namespace EllaLor
{
    public class PlaySpellDock : MonoBehaviour
    {
        private UnitManager _um;
        public UnitManager um
        {
            get
            {
                // Found by tag on first access and then cached. If no object carries the tag, the
                // GetComponent call on the null result throws here.
                if (_um == null) _um = GameObject.FindGameObjectWithTag("UnitManager").GetComponent<UnitManager>();
                return _um;
            }
        }

        private UIManager _uim;
        public UIManager uim
        {
            get
            {
                if (_uim == null) _uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>();
                return _uim;
            }
        }

        public Transform container_spelllist;
        public Transform playSpellPrefab;
        /// <summary>
        /// Slot order is fixed by MakePlaySpellDock: 0 bomb, 1 fireball, 2 shield, 3 heal or
        /// revive. The array therefore needs at least four entries.
        /// </summary>
        public Transform[] spellWrappers;
        public Transform wrapper_spelldock;
        public List<PlaySpellButton> playSpellButtons = new List<PlaySpellButton>();

        public void Init()
        {
        }

        public void ClearPlaySpellDock()
        {
            // Only the list is cleared here. The button objects go away through
            // DestroyChildGameObject, which Unity completes at the end of the frame.
            playSpellButtons.Clear();

            foreach(Transform trans in spellWrappers)
            {
                DestroyChildGameObject(trans);
            }
        }

        public void SetSpellDockActive(bool value)
        {
            wrapper_spelldock.gameObject.SetActive(value);
            wrapper_spelldock.gameObject.SetActive(false);
        }

        public void SetSpellDockPosition(int slotIndex)
        {
            // Each slot step moves the dock 97 units to the right of -62.5. For example, slot 2
            // gives -62.5 + 194 = 131.5.
            float positionX = -62.5f + slotIndex * 97f;
            wrapper_spelldock.GetComponent<RectTransform>().anchoredPosition = new Vector2(positionX, 0f);
        }

        public void MakePlaySpellDock(string unitId)
        {
            ClearPlaySpellDock();

            ObjectProperty p = PlayerManager.Instance.GetPlayerUnitOp(unitId);

            // A dead unit that is already revived falls through both branches and ends up with an
            // empty dock.
            if (p.isDead == false)
            {
                MakeSpellListItem(unitId, "heal", spellWrappers[3]);
                MakeSpellListItem(unitId, "bomb", spellWrappers[0]);
                MakeSpellListItem(unitId, "fireball", spellWrappers[1]);
                MakeSpellListItem(unitId, "shield", spellWrappers[2]);
            }
            else
            {
                if(p.isRevived == false)
                {
                    MakeSpellListItem(unitId, "revive", spellWrappers[3]);
                }
            }
        }

        private PlaySpellButton MakeSpellListItem(string unitId, string spellId, Transform parent)
        {
            SpellModel spellData = RepositoryManager.Instance.GetSpellData(spellId);

            // The clone is parented to its slot, its scale is reset and its offsets are zeroed, so
            // its RectTransform matches its anchors inside the slot.
            Transform trans = Instantiate<Transform>(playSpellPrefab);
            trans.SetParent(parent);
            trans.localScale = Vector3.one;
            trans.position = Vector2.zero;
            trans.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            trans.GetComponent<RectTransform>().offsetMax = Vector2.zero;

            PlaySpellButton spellButton = trans.GetComponent<PlaySpellButton>();
            spellButton.Init(this, unitId, spellData);

            playSpellButtons.Add(spellButton);

            return spellButton;
        }

        public void UpdatePlaySpellDock()
        {
            Debug.Log("PlaySpellDock.UpdatePlaySpellDock()");

            foreach(PlaySpellButton b in playSpellButtons)
            {
                
            }
        }

        public void SelectSpellButton(PlaySpellButton spellButton)
        {
            // Ids are compared to enum member names, so spell data ids must be spelled exactly
            // like the SpellType members.
            if(spellButton.spellId.Equals(SpellType.heal.ToString()))
            {
                
            }
            else if (spellButton.spellId.Equals(SpellType.fireball.ToString()))
            {
                // A fireball button triggers the unit manager's cross-fire spell.
                if(um.UseCrossFireSpell())
                {
                }
            }
            else if (spellButton.spellId.Equals(SpellType.bomb.ToString()))
            {
                if(um.UseBombSpell())
                {
                }
            }
            else if (spellButton.spellId.Equals(SpellType.shield.ToString()))
            {
            }
            else if (spellButton.spellId.Equals(SpellType.revive.ToString()))
            {
            }
            else if (spellButton.spellId.Equals(SpellType.key.ToString()))
            {
                if(um.UseKeySpell())
                {
                }
            }
            else if (spellButton.spellId.Equals(SpellType.exp.ToString()))
            {
            }
        }

        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> childList = new List<GameObject>();

            foreach (Transform child in parent)
            {
                childList.Add(child.gameObject);
            }

            // Children are gathered first and destroyed afterwards, so the hierarchy is not
            // altered while it is being enumerated.
            childList.ForEach(child => Destroy(child));
        }
    }
}
