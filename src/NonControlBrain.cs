using System.Collections;
using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// The brain of units that act on their own. Each think, in order: attack what is in weapon
	/// range; open or switch a thing next to it; chase the nearest enemy unit within sight; go for
	/// the nearest item or thing to use within itemSight; chase the nearest (for workers) tree or
	/// rock, or enemy tower, within sight; otherwise walk to the target tile. A force-moved unit
	/// skips all but the walk and fights only once it has arrived.
	/// </summary>
	public class NonControlBrain : UnitBrain
	{
		public override void Think(UnitThinker unitThinker)
		{
			if (!unitThinker.IsReadyToThink())
			{
				return;
			}

			if (!unitThinker.isForceMove || unitThinker.IsAtDestination())
			{
				if (unitThinker.TryAttack())
				{
					return;
				}
			}

			if (!unitThinker.isForceMove)
			{
				if (unitThinker.TryInteract())
				{
					return;
				}

				UnitThinker enemy = unitThinker.FindNearestEnemyUnit(sight);
				if (enemy != null)
				{
					unitThinker.MoveToward(enemy.unitMovement.mapNode);
					return;
				}

				MapNode goal;
				if (unitThinker.FindNearestItemOrInteractable(itemSight, out goal))
				{
					unitThinker.MoveToward(goal);
					return;
				}

				// A worker (axe or pickaxe, no weapon) does no harm to towers: it goes for trees or rocks first.
				ThingComponent workThing = unitThinker.FindNearestWorkThing(sight);
				if (workThing != null)
				{
					unitThinker.MoveToward(workThing.mapNode);
					return;
				}

				TowerComponent tower = unitThinker.FindNearestEnemyTower(sight);
				if (tower != null)
				{
					unitThinker.MoveToward(tower.mapNode);
					return;
				}
			}

			unitThinker.MoveToward(unitThinker.targetMapNode);
		}

		/// <summary>
		/// Runs Think every thinkStep seconds of the unit's upgrade, on the unit itself, so the loop
		/// stops with the unit.
		/// </summary>
		public override Coroutine PeriodicalThink(UnitThinker unitThinker)
		{
			return unitThinker.StartCoroutine(PeriodicalThinkCo(unitThinker));
		}

		IEnumerator PeriodicalThinkCo(UnitThinker unitThinker)
		{
			while (true)
			{
				Think(unitThinker);
				yield return new WaitForSeconds(RepositoryManager.Instance.GetUnitUpgrade(unitThinker.unitData.unitType, unitThinker.unitData.unitMeta.level).thinkStep);
			}
		}

		/// <summary>
		/// These units are not steered by touch; nothing sends them input.
		/// </summary>
		public override void PlayerInput(UnitThinker unitThinker, TouchInput input)
		{
		}
	}
}
