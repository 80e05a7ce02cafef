/*
 * Data shapes for the rest reward. BenefitModel carries one benefit row's label and its plain and
 * ad amounts as display strings. RestRewardRequest is the body sent when claiming, and
 * RestRewardResponse receives the JSON the claim returns.
 */
using System.Collections.Generic;

namespace EllaLor {
    [System.Serializable]
    public class BenefitModel {
        public string message;
        public string value1;
        public string value2;        
        public BenefitModel(string message, string value1, string value2) {
            this.message = message;
            this.value1 = value1;
            this.value2 = value2;
        }
    }
    [System.Serializable]
    public class RestRewardRequest {
        public string PlayerId;             // Player
        public CurrencySet Currency;        // Player
        public ExpWrapper Exp;              // Unit
        public string DBHashString;         // Unit
        /// <summary>
        /// True when the reward was earned by watching an ad.
        /// </summary>
        public bool WithAd;

        public RestRewardRequest(string PlayerId, CurrencySet Currency, ExpWrapper Exp, bool WithAd) {
            this.PlayerId = PlayerId; this.Currency = Currency; this.Exp = Exp; this.WithAd = WithAd;
        }
    }

    [System.Serializable]
    public class RestRewardResponse {
        public DDBPlayer Player;
        public List<DDBUnit> Units;
        public List<DDBLogSet> Log;
        public bool IsLevelUp;
    }
}
