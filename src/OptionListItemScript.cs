/*
 * Displays one option row by writing the given name and value strings into its two assigned Text
 * labels.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class OptionListItemScript : MonoBehaviour
    {
        public Text text_optionname = null;
        public Text text_optionvalue = null;

        public void Init(string optionName, string optionValue)
        {
            text_optionname.text = optionName;
            text_optionvalue.text = optionValue;
        }
    }
}
