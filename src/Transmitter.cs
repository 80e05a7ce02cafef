/*
 * Sends an integer signal, tagged with this transmitter's token, to every object in the current
 * room that has a ReceiverComponent. InitTransmitter sets the token before anything is sent.
 * MessageSet is the small value type that carries each token and value pair.
 */
using UnityEngine;
using System.Collections.Generic;
using EllaLor;

namespace EllaLor
{
    public class TransmitterComponent : MonoBehaviour
    {

        // props

        #region variables

        //public
        public string token;
        public RoomModel roomData;
        #endregion

        #region methods
        // ============================================ UPDATE =======================================
        public void InitTransmitter(string token, RoomModel roomData)
        {
            this.token = token;
            this.roomData = roomData;
        }
        public void TransmitMessage(bool value)
        {
            // true is sent as 1 and false as 0.
            TransmitMessage(value ? 1 : 0);
        }

        public void TransmitMessage(int value)
        {
            Debug.Log("TransmitterComponent.TransmitMessage(" + (value) + ")");
            Debug.Log("Token : " + token);

            // get current stage manager
            StageManager sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
            List<GameObject> subRoomList = sm.currentRoomComponent.thingGameObjectList;

            // Every thing in the room is checked. Objects without a receiver are skipped.
            foreach (GameObject subRoom in subRoomList)
            {
                // 서브룸에 컴포넌트 있는지 체크하고
                if (subRoom.GetComponent<ReceiverComponent>() != null)
                {
                    ReceiverComponent receiverComponent = subRoom.GetComponent<ReceiverComponent>();
                    // Each receiver gets its own copy of the struct.
                    receiverComponent.ReceiveMessage(new MessageSet(token, value));
                }
            }
        }
        // ============================================ GET & SET ====================================
        // ============================================================================================
        #endregion
    }

    /// <summary>
    /// Pairs a token with a value so that receivers can tell which transmitter sent the signal.
    /// </summary>
    public struct MessageSet
    {
        public string token;
        public int value;

        public MessageSet(string token, int value)
        {
            this.token = token;
            this.value = value;
        }
    }
}
