/*
 * Records a chest the player holds: its kind, grade, status, slot, three timestamps and the
 * contents received for it. The constructor also stores display strings for the timestamps. It
 * fills the expiry string only for gift chests and the open string only for opened chests, leaving
 * those strings empty otherwise.
 */
using System;

namespace EllaLor
{

    [Serializable]
    public class ChestModel
    {
        public string haveId;
        /// <summary>
        /// The constructor never sets this, so it stays null until assigned.
        /// </summary>
        public string giftId;

        public ChestType chestType;
        public ChestGrade chestGrade;
        public ChestStatus chestStatus;

        public int slotIndex;          // 보유한 슬롯 index

        public DateTime creationDateTime;
        public DateTime expireDateTime;
        public DateTime openDateTime;

        public string createDateTimeString;
        public string expireDateTimeString;
        public string openDateTimeString;

        public DDBZentabexChest payload; // 상자 안에 들었고, 서버에게서 받은 내용물        

        public ChestModel(string haveId, ChestType chestType, ChestGrade chestGrade, ChestStatus chestStatus, int slotIndex, DateTime creationDateTime, DateTime expireDateTime,
            DateTime openDateTime, DDBZentabexChest payload = null)
        {
            this.haveId = haveId;
            this.chestType = chestType;
            this.chestGrade = chestGrade;
            this.chestStatus = chestStatus;
            this.slotIndex = slotIndex;
            this.creationDateTime = creationDateTime;
            this.expireDateTime = expireDateTime;
            this.openDateTime = openDateTime;

            // DateTime.ToString uses the current culture's format, so these strings differ between
            // device locales.
            this.createDateTimeString = creationDateTime.ToString();
            if (chestType == ChestType.gift)
            {
                this.expireDateTimeString = expireDateTime.ToString();
            }
            else
            {
                this.expireDateTimeString = string.Empty;
            }

            if (chestStatus == ChestStatus.opened)
            {
                this.openDateTimeString = openDateTime.ToString();
            }
            else
            {
                this.openDateTimeString = string.Empty;
            }

            // When no payload is passed, the field keeps its default of null.
            if(payload != null)
            {
                this.payload = payload;
            }
        }
    }
}
