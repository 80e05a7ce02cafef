/*********
 * Free Buff
 * **********/
using System;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    /// <summary>
    /// Serializable data for the free-buff exchange: the request carries a player id, and
    /// TutorialManager passes the response's Player to PlayerManager.SetPlayerData.
    /// </summary>
    [Serializable]
    public class FreeBuffRequest {
        public string PlayerId;

        public FreeBuffRequest (
            string PlayerId
        ) {
            this.PlayerId = PlayerId;
        }
    }

    [Serializable]
    public class FreeBuffResponse {
        public DDBPlayer Player;
    }
}
