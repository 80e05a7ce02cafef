/*
 * Holds one act of a campaign as plain data: its table ID, the ID of the act that follows, its
 * campaign and its starting stage. It also defines a separate ActMeta record that pairs an act ID
 * with a playable flag.
 */
using System;

namespace EllaLor
{
    [Serializable]
    public class ActModel
    {
        public int actId;               // actId가 = 테이블 ID
        public int nextAct;             // 다음 act ID
        public string campaignId;       // 캠페인 ID
        public int startStage;          // 시작 스테이지
        public string name;
        public string icon;

        public ActModel(int actId, int nextAct, string campaignId, int startStage, string name, string icon)
        {
            this.actId = actId;
            this.nextAct = nextAct;
            this.campaignId = campaignId;
            this.startStage = startStage;
            this.name = name;
            this.icon = icon;
        }
    }

    [Serializable]
    public class ActMeta
    {
        /// <summary>
        /// This act ID is a string while ActModel.actId is an int, so matching the two needs a
        /// conversion.
        /// </summary>
        public string actId;
        public bool isPlayable;
    }
}
