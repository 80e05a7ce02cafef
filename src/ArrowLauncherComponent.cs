/*
 * Fires arrows from a trap whose Animator drives the timing. InitArrowLauncher sets the trap up
 * through InitTrap, turns the animator off, and turns it back on after 0.5 seconds plus the
 * thing's delay. Animation events then call FireArrow, which spawns a gravity-free arrow moving
 * along firePosition's forward direction. It starts the arrow's projectile with attack against
 * camps a, b and c.
 */
using System.Collections.Generic;
using UnityEngine;
using SYNONEX;

namespace EllaLor
{
    public class ArrowLauncherComponent : TrapComponent
    {
        public Animator animator;
        public Transform firePosition;
        public Rigidbody arrowPrefab;
        public float velocity = 10;

        public List<GameObject> skipTriggerObjects;

        public void InitArrowLauncher(RoomModel roomData, TrapModel trapData, MapNode mapNode, ObjectProperty thingOp)
        {
            InitTrap(roomData, trapData, mapNode, thingOp);

            animator.enabled = false;
            // Invoke finds the method by its name string, so renaming SetAnimatorEnable makes this
            // call silently do nothing.
            Invoke("SetAnimatorEnable", 0.5f + thingOp.delay);
        }

        void SetAnimatorEnable()
        {
            animator.enabled = true;
        }

        // 애니메이션 이벤트 함수
        public void FireArrow()
        {
            Vector3 offset = new Vector3(0, 0.5f, 0);
            Rigidbody arrow = Instantiate(arrowPrefab, firePosition.position, Quaternion.identity);
            arrow.useGravity = false;
            arrow.velocity = firePosition.forward * velocity;

            HighAngleProjectile arrowProjectile = arrow.GetComponent<HighAngleProjectile>();

            Camp targetCamp = Camp.none;
            UnitThinker.SetCampMaskStatus(ref targetCamp, Camp.camp_a, true);
            UnitThinker.SetCampMaskStatus(ref targetCamp, Camp.camp_c, true);
            UnitThinker.SetCampMaskStatus(ref targetCamp, Camp.camp_b, true);

            arrowProjectile.Init(attack, 0, targetCamp, null, null, this, skipTriggerObjects, RepositoryManager.Instance.GetColor("white", 1));
        }
    }
}
