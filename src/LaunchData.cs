using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// Start velocity of a ballistic shot; the launcher reads only the velocity, not the time it
	/// takes to reach its target.
	/// </summary>
	public struct LaunchData
	{
		public readonly Vector3 initialVelocity;

		public LaunchData(Vector3 initialVelocity, float timeToTarget)
		{
			this.initialVelocity = initialVelocity;
		}
	}
}
