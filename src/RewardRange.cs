/*
 * Stores an item ID with a start and end value as a serializable struct; assignment copies it, so
 * each copy can change independently.
 */
using System;

namespace EllaLor
{
    [Serializable]
    public struct RewardRange
    {
        public string itemId;
        public int startValue;
        public int endValue;

        public RewardRange(string itemId, int startValue, int endValue)
        {
            this.itemId = itemId;
            this.startValue = startValue;
            this.endValue = endValue;
        }
    }
}
