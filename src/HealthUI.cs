/*
 * A status widget made of a life slider with a heart and a count, plus capacity, timer, shield,
 * message cloud, finger and flag parts that callers show, hide and update one by one. Init sets
 * the slider maximum and fill colour, and starts with the life block and exclamation mark hidden.
 * The message cloud and the exclamation mark hide themselves on timers.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class HealthUI : MonoBehaviour
    {
        public Slider slider;
        public Image image_fill;
        public Image image_exclamation;
        public Image image_flagsymbol;

        public GameObject flag;

        public Vector3 cameraFacing;

        [Header("life")]
        public GameObject wrapper_life;

        public TextMeshProUGUI text_life;
        public Image image_heart;

        [Header("capacity")]
        public GameObject wrapper_capacity;
        public TextMeshProUGUI text_capacity;

        [Header("timer")]
        public GameObject wrapper_timer;
        public TextMeshProUGUI text_timer;

        [Header("shield")]
        public GameObject wrapper_shield;
        public TextMeshProUGUI text_shield;

        [Header("Message Cloud")]
        public GameObject wrapper_message;
        public TextMeshProUGUI text_message;
        public LanguageComponent lc_message;

        [Header("Finger")]
        public GameObject wrapper_finger;

        /// <summary>
        /// Handle of the pending hide timer for the message cloud, kept so a newer message can
        /// cancel it.
        /// </summary>
        public Coroutine messageCoroutine;

        public void Init(int startingLife, Color color)
        {
            this.slider.maxValue = startingLife;
            SetLifeSlideFillColor(color);
            // Because SetLifeSliderActive toggles wrapper_life, Init hides the whole life block
            // and not just the slider.
            SetLifeSliderActive(false);
            this.image_exclamation.enabled = false;
        }

        public void SetLifeActive(bool value)
        {
            this.wrapper_life.SetActive(value);
        }
        public void SetMessageCloudActive(bool value, string message, int seconds = 5)
        {
            // The text is updated even when hiding, so the cloud keeps the last message passed.
            UpdateCloudMessage(message);

            this.wrapper_message.SetActive(value);
            // A seconds value of -1 keeps the cloud open until a later call hides it. Otherwise
            // any earlier timer is stopped and a new one hides the cloud, after 5 s by default.
            // Passing false does not stop a pending timer.
            if(value && seconds != -1)
            {
                if(this.messageCoroutine != null) this.StopCoroutine(this.messageCoroutine);
                this.messageCoroutine = StartCoroutine(this.SetMessageCloudActiveHelper(seconds));
            }
        }

        IEnumerator SetMessageCloudActiveHelper(int seconds)
        {
            // WaitForSeconds uses scaled time, so the cloud stays up while Time.timeScale is 0.
            yield return new WaitForSeconds(seconds);
            this.wrapper_message.SetActive(false);
        }

        public void UpdateCloudMessage(string message)
        {
            this.text_message.text = message;
            this.lc_message.UpdateFontType();
            this.lc_message.UpdateFontSize();
        }
        public void SetTimerActive(bool value)
        {
            this.wrapper_timer.SetActive(value);
        }
        public void UpdateTimerValue(int value)
        {
            this.text_timer.text = value.ToString();
        }
        public void SetCapacityActive(bool value)
        {
            this.wrapper_capacity.SetActive(value);
        }
        public void UpdateCapacityValue(int capacity)
        {
            this.text_capacity.text = capacity.ToString();
        }
        public void SetShieldActive(bool value)
        {
            this.wrapper_shield.SetActive(value);
        }
        public void UpdateShieldValue(int value)
        {
            this.text_shield.text = value.ToString();
        }   
        public void SetFingerActive(bool value)
        {
            this.wrapper_finger.SetActive(value);
        }
        public void SetLifeSliderActive(bool value)
        {
            this.wrapper_life.SetActive(value);
        }
        public void SetLifeSlideFillColor(Color color)
        {
            this.image_fill.color = color;
        }
        public void UpdateHpSlider(int life)
        {
            // Slider clamps the value to the range set in Init, but the text shows the raw number:
            // life 12 with a maximum of 10 shows a full bar and 12.
            this.slider.value = life;
            this.text_life.text = life.ToString();
        }
        public void TriggerExclamationMark()
        {
            image_exclamation.enabled = true;
            // Invoke finds the helper by name, so renaming it stops the hide. Each trigger
            // schedules its own hide, so the mark goes off 1 s after the earliest trigger.
            Invoke("TriggerExclamationMarkHelper", 1.0f);
        }
        public void TriggerExclamationMarkHelper()
        {
            image_exclamation.enabled = false;
        }
        public void SetFlagActive(bool value)
        {
            this.flag.SetActive(value);
        }
        public void SetHeartColor(Color color)
        {
            this.image_heart.color = color;
        }
    }
}
