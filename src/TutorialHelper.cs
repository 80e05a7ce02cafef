/*
 * Holds the tutorial's on-screen helper objects, and Reset hides all nine of them at once.
 */
using UnityEngine;

namespace EllaLor
{
    public class TutorialHelper : MonoBehaviour
    {
        public GameObject helper_autospawn;
        public GameObject helper_followcamera;
        public GameObject helper_flag;
        public GameObject helper_unitdock;
        public GameObject helper_spelldock;
        public GameObject helper_playersp;
        public GameObject helper_playerlevel;
        public GameObject helper_currency;
        public GameObject helper_buff;

        /// <summary>
        /// Every helper field must be assigned, or the SetActive call on it throws. Unity also
        /// calls a MonoBehaviour method named Reset from the Editor.
        /// </summary>
        public void Reset()
        {
            helper_autospawn.SetActive(false);
            helper_followcamera.SetActive(false);
            helper_flag.SetActive(false);
            helper_unitdock.SetActive(false);
            helper_spelldock.SetActive(false);
            helper_playersp.SetActive(false);
            helper_playerlevel.SetActive(false);
            helper_currency.SetActive(false);
            helper_buff.SetActive(false);
        }
    }
}
