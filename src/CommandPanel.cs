/*
 * Holds the unit preview image and name label so callers can show or hide the preview and set the
 * displayed name; Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class CommandPanel : MonoBehaviour
    {
        public RawImage image_unitpreview;
        public TextMeshProUGUI text_unitname;

        void Start()
        {
        }

        void Update()
        {
        }

        public void SetUnitPreviewActive(bool value)
        {
            image_unitpreview.enabled = value;
        }
        
        public void SetUnitName(string name)
        {
            text_unitname.text = name;
        }
    }
}
