using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// Persistent singleton for sound effects. There is no audio here: it keeps the on/off setting
	/// in PlayerPrefs and remembers the last effect asked for.
	/// </summary>
	public class SoundManager : MonoBehaviour
	{
		private static SoundManager _instance;

		/// <summary>
		/// Id of the last effect played while sound effects were on.
		/// </summary>
		public string lastPlayedId;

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
			if (GetSFXState())
			{
				lastPlayedId = id;
			}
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
