/*
 * Places a tree on a room node. Each hit takes one life, a short flash and shake play, and the
 * room data is kept in step with the remaining life. When life reaches zero, the attacking unit
 * gets experience. The tree then falls in a direction worked out from its own facing and the
 * direction of the hit. After fallTime, DestroyTree drops any content item as a field reward,
 * removes the tree from the room and raises OnFall, which InitTree wires to the room component.
 * The tree is then returned to the pool. OnDisable cancels a pending destroy and undoes any flash,
 * so a recycled tree starts clean.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EllaLor;
using System;

namespace EllaLor
{

    public class TreeComponent : ThingComponent
    {
        // props
        #region variables

        private UIManager _uim;
        /// <summary>
        /// Finds the tagged UIManager once and caches it.
        /// </summary>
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

        // ============================================ COLOR MATERIALS ===================================
        Renderer[] bodyRenderer;
        public Material damagedMaterial;
        public Material originalMaterial;
        // ============================================================================================

        public int startingLife;
        public int life;

        // state
        public bool dead;

        // animator
        public Animator animator;
        /// <summary>
        /// Delay in seconds between the fall animation starting and DestroyTree running.
        /// </summary>
        private float fallTime = 1.0f;

        // reward
        private int lastEfficiency;

        // effect
        public Transform renderContainer;
        public GameObject[] treeRenderPrefabs;

        public ParticleSystem smokeEffect;

        /// <summary>
        /// Stays true across pool reuse, so the randomly chosen render body is built only once per
        /// instance.
        /// </summary>
        bool isTreeBodySpawned;

        public delegate void FallHandler(TreeComponent treeComponent);
        public event FallHandler OnFall;


        #endregion

        private void OnDisable()
        {
            // Keeps a tree that was recycled or disabled while falling from running DestroyTree
            // later.
            CancelInvoke("DestroyTree");
            SetOriginalMaterial();
        }

        #region methods

        public void InitTree(RoomModel roomData, MapNode mapNode, SYNONEX.ObjectProperty thingOp, RoomComponent roomComponent)
        {
            this.Init(roomData, mapNode, thingOp);

            //  state
            this.dead = false;

            //  event
            OnFall = null;
            OnFall += roomComponent.OnTreeFall;

            // A saved life of -1 means the tree has never been damaged, so it starts at
            // startingLife. Any other value restores the saved life.
            if (thingOp.life == -1)
            {
                this.life = startingLife;

            }
            else
            {
                this.life = thingOp.life;

            }

            if (!isTreeBodySpawned)
            {
                // The int overload of Random.Range excludes its upper bound, so any prefab index
                // can be picked.
                int index = UnityEngine.Random.Range(0, treeRenderPrefabs.Length);
                GameObject spawnedObject = Instantiate(treeRenderPrefabs[index]);
                spawnedObject.transform.SetParent(renderContainer);
                spawnedObject.transform.localRotation = Quaternion.identity;
                spawnedObject.transform.localPosition = new Vector3(0, 1.5f, 0);

                bodyRenderer = spawnedObject.GetComponentsInChildren<Renderer>();
                // This material is what SetOriginalMaterial restores after a flash.
                originalMaterial = bodyRenderer[0].material;

                isTreeBodySpawned = true;
            }
        }

        // ============================================================================================
        public int TakeDamage(int efficiency, Direction direction, UnitThinker fromUnitThinker)
        {
            // Efficiency does not change the damage. Each hit always removes exactly 1 life.
            lastEfficiency = efficiency;

            this.life -= 1;

            if (this.life < 0)
            {
                this.life = 0;
            }

            thingOp.life = life;

            // The destroyed and dead checks make sure a tree already at 0 that is hit again does
            // not die a second time.
            if (this.life <= 0 && this.thingOp.isDestroyed == false && this.dead == false)
            {
                Die(direction, fromUnitThinker);
            }
            else
            {
                this.DamageEffect();
            }

            // Returns the remaining life. For example, with life 1 a hit returns 0 and starts the
            // fall.
            return life;
        }

        public void DamageEffect()
        {
            StartCoroutine(DamageEffectCo());
            animator.SetTrigger("shake");
        }

        IEnumerator DamageEffectCo()
        {
            SetDamageMaterial();
            yield return new WaitForSeconds(0.05f);
            SetOriginalMaterial();
        }

        void SetDamageMaterial()
        {
            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                if (bodyRenderer[i] != null) bodyRenderer[i].material = damagedMaterial;
            }
        }

        void SetOriginalMaterial()
        {
            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                if (bodyRenderer[i] != null) bodyRenderer[i].material = originalMaterial;
            }
        }

        // ========================================= die method =======================================
        void Die(Direction direction, UnitThinker fromUnitThinker)
        {
            // fromUnitThinker null check
            if (fromUnitThinker != null)
            {
                // Credit, the message cloud and the experience HUD are given only when an
                // attacking unit is known. The tree falls either way.
                fromUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_treefall"), 3);

                // add exp.
                PlayUIManager playUI = GameObject.FindGameObjectWithTag("PlayUIManager").GetComponent<PlayUIManager>();
                // Adds the tree's exp to the attacker's spoils and passes the updated value to the
                // matching dock entry.
                uim.dockPanel.dockUnitDictionary[fromUnitThinker.unitData.unitId].UpdateExp(playUI.panel_spoil.AddExp(fromUnitThinker.unitData.unitId, thingOp.exp));
                uim.MakeCanvasMessageHud(fromUnitThinker.transform, "+" + thingOp.exp.ToString() + " Exp", new Vector3(0f, 1.5f, 0f), Color.yellow, Color.black);
            }

            dead = true;
            FallTree(direction);
        }



        /// <summary>
        /// Fall tree depends on both this.direction and damageDirection.
        /// </summary>
        /// <param name="damageDirection">Same as "from"</param>
        public void FallTree(Direction damageDirection)
        {
            SoundManager.Instance.Play("tree_fall");
            // Stays up if the tree's direction is none of the five handled cases.
            Direction resultDirection = Direction.up;

            // The result is the hit direction rotated by the tree's facing. Up keeps it unchanged,
            // right turns it one step counterclockwise, down reverses it, and left turns it one
            // step clockwise. For example, a right-facing tree hit from down falls right.
            if (this.direction == Direction.up)
            {
                if (damageDirection == Direction.up)
                {
                    resultDirection = Direction.up;
                }
                else if (damageDirection == Direction.right)
                {
                    resultDirection = Direction.right;
                }
                else if (damageDirection == Direction.down)
                {
                    resultDirection = Direction.down;
                }
                else if (damageDirection == Direction.left)
                {
                    resultDirection = Direction.left;
                }
            }
            else if (this.direction == Direction.right)
            {
                if (damageDirection == Direction.up)
                {
                    resultDirection = Direction.left;
                }
                else if (damageDirection == Direction.right)
                {
                    resultDirection = Direction.up;
                }
                else if (damageDirection == Direction.down)
                {
                    resultDirection = Direction.right;
                }
                else if (damageDirection == Direction.left)
                {
                    resultDirection = Direction.down;
                }
            }
            else if (this.direction == Direction.down)
            {
                if (damageDirection == Direction.up)
                {
                    resultDirection = Direction.down;
                }
                else if (damageDirection == Direction.right)
                {
                    resultDirection = Direction.left;
                }
                else if (damageDirection == Direction.down)
                {
                    resultDirection = Direction.up;
                }
                else if (damageDirection == Direction.left)
                {
                    resultDirection = Direction.right;
                }
            }
            else if (this.direction == Direction.left)
            {
                if (damageDirection == Direction.up)
                {
                    resultDirection = Direction.right;
                }
                else if (damageDirection == Direction.right)
                {
                    resultDirection = Direction.down;
                }
                else if (damageDirection == Direction.down)
                {
                    resultDirection = Direction.left;
                }
                else if (damageDirection == Direction.left)
                {
                    resultDirection = Direction.up;
                }
            }
            else if (this.direction == Direction.random)
            {
                // Random facing picks one of the four directions with equal chance, ignoring the
                // hit direction.
                int d = UnityEngine.Random.Range(0, 4);
                if (d == 0)
                {
                    resultDirection = Direction.up;
                }
                else if (d == 1)
                {
                    resultDirection = Direction.right;
                }
                else if (d == 2)
                {
                    resultDirection = Direction.down;
                }
                else if (d == 3)
                {
                    resultDirection = Direction.left;
                }
            }

            //set animation
            if (resultDirection == Direction.up)
            {
                animator.SetTrigger("fall_up");
            }

            else if (resultDirection == Direction.right)
            {
                animator.SetTrigger("fall_right");
            }
            else if (resultDirection == Direction.down)
            {
                animator.SetTrigger("fall_down");
            }
            else if (resultDirection == Direction.left)
            {
                animator.SetTrigger("fall_left");
            }

            //destroy tree
            Invoke("DestroyTree", fallTime);
        }



        public void DestroyTree()
        {
            RoomComponent roomComponent = this.sm.currentRoomComponent;

            // destroy effect
            if (smokeEffect != null)
            {
                ParticleSystem smokeEffectParticle = Instantiate(smokeEffect, transform.position, Quaternion.identity);
                // The smoke object is kept for the effect's start lifetime multiplier, in seconds.
                Destroy(smokeEffectParticle.gameObject, smokeEffect.main.startLifetimeMultiplier);
            }

            // The reward is spawned while the tree's node and contents are still valid, before the
            // tree is flagged as destroyed and removed.
            SpawnReward();

            thingOp.isDestroyed = true;

            //update roomData standStatus
            sm.currentRoomData.UpdateStandStatus(mapNode);

            //update roomComponent
            roomComponent.RemoveThingGameObject(mapNode, this);

            uim.MakeCanvasMessageHud(this.transform, "+1 SP", new Vector3(0f, 1.5f, 0f), Color.magenta, Color.white);

            // Listeners are told before recycling, while the component still holds its node and
            // data.
            if (OnFall != null)
            {
                OnFall(this);
            }

            ObjectPool.Recycle(this.gameObject);
        }

        public void SpawnReward()
        {
            RoomComponent roomComponent = this.sm.currentRoomComponent;

            // reward
            // create objectProperty
            SYNONEX.ObjectProperty quantityOp = new SYNONEX.ObjectProperty();

            // Only trees that have contents drop anything. Null or empty contents give no reward
            // and no sound.
            if (thingOp.contents != null && !thingOp.contents.Equals(string.Empty))
            {
                SoundManager.Instance.Play("axe_success");

                ItemModel itemData = RepositoryManager.Instance.GetItemData(thingOp.contents);

                quantityOp.objectId = itemData.itemId;
                quantityOp.objectType = itemData.itemType.ToString();
                quantityOp.direction = Direction.down;

                // calc amount
                int count = lastEfficiency / 5;
                count = Mathf.Clamp(count, 1, 10);

                quantityOp.quantity = count;

                // spawn fieldItem
                roomComponent.AddFieldItemDynamically(itemData.itemId, quantityOp, this.mapNode);
            }
        }

        public void DestroyChildGameObject(Transform parent)
        {
            // The children are collected first, so the transform being enumerated is not changed
            // during the loop.
            List<GameObject> childs = new List<GameObject>();
            foreach (Transform child in parent)
            {
                childs.Add(child.gameObject);
            }

            childs.ForEach(child => {
                Destroy(child);
            });

            //now all children are gone, excluding itself
        }

        #endregion
    }
}
