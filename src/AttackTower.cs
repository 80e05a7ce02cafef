/*
 * Runs a tower that regularly finds the nearest enemy unit on the map grid, turns toward it and
 * launches a projectile. InitAttackTower sets the enemy camp and the projectile capacity, then
 * starts a loop that wakes every thinkStep seconds, spends one projectile per target and regains
 * one when idle or empty. Aim turns the pivot and arc, then calls Fire or Cast, which store the
 * target and trigger an animation; FireAction and CastAction create the projectiles from that
 * stored target. When damage brings life to zero, the loop stops and the collapse plays; fallTime
 * seconds later the tower is removed from the room and recycled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    public class AttackTower : TowerComponent
    {
        [Header("Attack Tower")]

        public Transform pivot;
        public Transform arc;
        public Transform firePosition;
        public Animator animator;
        public ParticleSystem smokeEffect;

        public Coroutine periodicalThinkCoroutine;
        public int remainProjectile;
        public Camp enemyMask;

        public Rigidbody fireProjectilePrefab;
        public Rigidbody castProjectilePrefab;

        public AttackTowerType attackTowerType;

        public Vector3 effectOffset;

        /// <summary>
        /// Set by Fire or Cast and read later by FireAction or CastAction, so a newer aim
        /// overwrites an earlier one.
        /// </summary>
        Vector3 targetPosition;
        /// <summary>
        /// Seconds between the collapse trigger and DestroyTower.
        /// </summary>
        float fallTime = 3f;
        public float thinkStep = 2;
        public int minRange = 1;
        public int maxRange = 5;
        public int projectileCapacity = 8;

        [Header("Sound Effect")]
        public string sound_fire = string.Empty;


        /// <summary>
        /// Init All of Atack Tower's Factors.
        /// </summary>
        public void InitAttackTower(RoomModel roomData, TowerModel towerData, MapNode mapNode, SYNONEX.ObjectProperty towerOp)
        {
            
            // After the shared tower setup, the enemy mask is set to the camp opposite the tower's
            // own; a camp that is neither camp_a nor camp_b keeps whatever enemyMask already held.
            InitTower(roomData, towerData, mapNode, towerOp);

            //decide enemy camp by its own camp
            if (this.camp == Camp.camp_a)
            {
                this.enemyMask = Camp.camp_b;
            }
            else if(this.camp == Camp.camp_b)
            {
                this.enemyMask = Camp.camp_a;
            }

            healthUI.SetCapacityActive(true);

            TowerUpgrade upgrade = RepositoryManager.Instance.GetTowerUpgrade(towerData.towerType, towerOp.level);

            int baseCapacity = 8;

            // Capacity is the fixed base of 8 plus the upgrade bonus for this tower type and
            // level; with a bonus of 2 it is 10, and the count then starts full at 10.
            this.projectileCapacity = baseCapacity + upgrade.capacity;

            this.remainProjectile = baseCapacity;
            SetProjectileCount(this.projectileCapacity);


            // Any earlier think loop is stopped before the new one starts, so initialising the
            // tower again does not leave two loops running.
            SetPeriodicalThinkActive(true);

            animator.SetTrigger("reset");

        }

        public int GetProjectileCount()
        {
            return remainProjectile;
        }

        public void SetProjectileCount(int value)
        {
            // Clamped to 0 through projectileCapacity, so with a capacity of 10 a request of 11
            // stores 10 and a request of -1 stores 0; the capacity display is refreshed on every
            // call.
            remainProjectile = Mathf.Clamp(value, 0, projectileCapacity);
            healthUI.UpdateCapacityValue(GetProjectileCount());
        }

        public void SetPeriodicalThinkActive(bool value)
        {
            if (value == true)
            {
                if(periodicalThinkCoroutine != null)
                {
                    StopCoroutine(periodicalThinkCoroutine);
                }

                periodicalThinkCoroutine = PeriodicalThink();
            }
            else if(periodicalThinkCoroutine != null)
            {
                StopCoroutine(periodicalThinkCoroutine);
            }

        }

        public Coroutine PeriodicalThink()
        {
            return StartCoroutine(PeriodicalThinkCo());
        }

        IEnumerator PeriodicalThinkCo()
        {
            while (true)
            {
                yield return new WaitForSeconds(thinkStep);

                // An empty tower regains one projectile and skips targeting for this step, so it
                // waits at least one more thinkStep before it fires.
                if (remainProjectile < 1)
                {
                    SetProjectileCount(remainProjectile + 1);
                    continue;
                }

                UnitThinker target = GetNearestEnemyInRange(this.minRange, this.maxRange);

                if (target != null)
                {

                    var position = sm.GetPositionFromMapNode(
                        sm.currentRoomData,
                        target.unitMovement.mapNode,
                        "e",
                        false
                        );

                    // The default AttackTowerType value fires like a cannon, with a lobbed
                    // projectile, while magic uses the straight cast.
                    if(attackTowerType == default(AttackTowerType) || attackTowerType == AttackTowerType.cannon)
                    {
                        // aim the enemy, fire a projectile to enemy
                        StartCoroutine(Aim(position, Fire));
                    }

                    else if (attackTowerType == AttackTowerType.magic)
                    {
                        // aim the enemy, cast a projectile to enemy
                        StartCoroutine(Aim(position, Cast));
                    }

                    // The projectile is spent as soon as aiming starts, before the animation plays
                    // or any projectile exists.
                    SetProjectileCount(remainProjectile - 1);
                }

                else
                {
                    // With no enemy in range, the tower regains one projectile per step, up to its
                    // capacity.
                    SetProjectileCount(remainProjectile + 1);
                }

            }
        }

        /// <summary>
        /// AttackTower주변의 적을 검출(minRange ~ maxRange)하여 가장 가까운 적을 반환한다.
        /// </summary>
        private UnitThinker GetNearestEnemyInRange(int minRange, int maxRange)
        {
            RoomComponent roomComponent = sm.currentRoomComponent;

            List<UnitThinker> enemyList = new List<UnitThinker>();

            UnitThinker nearestEnemy = null;
            // Starts above any normal grid distance, so the first unit in range replaces it.
            int minDistance = 9999;

            foreach (GameObject unitGO in roomComponent.unitGameObjectList)
            {
                UnitThinker tempUnitThinker = unitGO.GetComponent<UnitThinker>();

                if (UnitThinker.GetCampMaskStatus(enemyMask, tempUnitThinker.myCamp))
                {
                    if (tempUnitThinker.unitOp.isDead)
                    {
                        continue;
                    }
                    int distance = GetDistanceBetweenMapNode(mapNode, tempUnitThinker.unitMovement.mapNode);
                    // A unit counts when minRange <= distance < maxRange, using grid distance |dx|
                    // + |dy|. From (5,1) a unit at (2,3) is 3 + 2 = 5 away, so the default
                    // maxRange of 5 skips it. On a tie the first unit in the room list wins,
                    // because the comparison is strict.
                    if (distance >= minRange && distance < maxRange)
                    {
                        if (distance < minDistance)
                        {
                            nearestEnemy = tempUnitThinker;
                            minDistance = distance;
                        }
                    }
                }
            }

            return nearestEnemy;
        }
        /// <summary>
        /// 타입에 적합한 발사 애니메이션 객체로 에임
        /// </summary>

        IEnumerator Aim(Vector3 enemyPosition, Action<Vector3> callBack)
        {
            float moveTime = 0.5f;
            float percent = 0f;

            Vector3 towerPosition = sm.GetPositionFromMapNode(
                                    sm.currentRoomData,
                                    mapNode,
                                    "f",
                                    false);

            Vector3 lookPosition = enemyPosition - towerPosition;
            float distance = Vector3.Distance(towerPosition, enemyPosition);

            // Flattening the direction keeps the pivot turning about the vertical axis only.
            lookPosition.y = 0;

            //current Rotation
            Quaternion initialRotation = pivot.rotation;
            //target Rotation
            Quaternion targetRotation = Quaternion.LookRotation(lookPosition);

            Quaternion initialArc = (arc != null) ? arc.localRotation : Quaternion.identity;
            // The arc pitch goes from -45 to -75 degrees as distance goes from 0 to 10; at
            // distance 5 it is -60, and Mathf.Lerp holds targets beyond 10 at -75.
            Quaternion targetArc = Quaternion.Euler(new Vector3(Mathf.Lerp(-45f, -75f, distance / 10f), 0f, 0f));

            while (percent <= 1)
            {
                // percent grows by deltaTime / moveTime each frame, so the turn takes about 0.5 s;
                // the loop ends once percent passes 1, and only then does the callback fire.
                percent += Time.deltaTime * (1 / moveTime);
                pivot.rotation = Quaternion.Lerp(initialRotation, targetRotation, percent);
                if(arc != null)
                {
                    arc.localRotation = Quaternion.Lerp(initialArc, targetArc, percent);
                }


                yield return null;
            }

            if (callBack != null)
            {
                callBack(enemyPosition);
            }
        }

        /// <summary>
        /// aim이 끝났을 시 콜백으로 받은 대상 좌표에 대해 액션(발사/캐스트)을 취한다.
        /// </summary>
        public void Cast(Vector3 targetPosition)
        {
            this.targetPosition = targetPosition;
            // Only records the target and starts the cast animation; the projectile is made in
            // CastAction, which reads the stored target.
            animator.SetTrigger("cast");
        }

        public void CastAction()
        {

            if (!sound_fire.Equals(string.Empty))
            {
                SoundManager.Instance.Play(sound_fire);
            }

            Vector3 targetOffset = new Vector3(0f, 0.5f, 0f);

            Rigidbody castProjectileObject =
                Instantiate(castProjectilePrefab, firePosition.position, Quaternion.identity);

            Vector3 startPosition = firePosition.position;
            Vector3 targetPosition = this.targetPosition + targetOffset;
            // Only the projectile's facing is set here, pointing from the fire position toward the
            // raised target; no velocity is given to its Rigidbody in this method.
            Vector3 velocity = Vector3.Normalize(targetPosition + targetOffset - startPosition);

            castProjectileObject.transform.forward = velocity;

            DirectFiringProjectile projectile = castProjectileObject.GetComponent<DirectFiringProjectile>();

            projectile.Init(
                attack,
                magic,
                enemyMask, 
                null,
                this,
                null,
                RepositoryManager.Instance.GetColor("white", 1f)
                );
        }

        public void Fire(Vector3 targetPosition)
        {
            this.targetPosition = targetPosition;
            // As with Cast, the projectile itself comes from FireAction, which reads the stored
            // target.
            animator.SetTrigger("fire");
        }

        public void FireAction()
        {

            if (!sound_fire.Equals(string.Empty))
            {
                SoundManager.Instance.Play(sound_fire);
            }

            List<GameObject> ignoreList = new List<GameObject>();
            // The tower's own object goes on the ignore list handed to the projectile.
            ignoreList.Add(this.gameObject);

            Rigidbody fireProjectileObject = 
                Instantiate(fireProjectilePrefab, firePosition.position, Quaternion.identity);

            // Gravity is switched on and the starting velocity comes from CalculateLaunchData,
            // which solves a ballistic arc to the stored target.
            fireProjectileObject.useGravity = true;
            float tosstime = 0.5f + Vector3.Distance(firePosition.position, targetPosition)*0.25f;
            fireProjectileObject.velocity = CalculateLaunchData(targetPosition, tosstime).initialVelocity;

            HighAngleProjectile projectile = fireProjectileObject.GetComponent<HighAngleProjectile>();
            projectile.Init(
                attack, 
                magic,
                enemyMask, 
                null, 
                this, 
                null, 
                ignoreList,
                RepositoryManager.Instance.GetColor("white", 1f));
        }

        private LaunchData CalculateLaunchData(Vector3 targetPosition, float arrowAltitude)
        {

            float gravity = -18f;

            Transform tempFirePoint = firePosition;

            float displacementY = targetPosition.y - tempFirePoint.position.y;
            // The peak is set 1 unit plus the height difference above the fire position, so the
            // arc rises above both the start and the target.
            arrowAltitude = 1f + Mathf.Abs(displacementY);
            Vector3 displacementXZ = new Vector3(targetPosition.x - tempFirePoint.position.x, 0,
                targetPosition.z - tempFirePoint.position.z);
            // Flight time is the rise time to the peak plus the fall time from the peak to the
            // target. For a level target, h = 1, so each part is sqrt(2 / 18) = 1/3 s and the
            // total is about 0.67 s. The upward speed is then sqrt(36) = 6, and a horizontal gap
            // of 4 gives 6 units per second sideways.
            float time = Mathf.Sqrt(-2 * arrowAltitude / gravity) + Mathf.Sqrt(2 * (displacementY - arrowAltitude) / gravity);
            Vector3 velocityY = Vector3.up * Mathf.Sqrt(-2f * gravity * arrowAltitude);
            Vector3 velocityXZ = displacementXZ / time;

            // With the negative gravity used here, -Mathf.Sign(gravity) is 1, so the vertical part
            // points up; the returned time is the flight time.
            return new LaunchData(velocityXZ + velocityY * -Mathf.Sign(gravity), time);
        }

        public void AttackTowerTakeDamage(int damage, UnitThinker from, Camp fromCamp)
        {
            TakeDamage(damage, from);
            // Die runs only when life is exactly 0 and the tower is not already collapsing.
            if (this.life == 0 && !this.dead)
            {
                Die();
            }
        }

        public void Die()
        {
            // dead is set first, so further damage cannot trigger a second collapse.
            this.dead = true;
            SetPeriodicalThinkActive(false);
            FallTower();
        }

        public void FallTower()
        {
            sm.cc.Shake(0.1f, 3f);
            animator.SetTrigger("collapse");
            // DestroyTower runs fallTime seconds later, leaving the collapse animation time to
            // play; OnDisable cancels it if the tower is disabled first.
            Invoke("DestroyTower", fallTime);
            if(smokeEffect != null)
            {
                // The smoke copy is rotated -90 degrees on X and destroyed after its particle
                // system's main duration.
                Destroy(Instantiate(smokeEffect, transform.position + effectOffset, Quaternion.Euler(new Vector3(-90, 0, 0))).gameObject, smokeEffect.main.duration);
            }
        }

        public void DestroyTower()
        {
            RoomComponent roomComponent = sm.currentRoomComponent;
            RoomModel roomData = sm.currentRoomData;

            // The tower data is marked destroyed and cleared from its map node before the node's
            // standing status is recomputed; the object is then removed from the room and returned
            // to the pool.
            towerOp.isDestroyed = true;
            roomData.ClearTowerOpFromMapNode(mapNode);

            bool isStandable = sm.currentRoomData.UpdateStandStatus(mapNode);
            roomComponent.RemoveTowerGameObject(mapNode, this);
            ObjectPool.Recycle(this.gameObject);
        }

        private int GetDistanceBetweenMapNode(MapNode mapNodeA, MapNode mapNodeB)
        {
            int xDiff = mapNodeA.x - mapNodeB.x;
            int yDiff = mapNodeA.y - mapNodeB.y;

            return Mathf.Abs(xDiff) + Mathf.Abs(yDiff);
        }

        void OnDisable()
        {
            // Stops a pending DestroyTower from FallTower, so a disabled tower is not removed
            // later.
            CancelInvoke("DestroyTower");
        }

    }
}
