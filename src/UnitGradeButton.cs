using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    /// <summary>
    /// Grade choice in the hire panel; the chosen grade's button shows the active colour.
    /// </summary>
    public class UnitGradeButton : MonoBehaviour
    {
        public HirePanel panel_hire;
        public Button button;
        public Image image;
        public UnitGrade unitGrade;
        public Color defaultColor;
        public Color activeColor;

        private void Awake()
        {
            button.onClick.AddListener(() =>
            {
                panel_hire.SelectUnitGrade(unitGrade);
            });
        }

        public void SetActiveState(bool value)
        {
            image.color = value ? activeColor : defaultColor;
        }
    }
}
