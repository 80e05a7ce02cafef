/*
 * Models a breakable rock on a room map. Each TakeDamage call removes one life point and remembers
 * the hitter's efficiency, and flashes a damage material while life remains. At zero it gives the
 * hitting unit experience and queues destruction, which LateUpdate carries out through
 * DestroyRock: effects, an item reward sized by the last efficiency, marking the shared
 * ObjectProperty destroyed, removal from the room, OnBreak and recycling to the pool. InitRock
 * must run before any damage, because it collects the renderers the flashes use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    public class RockComponent : ThingComponent
    {
        private UIManager _uim;
        public UIManager uim
        {
            get
            {
                if(_uim == null)
                {
                    _uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>();
                }

                return _uim;
            }
        }
        /// <summary>
        /// Raised once from DestroyRock with the breaking rock; InitRock wires it to the owning
        /// room's handler.
        /// </summary>
        public delegate void BreakHandler(RockComponent rockComponent);
        public event BreakHandler OnBreak;

        private Renderer[] bodyRenderer;
        public Material damagedMaterial;
        public Material originalMaterial;

        public string defaultContents;
        public int startingLife;
        public int life;
        public bool dead;

        public Animator animator;

        /// <summary>
        /// Efficiency of the most recent hit, set by TakeDamage; SpawnReward uses it to size the
        /// drop.
        /// </summary>
        private int lastEfficiency;

        /// <summary>
        /// Set by BreakeRock and consumed in LateUpdate, so destruction is deferred out of the
        /// damage call.
        /// </summary>
        private bool processDestroyRock;

        public ParticleSystem smokeEffect;
        public ParticleSystem breakEffect;

        /// <summary>
        /// Restores the normal material in case deactivation stopped the flash coroutine while the
        /// damaged material was showing.
        /// </summary>
        private void OnDisable()
        {
            SetOriginalMaterial();
        }
        public void InitRock(RoomModel roomData, MapNode mapNode, SYNONEX.ObjectProperty thingOp, RoomComponent roomComponent)
        {
            Init(roomData, mapNode, thingOp);

            dead = false;

            processDestroyRock = false;

            // Clearing before subscribing leaves exactly one room handler even when a pooled rock
            // is initialised again.
            OnBreak = null;
            OnBreak += roomComponent.OnRockBreak;

            // A stored life of -1 makes the rock start at startingLife; any other value, such as
            // one saved by TakeDamage, carries earlier damage over.
            if (thingOp.life == -1)
            {
                life = startingLife;
            }
            else
            {
                life = thingOp.life;
            }

            // Requires at least one Renderer under body; the first one's material is the one
            // restored after each flash.
            bodyRenderer = body.GetComponentsInChildren<Renderer>();
            originalMaterial = bodyRenderer[0].material;
        }

        private void LateUpdate()
        {
            if (processDestroyRock)
            {
                processDestroyRock = false;
                DestroyRock();
            }
        }
        public int TakeDamage(int efficiency, UnitThinker fromUnitThinker)
        {
            lastEfficiency = efficiency;

            // Every hit removes exactly one point whatever the efficiency, and life never goes
            // below 0.
            life--;

            if (life < 0)
            {
                life = 0;
            }

            //contents 관련해서 life가 적용 될 수 있으므로 저장함
            thingOp.life = life;

            // The isDestroyed and dead checks keep a rock already at zero from dying twice; such
            // extra hits only flash.
            if (life <= 0 && !thingOp.isDestroyed && !dead)
            {
                Die(fromUnitThinker);
            }
            else
            {
                DamageEffect();
            }

            return life;
        }
        public void DamageEffect()
        {
            StartCoroutine(DamageEffectCo());
        }
        IEnumerator DamageEffectCo()
        {
            SetDamageMaterial();

            // Damaged material shows for 0.05 seconds of scaled game time.
            yield return new WaitForSeconds(0.05f);

            SetOriginalMaterial();
        }
        private void SetDamageMaterial()
        {
            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                if (bodyRenderer[i] != null)
                    bodyRenderer[i].material = damagedMaterial;
            }
        }
        private void SetOriginalMaterial()
        {
            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                if (bodyRenderer[i] != null)
                    bodyRenderer[i].material = originalMaterial;
            }
        }
        private void Die(UnitThinker fromUnitThinker)
        {
            // A null unit still breaks the rock but gets no experience or message.
            if (fromUnitThinker != null)
            {
                fromUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_rockbreak"), 3);

                PlayUIManager playUIManager = GameObject.FindGameObjectWithTag("PlayUIManager").GetComponent<PlayUIManager>();
                // Experience goes to the spoil panel first, and the value it returns is passed to
                // the unit's dock entry.
                uim.dockPanel.dockUnitDictionary[fromUnitThinker.unitData.unitId].UpdateExp(playUIManager.panel_spoil.AddExp(fromUnitThinker.unitData.unitId, thingOp.exp));
                uim.MakeCanvasMessageHud(fromUnitThinker.transform, "+" + thingOp.exp + " Exp", new Vector3(0, 1.5f, 0), Color.yellow, Color.black);
            }

            dead = true;

            BreakeRock();
        }
        public void BreakeRock()
        {
            processDestroyRock = true;
        }
        public void DestroyRock()
        {
            RoomComponent roomComponent = sm.currentRoomComponent;

            if (smokeEffect != null)
            {
                Destroy(Instantiate(smokeEffect, transform.position, Quaternion.identity).gameObject, smokeEffect.main.startLifetimeMultiplier);
            }
            if (breakEffect != null)
            {
                Destroy(Instantiate(breakEffect, transform.position, Quaternion.Euler(-90f,0,0)).gameObject, breakEffect.main.startLifetimeMultiplier);   
            }

            SpawnReward();
            thingOp.isDestroyed = true;
            sm.currentRoomData.UpdateStandStatus(mapNode);
            roomComponent.RemoveThingGameObject(mapNode, this);

            uim.MakeCanvasMessageHud(transform, "+1 SP", new Vector3(0, 1.5f, 0), Color.magenta, Color.white);
            if (OnBreak != null)
            {
                OnBreak(this);
            }

            // Recycled last, after every step that reads this rock's transform, mapNode and
            // thingOp.
            ObjectPool.Recycle(gameObject);
        }
        public void SpawnReward()
        {
            SoundManager.Instance.Play("pickaxe_success");

            RoomComponent roomComponent = sm.currentRoomComponent;

            SYNONEX.ObjectProperty rewardOp = new SYNONEX.ObjectProperty();

            ItemModel itemModel = RepositoryManager.Instance.GetItemData(thingOp.contents);
            rewardOp.objectId = itemModel.itemId;
            rewardOp.objectType = itemModel.itemType.ToString();
            rewardOp.direction = Direction.down;

            //efficiency가 오를수록 보상 개수 증가
            int modQuantity = 1;
            // Contents not listed here keep the multiplier of 1.
            if(thingOp.contents.Equals("ore_stone"))
            {
                modQuantity = 4;
            }
            else if(thingOp.contents.Equals("ore_copper"))
            {
                modQuantity = 4;
            }
            else if(thingOp.contents.Equals("ore_iron"))
            {
                modQuantity = 2;
            }
            else if(thingOp.contents.Equals("ore_obsidian"))
            {
                modQuantity = 1;
            }
            else if(thingOp.contents.Equals("ore_diamond"))
            {
                modQuantity = 1;
            }

            // Multiplication comes before integer division: iron at efficiency 50 gives 2*50/20 =
            // 5, while diamond at efficiency 15 gives 15/20 = 0, which the clamp raises to 1;
            // results above 10 are capped at 10.
            int lastQuantity = modQuantity * lastEfficiency / 20;
            lastQuantity = Mathf.Clamp(lastQuantity, 1, 10);

            rewardOp.quantity = lastQuantity;

            roomComponent.AddFieldItemDynamically(itemModel.itemId, rewardOp, mapNode);
        }
    }
}
