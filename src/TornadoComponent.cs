/*
 * A pooled map object that, once launched by a unit, moves straight ahead one cell at a time and
 * strikes the cell it occupies. InitTornado takes the caster's enemy mask, works out damage and
 * reach from the caster's stats and the item level, hits the starting cell and starts MoveTornado.
 * Each step passes bounds, height and hole checks, then goes through MoveThing, which re-registers
 * the tornado in the room and starts MoveThingCo. MoveThingCo glides the transform to the new cell
 * and calls Attack on arrival. When the reach runs out or the path is blocked, DestroyTornado
 * unregisters the tornado and recycles it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EllaLor
{
    public class TornadoComponent : ThingComponent
    {

        public RoomModel roomData;

        public Animator animator;
        int damage = 0;
        /// <summary>
        /// This is the number of cells covered, counting the starting cell; MoveTornado takes at
        /// most range - 1 steps.
        /// </summary>
        int range = 0;

        public UnitThinker from;
        public Camp enemyMask;
        public float lifeTime = 3f;
        public float moveDuration = 1f;

        public bool isThingMoving = false;
        public bool isThingTurning = false;
        /// <summary>
        /// The handle is kept so that a relaunch of a reused object, or OnDisable, can stop the
        /// running walk.
        /// </summary>
        public Coroutine moveTornadoCoroutine;
        //-------------------------------------
        [Header("Death Effect")]
        public ParticleSystem deathEffect;
        //--------------------------------------------
        public void InitTornado(RoomModel roomData, MapNode mapNode, SYNONEX.ObjectProperty thingOp, UnitThinker unitThinker, UnitModel unitData, UnitItem unitItem)
        {
            Init(roomData, mapNode, thingOp);
            this.roomData = roomData;
            this.from = unitThinker;
            this.enemyMask = unitThinker.enemyMask;

            animator.SetTrigger("reset");

            var meta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);
            var unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, meta.level);
            var items = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);

            int physical = (int)Stats.GetDamage(unitData, unitUpgrade, items, 0f, DamageType.physical);
            int magic = (int)Stats.GetDamage(unitData, unitUpgrade, items, 0f, DamageType.magic);
            // Physical and magic damage are added into one figure; the tornado does not keep them
            // apart.
            int totalDamage = physical + magic;
            
            int level = unitItem.level;


            // Level 1 gives 3. Level 2 also gives 3, because 3*1*0.333f is just under 1 and
            // truncates to 0. Level 3 gives 4 and level 4 gives 5.
            range = 3 + (int)((3) * (unitItem.level - 1) * 0.333f);
            // With a total of 100, level 1 gives 50, level 3 gives (int)83.32 = 83, and level 4
            // gives 99.
            damage = (int)(totalDamage*0.5f + (totalDamage) * (level - 1) * 0.1666f);
            
            // The object goes back to ObjectPool in DestroyTornado, so a leftover walk from an
            // earlier use is stopped before a new one starts.
            if (moveTornadoCoroutine != null)
            {
                StopCoroutine(moveTornadoCoroutine);
            }
            moveTornadoCoroutine = StartCoroutine(MoveTornado());
            // The starting cell is hit at once. Later cells are hit by MoveThingCo's callback
            // after each glide.
            Attack();
        }
       
        IEnumerator MoveTornado()
        {
            yield return new WaitForSeconds(moveDuration);

            for(int i = 0; i < range - 1 ; i++)
            {
                // This is re-read on every pass. MoveThingCo rewrites mapNode's coordinates in the
                // part StartCoroutine runs immediately, so this value is already the new cell.
                MapNode currentMapNode = this.mapNode;

                MapNode frontMapNode = GetFrontMapNode();
            
                if (frontMapNode.x < 0 || roomData.w - 1 < frontMapNode.x || frontMapNode.y < 0 || roomData.h - 1 < frontMapNode.y)
                {
                    break;
                }


                // With a current walkHeight of 3, a front cell at 5 passes and one at 6 stops the
                // walk. The next check mirrors this downwards: 1 passes and 0 stops.
                if (roomData.metaNode[frontMapNode.x, frontMapNode.y].walkHeight > roomData.metaNode[currentMapNode.x, currentMapNode.y].walkHeight + 2)//Plain wall
                {
                    break;
                }

                if (roomData.metaNode[frontMapNode.x, frontMapNode.y].walkHeight < roomData.metaNode[currentMapNode.x, currentMapNode.y].walkHeight - 2)
                {
                    break;
                }
                MapTerrainType terrainType = (MapTerrainType)roomData.metaNode[frontMapNode.x, frontMapNode.y].terrainType;

                if (terrainType == MapTerrainType.hole) // Hole
                {
                    break;
                }


                // Both rooms are the same and rotation is off, so the tornado keeps its facing for
                // the whole walk.
                MoveThing(roomData, roomData, currentMapNode, frontMapNode, this.direction, this.direction, moveDuration, 0f, false);

                yield return new WaitForSeconds(moveDuration);
            }

            DestroyTornado();
        }
        private void OnDisable()
        {
            if (moveTornadoCoroutine != null)
            {
                StopCoroutine(moveTornadoCoroutine);
            }
        }



        /// <summary>
        /// Only the current cell is struck. Units and towers are filtered by enemyMask, while
        /// things are hit without the mask.
        /// </summary>
        void Attack()
        {
            var mapNodeList = new List<MapNode>();
            mapNodeList.Add(mapNode);

            sm.um.AttackUnitOnGrids(roomData,mapNodeList, enemyMask, damage, 0, mapNode, true, from);
            sm.um.AttackThingOnGrids(roomData, AttackType.melee, mapNodeList, damage, false, false, from);
            sm.um.AttackTowerOnGrids(roomData, AttackType.melee, mapNodeList, enemyMask, damage, from);
        }
        //------------------------------
        public void MoveThing(RoomModel beforeRoomData, RoomModel afterRoomData, MapNode beforeMapNode, MapNode afterMapNode, Direction beforeDirection, Direction afterDirection, float moveDuration, float rotateDuration, bool withRotate = true)
        {
            // Room bookkeeping changes before MoveThingCo starts, because that coroutine
            // immediately rewrites mapNode's coordinates.
            roomData.SetThingOpToDictionary(afterMapNode, this.thingOp);
            roomData.ClearThingOpFromMapNode(beforeMapNode, this.thingOp);

            var rc = sm.currentRoomComponent;
            rc.PutThingGameObjectToDictionary(afterMapNode, this);
            rc.RemoveThingGameObject(beforeMapNode, this);

            StartCoroutine(MoveThingCo(afterRoomData, beforeMapNode, afterMapNode, beforeDirection, afterDirection, moveDuration, Attack));

            if (withRotate)
            {
                if (beforeDirection != afterDirection)
                {
                    RotateBody(afterDirection, rotateDuration);
                }
            }
        }
        /// <summary>
        /// percent grows by deltaTime / moveDuration each frame, so 1 s at 60 fps takes about 60
        /// frames. The last frame overshoots 1, and Lerp clamps it, so the tornado lands exactly on
        /// the target before callback runs.
        /// </summary>
        IEnumerator MoveThingCo(RoomModel roomData, MapNode beforeMapNode, MapNode afterMapNode, Direction beforeDirection, Direction afterDirection, float moveDuration, System.Action callback)
        {
            isThingMoving = true;

            mapNode.x = afterMapNode.x;
            mapNode.y = afterMapNode.y;

            var initialPosition = this.transform.position;
            var targetPosition = sm.GetPositionFromMapNode(roomData, mapNode, "a", false);


            float moveTime = moveDuration;
            float percent = 0;
            while (percent <= 1f)
            {
                percent += Time.deltaTime * (1 / moveTime);
                this.transform.position = Vector3.Lerp(initialPosition, targetPosition, percent);
                yield return null;
            }
            callback();
            isThingMoving = false;
        }




        //---------------------------------------
        public void RotateBody(Direction _direction, float duration)
        {
            // A turn already in progress makes this call return without turning; the request is
            // not queued.
            if (isThingTurning)
                return;

            // Unity cannot start a coroutine on an inactive GameObject, so this case returns
            // early.
            if (!gameObject.activeSelf)
                return;

            StartCoroutine(RotateBodyCo(_direction, duration));
        }
        IEnumerator RotateBodyCo(Direction _direction, float duration)
        {
            isThingTurning = true;

            direction = _direction;

            var initialRotation = body.transform.rotation;
            // Any direction other than the four cardinal ones keeps the identity rotation.
            Quaternion targetRotation = Quaternion.identity;
            if (direction == Direction.up)
            {
                targetRotation = Quaternion.Euler(0f, 0f, 0f);
            }
            else if (direction == Direction.right)
            {
                targetRotation = Quaternion.Euler(0f, 90f, 0f);
            }
            else if (direction == Direction.down)
            {
                targetRotation = Quaternion.Euler(0f, 180f, 0f);
            }
            else if (direction == Direction.left)
            {
                targetRotation = Quaternion.Euler(0f, 270f, 0f);
            }

            float percent = 0f;

            while (percent <= 1f)
            {
                percent += Time.deltaTime * (1f / duration);
                body.transform.rotation = Quaternion.Lerp(initialRotation, targetRotation, percent);

                yield return null;
            }

            isThingTurning = false;
        }
        //--------------------------------------
        public void DestroyTornado()
        {
            // This marks thingOp destroyed, refreshes the cell's stand status, removes the tornado
            // from the room component and the room model, and recycles the object.
            var rc = sm.currentRoomComponent;
            if (deathEffect != null)
            {
                Quaternion rotation = Quaternion.identity;
                if (direction == Direction.up)
                {
                    rotation = Quaternion.Euler(0, 0, 0);
                }
                else if (direction == Direction.right)
                {
                    rotation = Quaternion.Euler(0, 90, 0);
                }
                else if (direction == Direction.down)
                {
                    rotation = Quaternion.Euler(0, 180, 0);
                }
                else if (direction == Direction.left)
                {
                    rotation = Quaternion.Euler(0, 270, 0);
                }
                else if (direction == Direction.none)
                {
                    // The diagonal directions and random leave the effect at the identity
                    // rotation.
                    rotation = Quaternion.Euler(270, 0, 0);
                }

                var vfx = Instantiate(deathEffect, this.gameObject.transform.position + (new Vector3(0, 0.5f, 0)), rotation);
                Destroy(vfx.gameObject, deathEffect.main.startLifetimeMultiplier);
            }
            this.thingOp.isDestroyed = true;

            sm.currentRoomData.UpdateStandStatus(mapNode);
            rc.RemoveThingGameObject(this.mapNode, this);
            sm.currentRoomData.ClearThingOpFromMapNode(this.mapNode, this.thingOp);

            ObjectPool.Recycle(this.gameObject);
        }
    }
}
