using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// Persistent singleton for background music (track 1 lobby, 2 play): plays the track on its
	/// AudioSource and keeps the on/off setting in PlayerPrefs.
	/// </summary>
	public class MusicManager : MonoBehaviour
	{
		public AudioSource audioSource;

		private static MusicManager _instance;

		public static MusicManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<MusicManager>();
					DontDestroyOnLoad(_instance.gameObject);
				}

				return _instance;
			}
		}

		private void Awake()
		{
			if (_instance == null)
			{
				DontDestroyOnLoad(gameObject);
				_instance = this;
			}
			else if (_instance != this)
			{
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// Takes the clip Resources/music/track_&lt;track&gt; and plays it while music is on.
		/// </summary>
		public void PlayTrack(int track)
		{
			audioSource.clip = Resources.Load("music/track_" + track, typeof(AudioClip)) as AudioClip;
			if (GetMusicState())
			{
				audioSource.Play();
			}
		}

		public bool GetMusicState()
		{
			return PlayerPrefs.GetInt("music", 1) == 1;
		}

		/// <summary>
		/// Turning music off stops the track; turning it on plays the track again unless it is
		/// playing (the setting panel sets the stored state each time it opens).
		/// </summary>
		public void SetMusicState(bool value)
		{
			PlayerPrefs.SetInt("music", value ? 1 : 0);
			PlayerPrefs.Save();
			if (!value)
			{
				audioSource.Stop();
			}
			else if (!audioSource.isPlaying)
			{
				audioSource.Play();
			}
		}
	}
}
