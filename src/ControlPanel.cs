using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
	/// <summary>
	/// Squad order selector: advance on the enemy nexus, hold the spawn tile, retreat to the own
	/// nexus, or gather on the selected dock unit. UnitManager reads the order for each unit it
	/// spawns; a new order also turns the units already on the map. Gather is enabled by the dock
	/// only while a unit is selected there.
	/// </summary>
	public class ControlPanel : MonoBehaviour
	{
		public Button button_advance;
		public Button button_hold;
		public Button button_retreat;
		public Button button_gather;

		public ControlState controlState;
		public MapNode gatherMapNode;

		private PlayManager _pm;
		public PlayManager pm
		{
			get
			{
				if (_pm == null)
				{
					_pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
				}
				return _pm;
			}
		}

		private void Awake()
		{
			button_advance.onClick.AddListener(() => SetControlState(ControlState.advance));
			button_hold.onClick.AddListener(() => SetControlState(ControlState.hold));
			button_retreat.onClick.AddListener(() => SetControlState(ControlState.retreat));
			button_gather.onClick.AddListener(SelectGather);
		}

		/// <summary>
		/// Each stage starts on advance.
		/// </summary>
		public void Init()
		{
			controlState = ControlState.advance;
			UpdateButtonState();
		}

		/// <summary>
		/// Gathers on the tile of the unit selected in the dock; nothing happens while that unit
		/// is not on the map.
		/// </summary>
		public void SelectGather()
		{
			string unitId = pm.pum.dockPanel.unitId;
			if (string.IsNullOrEmpty(unitId) || !pm.um.spawnedPlayerUnitIdList.Contains(unitId))
			{
				return;
			}

			gatherMapNode = pm.um.GetPlayerUnitComponent(unitId).unitMovement.mapNode;
			SetControlState(ControlState.gather);
		}

		/// <summary>
		/// Applies the order to every spawned player unit as UnitManager does for a new one (hold,
		/// or a missing nexus, keeps each on its own tile) and moves the flag to an order's goal.
		/// </summary>
		void SetControlState(ControlState controlState)
		{
			this.controlState = controlState;
			UpdateButtonState();

			RoomComponent roomComponent = pm.sm.currentRoomComponent;
			NexusTower nexusTower = null;
			if (controlState == ControlState.advance)
			{
				nexusTower = roomComponent.bravoNexusTower;
			}
			else if (controlState == ControlState.retreat)
			{
				nexusTower = roomComponent.alphaNexusTower;
			}
			bool hasGoal = nexusTower != null || controlState == ControlState.gather;
			MapNode goal = nexusTower != null ? nexusTower.mapNode : gatherMapNode;

			foreach (UnitThinker unitThinker in pm.um.playerUnitComponents)
			{
				unitThinker.SetTargetMapNode(hasGoal ? goal : unitThinker.unitMovement.mapNode, controlState != ControlState.advance);
			}

			if (hasGoal)
			{
				pm.pum.flag.SetFlagPosition(pm.sm.currentRoomData, goal);
			}
		}

		/// <summary>
		/// The button of the current order is shown pressed (not interactable). Gather's
		/// interactable state belongs to the dock and is left alone.
		/// </summary>
		void UpdateButtonState()
		{
			button_advance.interactable = controlState != ControlState.advance;
			button_hold.interactable = controlState != ControlState.hold;
			button_retreat.interactable = controlState != ControlState.retreat;
		}
	}
}
