/*
 * A chest in a room that plays an open animation and, openTime seconds later, replaces itself with
 * a reward item. InitChest runs the base ThingComponent Init and resets the open flag.
 * InteractChest and UnlockChest both reach DestroyChest by Invoke. DestroyChest spawns the reward
 * from thingOp.contents on the chest's map node, marks the object destroyed, updates the room's
 * stand status, removes the chest from the room and recycles it to the ObjectPool.
 */
using UnityEngine;
using SYNONEX;

namespace EllaLor
{
    public class ChestComponent : ThingComponent
    {
        public bool isLocked;
        public Animator animator;
        public bool isChestOpened;

        public ParticleSystem smokeEffect;

        /// <summary>
        /// Delay in seconds between the open trigger and DestroyChest.
        /// </summary>
        private float openTime = 1;

        #region init method
        public void InitChest(RoomModel roomData, MapNode mapNode, ObjectProperty thingOp, bool isLocked)
        {
            this.Init(roomData, mapNode, thingOp);
            this.isLocked = isLocked;

            this.isChestOpened = false;
        }
        #endregion

        #region Chest Function
        public void InteractChest()
        {
            if (!this.isChestOpened)
            {
                this.OpenChest();
            }
        }

        /// <summary>
        /// Blocking is decided by thingOp.isLocked, not by the isLocked field set in InitChest; a
        /// locked chest only logs a message and stays closed.
        /// </summary>
        public void OpenChest()
        {
            if (!thingOp.isLocked)
            {
                this.isChestOpened = true;

                this.animator.SetTrigger("open");
                this.Invoke("DestroyChest", this.openTime);
            }
            else
            {
                Debug.Log("this chest is locked use unlock spell to open chest");
            }     
        }

        /// <summary>
        /// Unlocks and opens in one step; does nothing if the chest is already opened, so the
        /// removal is scheduled only once.
        /// </summary>
        public void UnlockChest()
        {
            if (this.isChestOpened)
            {
                return;
            }
            this.thingOp.isLocked = false;
            this.isChestOpened = true;

            this.animator.SetTrigger("open");
            this.Invoke("DestroyChest", this.openTime);
        }

        public void DestroyChest()
        {
            RoomComponent roomComponent = this.sm.currentRoomComponent;

            if (this.smokeEffect != null)
            {
                GameObject effect = Instantiate(this.smokeEffect, this.transform.position, Quaternion.identity).gameObject;
                // The smoke object is destroyed after the particle system's start lifetime
                // multiplier, in seconds.
                Destroy(effect, this.smokeEffect.main.startLifetimeMultiplier);
            }

            this.SpawnReward();

            // The destroyed flag is set before UpdateStandStatus is called on the chest's node and
            // before the chest is removed from the room.
            this.thingOp.isDestroyed = true;
            this.sm.currentRoomData.UpdateStandStatus(mapNode);
            roomComponent.RemoveThingGameObject(mapNode, this);
            ObjectPool.Recycle(this.gameObject);
        }
        #endregion

        /// <summary>
        /// Builds a field item from the item id in thingOp.contents, facing down with quantity 1,
        /// and adds it on the chest's own map node.
        /// </summary>
        public void SpawnReward()
        {
            RoomComponent roomComponent = this.sm.currentRoomComponent;

            ObjectProperty objectProperty = new ObjectProperty();
            ItemModel itemModel = RepositoryManager.Instance.GetItemData(this.thingOp.contents);
            objectProperty.objectId = itemModel.itemId;
            objectProperty.objectType = itemModel.itemType.ToString();
            objectProperty.direction = Direction.down;
            objectProperty.quantity = 1;

            roomComponent.AddFieldItemDynamically(itemModel.itemId, objectProperty, this.mapNode);
        }
    }
}
