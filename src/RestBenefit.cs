/*
 * Fills the label and the two value texts of one rest benefit row, showing the strings exactly as
 * they are passed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class RestBenefit : MonoBehaviour
    {
        public Text text_label;
        public TMPro.TextMeshProUGUI text_value1;
        public TMPro.TextMeshProUGUI text_value2;

        public void InitRestBenefit(string message, string value1, string value2)
        {
            this.text_label.text = message;
            this.text_value1.text = value1;
            this.text_value2.text = value2;
        }
    }
}
