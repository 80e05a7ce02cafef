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

		bool isListenerAdded;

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

		/// <summary>
		/// Each stage starts on advance.
		/// </summary>
		public void Init()
		{
			if (!isListenerAdded)
			{
				button_advance.onClick.AddListener(SelectAdvance);
				button_hold.onClick.AddListener(SelectHold);
				button_retreat.onClick.AddListener(SelectRetreat);
				button_gather.onClick.AddListener(SelectGather);
				isListenerAdded = true;
			}

			controlState = ControlState.advance;
			gatherMapNode = new MapNode(0, 0);
			UpdateButtonState();
		}

		public void SelectAdvance()
		{
			SetControlState(ControlState.advance);
		}

		public void SelectHold()
		{
			SetControlState(ControlState.hold);
		}

		public void SelectRetreat()
		{
			SetControlState(ControlState.retreat);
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
		/// Applies the order to every spawned player unit as UnitManager does for a new one (hold
		/// keeps each on its own tile) and moves the flag to an order's goal.
		/// </summary>
		void SetControlState(ControlState controlState)
		{
			this.controlState = controlState;
			UpdateButtonState();

			RoomComponent roomComponent = pm.sm.currentRoomComponent;
			RoomModel roomData = pm.sm.currentRoomData;

			foreach (UnitThinker unitThinker in pm.um.playerUnitComponents)
			{
				MapNode targetMapNode = unitThinker.unitMovement.mapNode;
				bool isForceMove = true;

				if (controlState == ControlState.advance)
				{
					isForceMove = false;
					if (roomComponent.bravoNexusTower != null)
					{
						targetMapNode = roomComponent.bravoNexusTower.mapNode;
					}
				}
				else if (controlState == ControlState.retreat && roomComponent.alphaNexusTower != null)
				{
					targetMapNode = roomComponent.alphaNexusTower.mapNode;
				}
				else if (controlState == ControlState.gather)
				{
					targetMapNode = gatherMapNode;
				}

				unitThinker.SetTargetMapNode(targetMapNode, isForceMove);
			}

			if (controlState == ControlState.advance && roomComponent.bravoNexusTower != null)
			{
				pm.pum.flag.SetFlagPosition(roomData, roomComponent.bravoNexusTower.mapNode);
			}
			else if (controlState == ControlState.retreat && roomComponent.alphaNexusTower != null)
			{
				pm.pum.flag.SetFlagPosition(roomData, roomComponent.alphaNexusTower.mapNode);
			}
			else if (controlState == ControlState.gather)
			{
				pm.pum.flag.SetFlagPosition(roomData, gatherMapNode);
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
