/*
 * Displays one arena-grade tab, which reports clicks to ArenaPanel with its grade and swaps its
 * sprite and colour between active and default.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
	public class ArenaGradeTabButton : MonoBehaviour
	{
		public ArenaPanel arenaPanel;
		public Sprite sprite_default;
		public Sprite sprite_active;
		public Color color_default;
		public Color color_active;

		public Button button;
		public ArenaGrade arenaGrade;

		public Image image_tab;

		void Awake()
		{
			button.onClick.AddListener(() =>
			{
				arenaPanel.SelectTabButton(arenaGrade);
			});
		}

		/// <summary>
		/// ArenaPanel calls this on every tab, passing true only to the tab whose grade matches the
		/// one selected.
		/// </summary>
		public void SetTabActive(bool value)
		{
			image_tab.sprite = value?sprite_active:sprite_default;
			image_tab.color = value?color_active:color_default;
		}
	}
}
