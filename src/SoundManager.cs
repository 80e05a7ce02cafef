using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// Persistent singleton for sound effects: plays the clip of a sound id on its AudioSource and
	/// keeps the on/off setting in PlayerPrefs.
	/// </summary>
	public class SoundManager : MonoBehaviour
	{
		public AudioSource audioSource;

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

		/// <summary>
		/// Plays the clip Resources/sound/&lt;id&gt; while sound effects are on.
		/// </summary>
		public void Play(string id)
		{
			if (GetSFXState())
			{
				audioSource.clip = Resources.Load("sound/" + id, typeof(AudioClip)) as AudioClip;
				audioSource.Play();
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
