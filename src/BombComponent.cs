/*
 * Arms a placed bomb and, after lifeTime seconds, explodes it. The explosion hits units, things
 * and towers within a radius of its map node, then the bomb is removed from the room and returned
 * to the object pool. InitBomb works out radius and damage from the owner's efficiency and the
 * item level before it schedules DestroyBomb.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    /// <summary>
    /// Only in the game scene, it is a temporary object created and destroyed in the game scene.
    /// </summary>
    public class BombComponent : ThingComponent
    {
        public RoomModel roomData;

        public Animator animator;

        public float lifeTime = 3;

        int damage;
        int radius;
        public UnitThinker from;
        public Camp enemyMask;

        public void InitBomb(RoomModel roomData, MapNode mapNode, SYNONEX.ObjectProperty thingOp, UnitThinker unitThinker, UnitModel unitData, UnitItem unitItem)
        {

            Init(roomData, mapNode, thingOp);

            this.roomData = roomData;
            this.from = unitThinker;
            this.enemyMask = unitThinker.enemyMask;

            animator.SetTrigger("reset");

            var _unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);
            var _unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, _unitMeta.level);
            var _unitItems = PlayerManager.Instance.GetUnitItems(istest: true, unitData.unitId);
            float efficiency = Stats.GetEfficiency(unitData, _unitUpgrade, _unitItems, 0);

            var itemlevel = unitItem.level;
            // Truncation makes the radius grow slowly: item level 1 gives 3, level 7 still gives 3
            // because 18 × 0.05555 truncates to 0, and level 8 gives 4.
            radius = 3 +  (int)(3 * (unitItem.level - 1) * 0.05555f);
            // Efficiency is truncated before scaling; with efficiency 100, item level 1 gives 50,
            // and level 3 gives 50 + 16.67, which truncates to 66.
            damage = (int)((int)efficiency * 0.5f + (int)efficiency * (itemlevel - 1) * 0.08333f);
            Invoke("DestroyBomb", lifeTime);
        }

        void OnDisable()
        {
            // Cancels a pending fuse so that a bomb disabled early does not explode later; each
            // InitBomb call schedules a new one.
            CancelInvoke("DestroyBomb");
        }

        public void DestroyBomb()
        {
            var rc = sm.currentRoomComponent;
            var nmr = sm.um.GetBombRange(roomData, mapNode, radius);


            SoundManager.Instance.Play("bomb_fire");
            sm.um.AttackUnitOnGrids(roomData, nmr, enemyMask, damage,0, mapNode, true, this.from);
            sm.um.AttackThingOnGrids(roomData, AttackType.explosion, nmr, damage, false, false, from);
            sm.um.AttackTowerOnGrids(roomData, AttackType.explosion, nmr, enemyMask, damage, from);

            sm.um.MakeExplosionEffect(nmr);

            // The thing is flagged destroyed before the node's stand status is recomputed, and its
            // record is cleared from the node only after the GameObject goes back to the pool.
            thingOp.isDestroyed = true;
            sm.currentRoomData.UpdateStandStatus(mapNode);
            rc.RemoveThingGameObject(mapNode, this);

            ObjectPool.Recycle(this.gameObject);

            sm.currentRoomData.ClearThingOpFromMapNode(mapNode, thingOp);
        }

    }
}
