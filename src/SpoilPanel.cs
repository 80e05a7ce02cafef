/*
 * Collects the rewards and unit experience gained during a battle and shows the rewards as a list
 * of rows. AddSpoil merges every coin variant into one "coin" key and plays a sound. It then
 * either creates a row or updates the existing row with the new total. spoilList keeps the order
 * in which items first appeared, spoilDictionary holds the totals and spoilListItemDictionary maps
 * each item to its row, so all three must change together. ResetSpoilPanel empties them, clears
 * experience and shows the placeholder again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EllaLor
{
    public class SpoilPanel : MonoBehaviour
    {
        private PlayUIManager _pum;
        [Header("Spoil")]
        public List<string> spoilList;
        public Dictionary<string, int> spoilDictionary = new Dictionary<string, int>();
        public Dictionary<string, SpoilListItem> spoilListItemDictionary = new Dictionary<string, SpoilListItem>();
        public Transform container_spoil;
        public SpoilListItem listitem_spoil;
        public GameObject placeholder;

        [Header("Exp")]
        public Dictionary<string, int> expDictionary = new Dictionary<string, int>();

        /// <summary>
        /// The PlayUIManager is found by tag on first use and cached. If no object has the tag,
        /// FindGameObjectWithTag returns null and GetComponent throws.
        /// </summary>
        public PlayUIManager pum
        {
            get
            {
                if (_pum == null)
                {
                    _pum = GameObject.FindGameObjectWithTag("PlayUIManager").GetComponent<PlayUIManager>();
                }
                return _pum;
            }
        }

        /// <summary>
        /// Reset the spoil panel contents
        /// </summary>
        /// <returns>void</returns>
        public void ResetSpoilPanel ()
        {
            spoilList.Clear();
            spoilDictionary.Clear();
            spoilListItemDictionary.Clear();
            // Destroy runs at the end of the frame, so the old rows stay visible until then.
            DestroyChildGameObject(container_spoil);
            placeholder.SetActive(true);
            expDictionary.Clear();
        }

        ///<summary>
        /// Add the item reward from the battle.
        /// </summary>
        ///<returns>void</returns>
        public void AddSpoil (string itemId, int quantity)
        {
            // The four coin ids share one key, e.g. AddSpoil("coin_gold", 10) and then
            // AddSpoil("coin_red", 5) give a single "coin" row showing 15.
            if (itemId.Equals("coin_gold") || itemId.Equals("coin_blue") || itemId.Equals("coin_red") || itemId.Equals("coin"))
            {
                SoundManager.Instance.Play("coin");
                itemId = "coin";
            }
            else
            {
                SoundManager.Instance.Play("pickup");
            }


            // The first time an item appears, it gets a list entry, a total and a new row.
            if (!spoilDictionary.ContainsKey(itemId))
            {
                spoilList.Add(itemId);
                spoilDictionary.Add(itemId, quantity);

                SpoilListItem go = Instantiate<SpoilListItem>(listitem_spoil);
                // SetParent keeps the world transform by default, so the scale is reset to one
                // afterwards.
                go.transform.SetParent(container_spoil);
                go.transform.localScale = Vector3.one;
                go.transform.position = Vector2.zero;
                go.InitSpoilListItem(itemId, quantity);
                spoilListItemDictionary.Add(itemId, go);
            }
            else
            {
                // For a repeated item, the quantity is added to the total and the row shows the
                // new sum.
                spoilDictionary[itemId] += quantity;
                spoilListItemDictionary[itemId].UpdateQuantity(spoilDictionary[itemId]);
            }

            // The placeholder is hidden once any spoil exists, and it shows again only after a
            // reset.
            placeholder.SetActive(false);
        }

        /// <summary>
        /// Get the spoil quantity
        /// </summary>
        /// <returns>int</returns>
        public int GetSpoilQuantity (string itemId)
        {
            // An unknown item returns 0 instead of throwing.
            if (!this.spoilDictionary.ContainsKey(itemId))
            {
                return 0;
            }
            else
            {
                return this.spoilDictionary[itemId];
            }
        }

        ///<summary>
        /// Add exp to the unit.
        /// </summary>
        ///<returns>int</returns>
        public int AddExp (string unitId, int value)
        {            
            // Returns the running total, e.g. AddExp("u1", 30) and then AddExp("u1", 20) returns
            // 50.
            if (!expDictionary.ContainsKey(unitId))
            {
                expDictionary.Add(unitId, value);
            }
            else
            {
                expDictionary[unitId] += value;
            }

            return expDictionary[unitId];
        }

        /// <summary>
        /// Get the unit exp gathered during the battle
        /// </summary>
        /// <returns>int</returns>
        public int GetExp(string unitId)
        {
            // A unit with no experience recorded returns 0.
            if (!this.expDictionary.ContainsKey(unitId))
            {
                return 0;
            }
            else
            {
                return this.expDictionary[unitId];
            }
        }
        
        /// <summary>
        /// Destroy all child game object of the parent game object
        /// </summary>
        /// <returns>void</returns>
        public void DestroyChildGameObject(Transform parent)
        {
            // Children are first copied to a list, so the hierarchy is not changed while it is
            // being iterated.
            var children = new List<GameObject>();
            foreach (Transform child in parent)
            {
                children.Add(child.gameObject);
            }
            children.ForEach(child => Destroy(child));
        }
    }
}
