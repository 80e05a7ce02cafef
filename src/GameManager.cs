/*
 * Persistent singleton that runs one-time startup in a fixed order and exposes player settings
 * kept in PlayerPrefs. Init waits for the patch coroutine, then syncs, then InitOnThread brings up
 * the repository, purchase, language, prefab, sprite and ad singletons, camp control and screen
 * resolution, and finally loads the saved rest time. Scene loading, quality and resolution, seeded
 * random generation and pause/resume through Time.timeScale sit alongside the get/set pairs, and
 * each setter saves PlayerPrefs at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EllaLor
{
	public class GameManager : MonoBehaviour
	{
		public static int townStageId = 1;
		/// <summary>
		/// Rest time cap in seconds: 30 * 60 = 1800.
		/// </summary>
		public static float maxRestTime = 30 * 60;
		
		private static GameManager _instance;

		public System.Random prng;
		public SceneStatus sceneStatus;
		public bool useRandomSeed;

		public string currentSeed;
		
		public CampaignModel currentCampaign;
		public int currentStageId;
		public Difficulty currentDifficulty;

		
		// Camera 
		public Vector2 lowResolution;
		public Vector2 highResolution;
		
		public Dictionary<Camp, CampControl> control = new Dictionary<Camp, CampControl>();
		
		private float _restTime;
		public float RestTime
		{
			// Reads cap at maxRestTime while the setter stores any value, so the field can hold
			// 2500 while reads return 1800.
			get => _restTime >= maxRestTime ? maxRestTime : _restTime;
			set => _restTime = value;
		}
		
		public bool startWithFullSP;
		
		private bool initialized;
		
		// Properties
		public static GameManager Instance
		{
			get
			{
				// Falls back to a scene search when read before Awake; if no GameManager exists,
				// FindObjectOfType returns null and the next line throws.
				if (_instance == null)
				{
					_instance = FindObjectOfType<GameManager>();
					DontDestroyOnLoad(_instance.gameObject);
				}
				
				return _instance;
			}
		}
		
		private void Awake()
		{
			if (_instance == null) //singleton instance is nonexistent..
			{
				
				DontDestroyOnLoad(gameObject);
				_instance = this;
				
				// The key defaults to 1, so a missing key counts as the first run.
				if (PlayerPrefs.GetInt("firstRun", 1) == 1)
				{
					FirstRun();
				}
			}
			else if (_instance != this) //a singleton instance already exists..
			{
				
				//..and this instance isn’t it
				Destroy(gameObject);
			}
		}
		
		public void FirstRun()
		{
			Debug.Log("GameManager.FirstRun()");
			// Cleared before choosing a language so this runs only on the first launch: a Korean
			// system language selects Korean, any other selects English.
			PlayerPrefs.SetInt("firstRun", 0);

			if (Application.systemLanguage == SystemLanguage.Korean)
			{
				LanguageManager.Instance.SetLanguageTypeToPref(LanguageType.korean);
			}
			else
			{
				LanguageManager.Instance.SetLanguageTypeToPref(LanguageType.english);
			}
		}
		
		public IEnumerator Init()
		{
			// The flag is set before the first yield, so a second Init started while the patch
			// step is still running finishes at once instead of initializing twice.
			if (!initialized)
			{
				initialized = true;
				yield return StartCoroutine(PatchManager.Instance.InitCo());

				// Sync Once
				SyncManager.Instance.Init();
				
				InitOnThread();
				
				// Set Time
				this._restTime = GetRestTime();
			}
		}

		public void InitOnThread()
		{
			// InitRepository
			RepositoryManager.Instance.Init();
			
			// Init PurchaseManager
			PurchaseManager.Instance.Init();
			
			// Init Language
			LanguageManager.Instance.Init();
			// Runs after LanguageManager.Init so every language component refreshes from the
			// freshly loaded translations.
			LanguageManager.Instance.AdjustLanguageType();
			
			// Init Prefab
			PrefabManager.Instance.Init();

			// Init Sprite
			SpriteManager.Instance.Init();
			
			// Init Ad
			AdManager.Instance.Init();
			
			InitControl();

			InitScreenResolution();
		}

		public void InitScreenResolution()
		{
			Debug.Log("GameManager.InitScreenResolution()");
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			
			float longerLength = Screen.width / 2f;
			// The width-based value is overwritten, so the resolution height is 640 for high
			// quality and 480 for low.
			longerLength = 640;
			
			// Calculate aspectRatio
			float screenAspectRatio = (float)Screen.currentResolution.width / (float)Screen.currentResolution.height;
			
			// Example: a 1920x1080 display gives aspect about 1.778, so high is about 1137.8x640
			// and low about 853.3x480, which the int casts below turn into 1137x640 and 853x480.
			highResolution = new Vector2(longerLength * screenAspectRatio, longerLength);
			lowResolution = new Vector2(longerLength * screenAspectRatio * .75f, longerLength * .75f);

			// Only stored levels 1 and 5 change the resolution; any other level leaves it as it
			// is.
			if (GetQualityFromPref() == 1)
			{
				Screen.SetResolution((int)lowResolution.x, (int)lowResolution.y, true);
			}
			else if (GetQualityFromPref() == 5)
			{
				Screen.SetResolution((int)highResolution.x, (int)highResolution.y, true);
			}
		}
		
		public void InitControl()
		{
			// Dictionary.Add throws on a repeated key, so this may run only once per instance,
			// which Init's flag ensures when it is called through Init.
			control.Add(Camp.camp_a, CampControl.player);
			control.Add(Camp.camp_b, CampControl.ai);
			control.Add(Camp.camp_c, CampControl.ai);
		}
		
		public void InitRandomGenerator(string seed, int stageNumber)
		{
			// Seed "abc" with stage 3 hashes the string "abc3".
			prng = new System.Random(((seed + stageNumber.ToString()).GetHashCode())); // should get a different result
		}
		
		public void LoadSplashScene()
		{
			SceneManager.LoadScene("splash");
		}
		
		public void LoadMainScene()
		{
			SceneManager.LoadScene("main");
		}
		
		public void LoadPlayScene()
		{
			// SceneManager.LoadScene completes on the next frame, so the track starts while the
			// old scene is still showing.
			SceneManager.LoadScene("play");
			
			MusicManager.Instance.PlayTrack(2);
		}
		
		public void LoadLobbyScene()
		{
			SceneManager.LoadScene("lobby");
			
			MusicManager.Instance.PlayTrack(1);
		}
		
		public void SetCampaign(CampaignModel campaignData)
		{
			currentCampaign = campaignData;
		}
		
		/// <summary>
		/// Resizes for levels 5 and 1 from the vectors filled by InitScreenResolution, then saves
		/// the level.
		/// </summary>
		public void SetQuality(int value)
		{
			QualitySettings.SetQualityLevel(value);
			// Auto set Screen resolution
			
			if (value == 5)
    		{
				Screen.SetResolution((int)highResolution.x, (int)highResolution.y, true);
			}
			else if (value == 1)
			{
				Screen.SetResolution((int)lowResolution.x, (int)lowResolution.y, true);
			}

			SetQualityToPref(value);
		}
		
		public int GetQualityFromPref()
		{
			return PlayerPrefs.GetInt("quality", 5);
		}

		public void SetQualityToPref(int value)
		{
			PlayerPrefs.SetInt("quality", value);
			PlayerPrefs.Save();
		}
		
		public int GetCameraZoom()
		{
			return PlayerPrefs.GetInt("cameraZoom", 0);
		}

		public void SetCameraZoom(int value)
		{
			PlayerPrefs.SetInt("cameraZoom", value);
			PlayerPrefs.Save();
		}

		public bool GetAutoSpawn()
		{
			return PlayerPrefs.GetInt("autoSpawn", 1) == 1;
		}
		
		public void SetAutoSpawn(bool value)
		{
			PlayerPrefs.SetInt("autoSpawn", value ? 1 : 0);
			PlayerPrefs.Save();
		}
		
		public bool GetAutoSpell()
		{
			return PlayerPrefs.GetInt("autoSpell", 1) == 1;
		}
		
		public void SetAutoSpell(bool value)
		{
			PlayerPrefs.SetInt("autoSpell", value ? 1 : 0);
			PlayerPrefs.Save();
		}

		public StageProgressType GetStageProgressType()
		{
			return (StageProgressType) PlayerPrefs.GetInt("reverseProgress", 1);
		}

		public void SetStageProgressType(StageProgressType stageProgressType)
		{
			PlayerPrefs.SetInt("reverseProgress", (int) stageProgressType);
			PlayerPrefs.Save();
		}

		public bool GetFollowCamera()
		{
			return PlayerPrefs.GetInt("followCamera", 1) == 1;
		}

		public void SetFollowCamera(bool value)
		{
			PlayerPrefs.SetInt("followCamera", value ? 1 : 0);
			PlayerPrefs.Save();
		}

		public bool GetUseFlag()
		{
			return PlayerPrefs.GetInt("useFlag", 0) == 1;
		}

		public void SetUseFlag(bool value)
		{
			PlayerPrefs.SetInt("useFlag", value ? 1 : 0);
			PlayerPrefs.Save();
		}

		public SortType GetUnitListSort()
		{
			return (SortType) PlayerPrefs.GetInt("unitListSort", 0);
		}

		public void SetUnitListSort(SortType sortType)
		{
			PlayerPrefs.SetInt("unitListSort", (int) sortType);
			PlayerPrefs.Save();
		}

		public SortType GetItemListSort()
		{
			return (SortType) PlayerPrefs.GetInt("itemListSort", 0);
		}

		public void SetItemListSort(SortType sortType)
		{
			PlayerPrefs.SetInt("itemListSort", (int) sortType);
			PlayerPrefs.Save();
		}

		public bool IsEquippedItemVisible()
		{
			return PlayerPrefs.GetInt("isEquippedItemVisible", 0) == 1;
		}
		
		public void SetEquippedItemVisible(bool value)
		{
			PlayerPrefs.SetInt("isEquippedItemVisible", value ? 1 : 0);
			PlayerPrefs.Save();
		}

		public bool IsCameraOrthographic()
		{
			return PlayerPrefs.GetInt("cameraProjection", 1) == 1;
		}
		
		public void SetCameraOrthographic(bool value)
		{
			PlayerPrefs.SetInt("cameraProjection", value ? 1 : 0);
			PlayerPrefs.Save();
		}

		public bool GetGoogleAutoLogin()
		{
			return PlayerPrefs.GetInt("googleAutoLogin", 0) == 1;
		}
		
		public void SetGoogleAutoLogin(bool value)
		{
			PlayerPrefs.SetInt("googleAutoLogin", value ? 1 : 0);
			PlayerPrefs.Save();
		}
		
		public float GetRestTime()
		{
			return PlayerPrefs.GetFloat("restTime", 0);
		}
		
		public void SetRestTime(float value)
		{
			PlayerPrefs.SetFloat("restTime", value);
			PlayerPrefs.Save();
		}

		public void PauseGame()
		{
			// With timeScale 0, Time.deltaTime is 0, so coroutines that advance by deltaTime, such
			// as the camera moves, stall until ResumeGame.
			Time.timeScale = 0;
		}

		public void ResumeGame()
		{
			Time.timeScale = 1;
		}
		
		private void OnApplicationQuit()
		{
			// Disables every active MonoBehaviour, this one included, so none of their Update
			// callbacks run during shutdown.
			MonoBehaviour[] behaviours = FindObjectsOfType<MonoBehaviour>();
			foreach (MonoBehaviour behaviour in behaviours)
			{
				behaviour.enabled = false;
			}
		}
	}
}
