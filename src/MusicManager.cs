using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// Persistent singleton for background music (track 1 lobby, 2 play). There is no audio here:
	/// it keeps the on/off setting in PlayerPrefs.
	/// </summary>
	public class MusicManager : MonoBehaviour
	{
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

		public void PlayTrack(int track)
		{
		}

		public bool GetMusicState()
		{
			return PlayerPrefs.GetInt("music", 1) == 1;
		}

		public void SetMusicState(bool value)
		{
			PlayerPrefs.SetInt("music", value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
}
