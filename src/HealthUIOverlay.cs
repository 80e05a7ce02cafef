/*
 * A screen-space health bar that follows a target. Each frame, Update projects the target position
 * plus offsets through the main camera and moves the bar there, shifted by screenOffset. Init
 * stores the target and offset, sets the maximum and colour, and hides the slider and the mark.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class HealthUIOverlay : MonoBehaviour
    {
        public Slider slider;
        public Image fillImage;
        public Image exclamationImage;

        private Transform _target;
        private Vector3 worldOffset;
        private Vector3 localOffset;
        public Vector3 screenOffset;

        public void Init(Transform target, Vector3 offset, int startingLife, Color color)
        {
            this._target = target;
            this.localOffset = offset;
            this.slider.maxValue = startingLife;
            SetLifeSlideFillColor(color);
            this.slider.gameObject.SetActive(false);
            this.exclamationImage.enabled = false;
        }
        private void Update()
        {
            // A destroyed Unity object compares equal to null, so the bar stops moving once its
            // target is destroyed.
            if (this._target != null)
            {
                Vector3 screenPos = Camera.main.WorldToScreenPoint(this._target.transform.position + this.worldOffset + this.localOffset);
                transform.position = screenPos + this.screenOffset;
            }
        }
        public void SetLifeSliderActive(bool value)
        {
            slider.gameObject.SetActive(value);
        }
        public void SetLifeSlideFillColor(Color color)
        {
            fillImage.color = color;
        }
        public void UpdateHpSlider(int life)
        {
            slider.value = life;
        }
        public void TriggerExclamationMark()
        {
            exclamationImage.enabled = true;
            // Invoke finds the helper by name; repeated triggers each schedule a hide, so the mark
            // goes off 1 s after the earliest trigger.
            Invoke("TriggerExclamationMarkHelper", 1.0f);
        }
        public void TriggerExclamationMarkHelper()
        {
            exclamationImage.enabled = false;
        }
    }
}
