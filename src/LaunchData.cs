using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// Start velocity of a ballistic shot and the time it takes to reach its target.
	/// </summary>
	public struct LaunchData
	{
		public readonly Vector3 initialVelocity;
		public readonly float timeToTarget;

		public LaunchData(Vector3 initialVelocity, float timeToTarget)
		{
			this.initialVelocity = initialVelocity;
			this.timeToTarget = timeToTarget;
		}
	}
}
