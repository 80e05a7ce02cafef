/*
 * Latches player input: the comma and period keys raise the attack and dash triggers through
 * ProcessAction, and per-direction move flags are stored for callers to set and query. Keyboard
 * polling stops while isMovingRoom is true.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
	public class InputManager : MonoBehaviour
	{
		public bool isMovingRoom;
		
		public bool dashTrigger;
		public bool attackTrigger;
		
		public Dictionary<Direction, bool> moveSignalDictionary = new Dictionary<Direction, bool>();

		private void Awake()
		{
			// Move
			moveSignalDictionary.Add(Direction.up, false);
			moveSignalDictionary.Add(Direction.right, false);
			moveSignalDictionary.Add(Direction.down, false);
			moveSignalDictionary.Add(Direction.left, false);
		}

		private void Update()
		{
			if (isMovingRoom)
			{
				return;
			}
			
			if (Input.GetKeyDown(KeyCode.Comma))
			{
				// ProcessAction sets attackTrigger for attack.
				ProcessAction(ActionSignal.attack);
				return;
			}
			
			if (Input.GetKeyDown(KeyCode.Period))
			{
				ProcessAction(ActionSignal.dash);
				return;
			}
		}

		/// <summary>
		/// Only the four directions added in Awake exist; any other Direction makes the indexer
		/// throw KeyNotFoundException.
		/// </summary>
		public bool GetMoveButton(Direction directionSignal)
		{
			return moveSignalDictionary[directionSignal];
		}

		public void SetMoveButton(Direction directionSignal, bool value)
		{
			moveSignalDictionary[directionSignal] = value;
		}

		public void ProcessAction(ActionSignal actionSignal)
		{
			if (actionSignal == ActionSignal.none)
			{
			}
			else if (actionSignal == ActionSignal.dash)
			{
				// Latched true; this class never sets either trigger back to false.
				dashTrigger = true;
			}
			else if (actionSignal == ActionSignal.attack)
			{
				attackTrigger = true;
			}
		}

		public void SetShieldStatus(bool value)
		{
		}
	}
}
