/*
 * Trap floor whose animator starts after a per-object delay. Raising the thorns marks its node as
 * an obstacle and attacks units there; lowering them clears the obstacle.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using SYNONEX;

namespace EllaLor
{
public class ThornFloorComponent : TrapComponent
{
 public Animator animator;

  public void InitThornFloor(RoomModel roomData, TrapModel trapData, MapNode mapNode, ObjectProperty thingOp)
  {
   InitTrap(roomData, trapData, mapNode, thingOp);
   animator.enabled=false;
   // The animator stays off for thingOp.delay seconds, so floors with different delays run their
   // animation out of step.
   Invoke("SetAnimatorEnable",thingOp.delay);
  }

 void SetAnimatorEnable()
 {
   animator.enabled = true;
 }
 public void ThornUp()
 {
  thingOp.isObstacle = true;
  roomData.UpdateStandStatus(mapNode);
  List<MapNode> list = new List<MapNode>();
  list.Add(mapNode);
  Camp campMask = Camp.none;
  UnitThinker.SetCampMaskStatus(ref campMask, Camp.camp_a, true);
  UnitThinker.SetCampMaskStatus(ref campMask, Camp.camp_c, true);
  UnitThinker.SetCampMaskStatus(ref campMask, Camp.camp_b, true);
  // Passes only this trap's own node and a mask covering camp_a, camp_b and camp_c, so a unit of
  // any of those camps standing here takes the attack.
  sm.um.AttackUnitOnGrids(roomData, list, campMask, attack,0 ,mapNode, false, null);


 }

 public void ThornDown()
 {
  thingOp.isObstacle = false;
  roomData.UpdateStandStatus(mapNode);
 }

}
}
