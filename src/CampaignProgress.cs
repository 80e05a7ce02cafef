namespace EllaLor
{
    /// <summary>
    /// The player's progress in one campaign: the last stage played and the furthest one.
    /// </summary>
    [System.Serializable]
    public class CampaignProgress
    {
        public string campaignId;
        public int lastPlayStageId;
        public int maxPlayStageId;

        public CampaignProgress(string campaignId, int lastPlayStageId, int maxPlayStageId)
        {
            this.campaignId = campaignId;
            this.lastPlayStageId = lastPlayStageId;
            this.maxPlayStageId = maxPlayStageId;
        }
    }
}
