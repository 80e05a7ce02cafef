/*
 * Floating text for damage-style messages. Init sets the text and colours and places the object at
 * the screen point of a world target plus offsets; Awake schedules self-destruction after lifeTime
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;


namespace EllaLor
{
    public class CanvasHud : MonoBehaviour
    {
        public Text damageText;
        public UnityEngine.UI.Extensions.NicerOutline textOutline;
        public Animator animator;
        public Vector3 worldOffset;
        public Vector3 screenOffset;
        public float lifeTime = 0.5f;

        public void Init(Transform _target, string message, Vector3 localOffset, Color fontColor, Color outlineColor)
        {
            SetMessageText(message);
            SetMessageColor(fontColor, outlineColor);
            // worldOffset and localOffset are added in world space before the Camera.main
            // projection, then screenOffset is added in screen pixels.
            Vector3 posi = Camera.main.WorldToScreenPoint(_target.transform.position + worldOffset + localOffset);
            transform.position = posi + screenOffset;
        }

        /// <summary>
        /// lifeTime is read when Awake runs, so later changes to it do not alter the scheduled
        /// destroy; DestroyHud is invoked by name.
        /// </summary>
        void Awake()
        {
            Invoke("DestroyHud", lifeTime);
        }

        public void SetMessageText(string text)
        {
            this.damageText.text = text;
        }

        public void SetMessageColor(Color fontColor, Color outlineColor)
        {
            this.damageText.color = fontColor;
            this.textOutline.effectColor = outlineColor;
        }

        void DestroyHud()
        {
            Destroy(this.gameObject);
        }
    }
}
