/*
 * Tracks four battle goals (enemy units, towers, trees and rocks), each shown as a slider and a
 * count text. InitGoalStatus takes the totals from the room at load, hides any goal whose total is
 * zero and resets progress to zero. UpdateGoalStatus later recounts dead or destroyed objects from
 * the room's lists and shows them against those totals. Trees and rocks already destroyed at load
 * are remembered, so later updates count only what fell after Init; InitGoalStatus must therefore
 * run before UpdateGoalStatus for each room.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class GoalStatus : MonoBehaviour
    {
        public Slider slider_enemy;
        public Slider slider_tower;
        public Slider slider_tree;
        public Slider slider_rock;

        public TextMeshProUGUI text_enemycount;
        public TextMeshProUGUI text_towercount;
        public TextMeshProUGUI text_treecount;
        public TextMeshProUGUI text_rockcount;

        public int enemyTotal;
        public int towerTotal;
        public int treeTotal;
        public int rockTotal;

        public int enemyDeadCount;
        public int towerCollapseCount;
        public int treeFallCount;
        public int rockBreakCount;

        /// <summary>
        /// Trees and rocks already destroyed when the room loaded; each later recount subtracts
        /// them.
        /// </summary>
        private int treeDestroyedAtLoad;
        private int rockDestroyedAtLoad;


        public void InitGoalStatus(RoomModel roomData)
        {
            //  enemy count
            int count = 0;
            foreach (KeyValuePair<MapNode, SYNONEX.ObjectProperty> kvp in roomData.unitOpDictionary)
            {
                SYNONEX.ObjectProperty op = kvp.Value;
                // Any unit whose camp is not camp_a counts as an enemy, whatever its camp value.
                if (op.camp.Equals(Camp.camp_a.ToString()) == false)
                {
                    count++;
                }
            }
            this.enemyTotal = count;

            //  tower count
            count = 0;
            foreach (KeyValuePair<MapNode, SYNONEX.ObjectProperty> kvp in roomData.towerOpDictionary)
            {
                SYNONEX.ObjectProperty op = kvp.Value;
                TowerType towerType = (TowerType)System.Enum.Parse(typeof(TowerType), op.objectType);
                // Only camp_b towers that are not of domain type count toward the total;
                // Enum.Parse above throws if objectType names no TowerType member.
                if (op.camp == Camp.camp_b.ToString() && towerType != TowerType.domain)
                {
                    count++;
                }
            }
            this.towerTotal = count;

            //  tree count
            count = 0;
            this.treeDestroyedAtLoad = 0;
            foreach (SYNONEX.ObjectProperty op in roomData.thingOpList)
            {
                // Destroyed trees are left out of the total and tallied apart, so a room with 5
                // trees, 2 already down, starts at 0/3.
                ThingType thingType = (ThingType)System.Enum.Parse(typeof(ThingType), op.objectType);
                if (thingType == ThingType.tree)
                {
                    if (op.isDestroyed == false) count++;
                    else this.treeDestroyedAtLoad++;
                }
            }
            this.treeTotal = count;

            //  rock count
            count = 0;
            this.rockDestroyedAtLoad = 0;
            foreach (SYNONEX.ObjectProperty op in roomData.thingOpList)
            {
                ThingType thingType = (ThingType)System.Enum.Parse(typeof(ThingType), op.objectType);
                if (thingType == ThingType.rock)
                {
                    if (op.isDestroyed == false) count++;
                    else this.rockDestroyedAtLoad++;
                }
            }
            this.rockTotal = count;

            // The chained assignment sets all four progress counters to zero.
            this.enemyDeadCount = 
            this.towerCollapseCount =
            this.treeFallCount =
            this.rockBreakCount = 0;

            // A goal with nothing to destroy is hidden instead of showing 0/0.
            this.slider_enemy.gameObject.SetActive(this.enemyTotal == 0 ? false : true);
            this.slider_tower.gameObject.SetActive(this.towerTotal == 0 ? false : true);
            this.slider_tree.gameObject.SetActive(this.treeTotal == 0 ? false : true);
            this.slider_rock.gameObject.SetActive(this.rockTotal == 0 ? false : true);

            this.UpdateEnemySlider(this.enemyTotal, this.enemyDeadCount);
            this.UpdateTowerSlider(this.towerTotal, this.towerCollapseCount);
            this.UpdateTreeSlider(this.treeTotal, this.treeFallCount);
            this.UpdateRockSlider(this.rockTotal, this.rockBreakCount);
        }

        public void UpdateGoalStatus(RoomModel roomData)
        {
            //  enemy count
            this.enemyDeadCount = 0;

            // Enemy deaths are recounted from unitOpList, not from the dictionary used for the
            // total; null entries are logged and skipped.
            foreach (SYNONEX.ObjectProperty unitOp in roomData.unitOpList)
            {
                if(unitOp == null)
                {
                    Debug.LogError("why unitOp is null???");
                    continue;
                }
                if (unitOp.camp.Equals(Camp.camp_a.ToString()) == false)
                {
                    if (unitOp.isDead)
                    {
                        enemyDeadCount++;
                    }
                }
            }

            //  tower count
            this.towerCollapseCount = 0;
            foreach (SYNONEX.ObjectProperty op in roomData.towerOpList)
            {
                TowerType thingType = (TowerType)System.Enum.Parse(typeof(TowerType), op.objectType);
                // A tower counts as collapsed when it is destroyed, is not in camp_a and is not of
                // domain type.
                if (op.camp != Camp.camp_a.ToString() && op.isDestroyed == true && thingType != TowerType.domain)
                {
                    towerCollapseCount++;
                }
            }

            //  tree count
            this.treeFallCount = 0;
            foreach (SYNONEX.ObjectProperty op in roomData.thingOpList)
            {
                ThingType thingType = (ThingType)System.Enum.Parse(typeof(ThingType), op.objectType);
                if (thingType == ThingType.tree)
                {
                    if (op.isDestroyed == true)
                    {
                        treeFallCount++;
                    }
                }
            }

            // With 2 trees down at load and 3 down now, the label shows 1 against the remaining
            // total.
            this.treeFallCount -= this.treeDestroyedAtLoad;

            //  rock count
            this.rockBreakCount = 0;
            foreach (SYNONEX.ObjectProperty op in roomData.thingOpList)
            {
                ThingType thingType = (ThingType)System.Enum.Parse(typeof(ThingType), op.objectType);
                if (thingType == ThingType.rock)
                {
                    if (op.isDestroyed == true)
                    {
                        rockBreakCount++;
                    }
                }
            }
            this.rockBreakCount -= this.rockDestroyedAtLoad;

            this.UpdateEnemySlider(this.enemyTotal, this.enemyDeadCount);
            this.UpdateTowerSlider(this.towerTotal, this.towerCollapseCount);
            this.UpdateTreeSlider(this.treeTotal, this.treeFallCount);
            this.UpdateRockSlider(this.rockTotal, this.rockBreakCount);
        }

        private void UpdateEnemySlider(int totalEnemy, int enemyCount)
        {
            // maxValue is set before value, so the Slider clamps the new value against the new
            // maximum.
            this.slider_enemy.maxValue = totalEnemy;
            this.slider_enemy.value = enemyCount;
            this.text_enemycount.text = enemyCount.ToString() + "/" + totalEnemy.ToString();
        }
        private void UpdateTowerSlider(int totalTower, int towerCount)
        {
            this.slider_tower.maxValue = totalTower;
            this.slider_tower.value = towerCount;
            this.text_towercount.text = towerCount.ToString() + "/" + totalTower.ToString();
        }
        private void UpdateTreeSlider(int totalTree, int treeCount)
        {
            this.slider_tree.maxValue = totalTree;
            this.slider_tree.value = treeCount;
            this.text_treecount.text = treeCount.ToString() + "/" + totalTree.ToString();
        }
        private void UpdateRockSlider(int totalTree, int rockCount)
        {
            this.slider_rock.maxValue = totalTree;
            this.slider_rock.value = rockCount;
            this.text_rockcount.text = rockCount.ToString() + "/" + totalTree.ToString();
        }
    }
}
