/*
 * Holds one campaign's table data as plain fields, all set once by the only constructor: ID, type,
 * display name, description, stage count and icon. Because there is no parameterless constructor,
 * code must supply every value to create one.
 */
using System;

namespace EllaLor
{

    [Serializable]
    public class CampaignModel
    {
        public string campaignId;           // campaign ID
        public CampaignType campaignType;     // 캠페인 타입
        public string name;                 // 캠페인 이름
        public string description;          // 캠페인 설명
        public int stageCount;              // 스테이지 갯수
        public string icon;

        public CampaignModel(string campaignId, CampaignType campaignType, string name, string description, int stageCount, string icon)
        {
            this.campaignId = campaignId;
            this.campaignType = campaignType;
            this.name = name;
            this.description = description;
            this.stageCount = stageCount;
            this.icon = icon;
        }
    }
}
