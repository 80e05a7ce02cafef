/*
 * Holds a campaign id, a stage id and a button for a stage. The PlayManager is found through its
 * tag the first time pm is read and cached afterwards, and a destroyed PlayManager is looked up
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class TutorialStageButton : MonoBehaviour
    {
        private PlayManager _pm;
        public PlayManager pm
        {
            get
            {
                if (_pm == null)
                {
                    _pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
                }
                return _pm;
            }
        }
        public string campaignId;
        public int stageId;
        public Button button;
        private void Awake() {
            button.onClick.AddListener(() => {
                
            });
        }
    }
}
