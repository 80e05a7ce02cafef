// Stand-in for UnityEngine.Animator: records triggers (bools are not kept: nothing reads them back); there are no clips, so no animation event fires.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public float speed = 1f;

		/// <summary>Every trigger set, oldest first.</summary>
		public readonly List<string> triggers = new List<string>();

		public void SetTrigger(string name)
		{
			triggers.Add(name);
		}

		public void SetBool(string name, bool value)
		{
		}
	}
}
