using UnityEngine;
using TMPro;

namespace EllaLor
{
    /// <summary>
    /// Per-slot holder of the lobby dock: the dock card or slot is placed under wrapper, and the
    /// label shows the slot's state.
    /// </summary>
    public class LobbyDockListItemWrapper : MonoBehaviour
    {
        public Transform wrapper;

        public TextMeshProUGUI text_label;
        public LanguageComponent lc_label;

        public void SetLabelMessage(string message)
        {
            this.text_label.text = message;
            // Font size and type are refreshed after the text changes, to match the current
            // language.
            this.lc_label.UpdateFontSize();
            this.lc_label.UpdateFontType();
        }
    }
}
