using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// Persistent singleton for sound effects. There is no audio here: it keeps the on/off setting
	/// in PlayerPrefs.
	/// </summary>
	public class SoundManager : MonoBehaviour
	{
		private static SoundManager _instance;

		public static SoundManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<SoundManager>();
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

		public void Play(string id)
		{
		}

		public bool GetSFXState()
		{
			return PlayerPrefs.GetInt("sfx", 1) == 1;
		}

		public void SetSFXState(bool value)
		{
			PlayerPrefs.SetInt("sfx", value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
}
