/*
 * Plays a named SoundManager sound whenever the Button on the same GameObject is clicked, hooking
 * the click in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class ButtonSoundComponent : MonoBehaviour
    {
        public string buttonSound = "pop";

        /// <summary>
        /// Without a Button on the object, only an error is logged and no sound is wired.
        /// </summary>
        private void Awake()
        {
            if (this.gameObject.GetComponent<Button>() == null)
            {
                Debug.LogError("this gameobject do not have button component : " + this.gameObject.name);
            }
            else
            {
                this.gameObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    SoundManager.Instance.Play(this.buttonSound);
                });
            }
        }
    }
}
