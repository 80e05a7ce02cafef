/*
 * Runs a nexus tower's life cycle on top of TowerComponent. InitNexusTower prepares a pooled
 * instance and ties its death to the room. NexusTowerTakeDamage applies damage and calls Die once
 * life reaches zero. Die marks the tower destroyed, raises OnDead and starts FallTower. After
 * fallTime seconds, DestroyTower frees the tower's tile, removes it from the room and recycles the
 * object.
 */
using UnityEngine;

namespace EllaLor
{
    public class NexusTower : TowerComponent
    {
        public delegate void TakeDamageHandler(TowerComponent towerComponent, UnitThinker fromUnitThinker);
        public event TakeDamageHandler OnTakeDamage;

        public delegate void DeadHandler(TowerComponent towerComponent, UnitThinker fromUnitThinker);
        public event DeadHandler OnDead;

        public ParticleSystem smokeEffect = null;
        public Animator animator = null;
        /// <summary>
        /// Seconds between the collapse trigger and the delayed DestroyTower call.
        /// </summary>
        private float fallTime = 3f;
        public Vector3 effectOffset = Vector3.zero;

        public void InitNexusTower(RoomModel roomData, TowerModel towerData, MapNode mapNode, SYNONEX.ObjectProperty towerOp, RoomComponent roomComponent)
        {
            InitTower(roomData, towerData, mapNode, towerOp);
            // Clearing OnDead first drops handlers left from an earlier use of this pooled object,
            // so only the given room is notified.
            OnDead = null;
            OnDead += roomComponent.OnTowerDead;
            animator.SetTrigger("reset");
        }

        public void NexusTowerTakeDamage(int damage, UnitThinker from, Camp fromCamp)
        {
            TakeDamage(damage, from);

            // The dead check keeps a tower already at zero life from dying, and notifying the
            // room, a second time.
            if (life == 0 && !dead)
            {
                Die(from);
            }
        }

        public void Die(UnitThinker fromUnitThinker)
        {
            dead = true;
            towerOp.isDestroyed = true;

            if (OnDead != null)
            {
                OnDead(this, fromUnitThinker);
            }

            FallTower();
        }

        public void FallTower()
        {
            sm.cc.Shake(0.1f, 3f);
            animator.SetTrigger("collapse");
            Invoke("DestroyTower", fallTime);
            if (smokeEffect != null)
            {
                GameObject smoke = Instantiate<ParticleSystem>(smokeEffect, this.transform.position + effectOffset, Quaternion.Euler(new Vector3(-90f, 0, 0))).gameObject;
                Destroy(smoke, smokeEffect.main.duration);
            }
        }

        private void OnDisable()
        {
            // Cancels a pending DestroyTower so a disabled tower is not removed and recycled
            // later.
            CancelInvoke("DestroyTower");
        }

        public void DestroyTower()
        {
            RoomComponent currentRoomComponent = sm.currentRoomComponent;

            // 문을 막고 있던 타일들 standable 시키기
            sm.currentRoomData.UpdateStandStatus(mapNode);

            // 룸 컴포넌트에서 삭제
            currentRoomComponent.RemoveTowerGameObject(mapNode, this);

            ObjectPool.Recycle(gameObject);
        }
    }
}
