/*
 * Breakable pot placed on a room map node. InitPot sets up the base thing state, takes its life
 * from the saved property or from startingLife, and captures the renderer materials. TakeDamage
 * lowers life and writes it back to the property. At zero it marks the pot dead and flags it for
 * destruction. LateUpdate then carries out the destruction once: it plays the effects, drops the
 * reward item, updates the room data and recycles the object to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using SYNONEX;

namespace EllaLor
{
    public class PotComponent : ThingComponent
    {
        private Renderer[] bodyRenderer;
        private Material[] bodyMaterial;
        public Material damagedMaterial;
        public Material originalMaterial;

        public int startingLife;
        public int life;
        public bool dead;
        public Animator animator;

        private bool processDestroyPot;

        public ParticleSystem smokeEffect;
        public ParticleSystem breakEffect;

        public void InitPot(RoomModel roomData, MapNode mapNode, SYNONEX.ObjectProperty thingOp)
        {
            this.Init(roomData, mapNode, thingOp);

            this.dead = false;

            this.processDestroyPot = false;

            // A saved life of -1 means none was stored, so the prefab's startingLife is used. Any
            // other value resumes the stored life.
            if(thingOp.life == -1)
            {
                this.life = this.startingLife;
            }
            else
            {
                this.life = thingOp.life;
            }

            this.bodyRenderer = this.body.GetComponentsInChildren<Renderer>();
            // The first renderer's material is the one restored on every renderer after the damage
            // flash.
            this.originalMaterial = this.bodyRenderer[0].material;
            this.bodyMaterial = new Material[this.bodyRenderer.Length];

            for (int i=0; i<this.bodyRenderer.Length; i++)
            {
                this.bodyMaterial[i] = new Material(this.bodyRenderer[i].material);
            }
        }

        private void LateUpdate()
        {
            if(processDestroyPot == true)
            {
                // The flag is cleared before DestroyPot runs, so breaking happens once, after the
                // frame's Update work.
                processDestroyPot = false;
                DestroyPot();
            }
        }

        /// <summary>
        /// DO NOT USE THIS WHEN LOADING POT! THIS FUNCTION WILL REDUCE POT HP
        /// </summary>
        public int TakeDamage(int damage)
        {
            Debug.Log("PotComponent.TakeDamage(" + damage + ")");

            this.life -= damage;

            // Life is clamped at 0 and written back to the property. For example, 3 life and 5
            // damage store 0.
            if (this.life < 0) this.life = 0;

            this.thingOp.life = this.life;

            // The dead and isDestroyed checks stop Die from running twice when later hits land at
            // zero life.
            if (this.life <= 0 && this.thingOp.isDestroyed == false && this.dead == false)
            {
                Die();
            }

            return this.life;
        }

        public void DamageEffect()
        {
            StartCoroutine(DamageEffectCo());
            this.animator.SetTrigger("shake");
        }

        IEnumerator DamageEffectCo()
        {
            for (int i = 0; i < this.bodyRenderer.Length; i++)
            {
                this.bodyRenderer[i].material = this.damagedMaterial;
            }

            // The damage flash lasts 0.05 seconds before the stored material is restored.
            yield return new WaitForSeconds(0.05f);

            for (int i = 0; i < this.bodyRenderer.Length; i++)
            {
                this.bodyRenderer[i].material = this.originalMaterial;
            }
        }

        private void Die()
        {
            this.dead = true;
            BreakePot();
        }

        public void BreakePot()
        {
            Debug.Log("PotComponent.BreakePot()");

            processDestroyPot = true;
        }

        public void DestroyPot()
        {
            Debug.Log("PotComponent.DestroyPot()");

            RoomComponent currentRoom = sm.currentRoomComponent;

            if (smokeEffect != null)
            {
                // Each effect instance is destroyed after its particle start-lifetime multiplier,
                // in seconds.
                Destroy(Instantiate(smokeEffect, base.transform.position, Quaternion.identity).gameObject, smokeEffect.main.startLifetimeMultiplier);
            }

            if(breakEffect != null)
            {
                Destroy(Instantiate(breakEffect, base.transform.position, Quaternion.Euler(-90f, 0, 0)).gameObject, breakEffect.main.startLifetimeMultiplier);
            }

            SpawnReward();

            // The property is marked destroyed and the node's stand status updated before the pot
            // is removed from the room and pooled.
            thingOp.isDestroyed = true;
            sm.currentRoomData.UpdateStandStatus(mapNode);
            currentRoom.RemoveThingGameObject(mapNode, this);

            ObjectPool.Recycle(this.gameObject);
        }

        public void SpawnReward()
        {
            RoomComponent currentRoom = sm.currentRoomComponent;

            ObjectProperty itemOp = new ObjectProperty();
            // The pot's contents id picks the item that drops: one unit, facing down, on the pot's
            // own node.
            ItemModel itemData = RepositoryManager.Instance.GetItemData(thingOp.contents);

            itemOp.objectId = itemData.itemId;
            itemOp.objectType = itemData.itemType.ToString();
            itemOp.direction = Direction.down;
            itemOp.quantity = 1;

            currentRoom.AddFieldItemDynamically(itemData.itemId, itemOp, mapNode);
        }
    }
}
