// Stand-in for UnityEngine's audio: an AudioSource holds its clip and whether it is playing; clips are blank (missing art), so no sound is made.
namespace UnityEngine
{
	/// <summary>A blank clip, named after its Resources path.</summary>
	public class AudioClip : Object
	{
		internal AudioClip()
		{
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }

		/// <summary>True from Play (with a clip) until Stop: a blank clip never ends.</summary>
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}
}
