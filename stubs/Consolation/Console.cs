// Stand-in for the Consolation in-game log console: Toggle shows or hides it (a flag; nothing is drawn).
using UnityEngine;

namespace Consolation
{
	public class Console : MonoBehaviour
	{
		public bool visible;

		public void Toggle()
		{
			visible = !visible;
			Debug.Log("Console " + (visible ? "shown" : "hidden"));
		}
	}
}
