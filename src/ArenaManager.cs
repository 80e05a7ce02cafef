using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// Empty component with no behaviour yet.
	/// </summary>
	public class ArenaManager : MonoBehaviour
	{

		// Use this for initialization
		void Start ()
		{
			
		}
		
		// Update is called once per frame
		void Update ()
		{
			
		}
	}
}
