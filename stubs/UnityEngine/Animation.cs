// Stand-in for UnityEngine.Animator: records triggers and bools; there are no clips, so no animation event fires.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public float speed = 1f;

		/// <summary>Every trigger set, oldest first.</summary>
		public readonly List<string> triggers = new List<string>();

		private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

		public void SetTrigger(string name)
		{
			triggers.Add(name);
		}

		public void SetBool(string name, bool value)
		{
			bools[name] = value;
		}

		public bool GetBool(string name)
		{
			bool value;
			bools.TryGetValue(name, out value);
			return value;
		}
	}
}
