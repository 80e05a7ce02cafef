/*
 * Sets up a trap from its model data, and its attack is the base attack plus the bonus for the
 * trap's upgrade level.
 */
using UnityEngine;
using EllaLor;

namespace EllaLor
{
    public class TrapComponent : ThingComponent
    {

        // props
        #region variables

        public RoomModel roomData;
        public TrapModel trapData;
        public TrapType trapType;

        public int attack;

        public Camp myCamp;

        #endregion

        #region methods
        // ============================================ UPDATE =======================================
        public void InitTrap(RoomModel roomData, TrapModel trapData, MapNode mapNode, SYNONEX.ObjectProperty thingOp)
        {
            //base member var
            this.Init(roomData, mapNode, thingOp);

            this.roomData = roomData;

            this.trapData = trapData;

            TrapUpgrade upgrade = RepositoryManager.Instance.GetTrapUpgrade(trapData.trapType, thingOp.level);

            // For example, base attack 3 with an upgrade bonus of 2 gives 5.
            this.attack = trapData.attack + upgrade.attack;
        }

        #endregion
    }
}
