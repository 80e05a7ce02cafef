/*
 * Drives the main scene. Awake starts a coroutine that waits for the shared GameManager startup,
 * then sets up the main UI, builds decoration stage 1 with a random room and its theme's sky color
 * and sun, starts authentication and applies the saved camera projection. Escape must be pressed
 * twice within three seconds to quit, with a toast shown after the first press.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using TMPro;

namespace EllaLor
{
	public class MainManager : MonoBehaviour
	{
		private StageManager _sm;
		public StageManager sm
		{
			get
			{
				if (_sm == null)
				{
					_sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
				}
				return _sm;
			}
		}
		
		private MainUIManager _mum;
		public MainUIManager mum
		{
			get
			{
				if (_mum == null)
				{
					_mum = GameObject.FindGameObjectWithTag("MainUIManager").GetComponent<MainUIManager>();
				}
				return _mum;
			}
		}

		[Header("Background")]
		public Renderer backgroundRenderer;
		public Light sun;
		
		[Header("Camera")]
		public Camera camera_main;

		private bool isWaitExit;
		
		private void Awake()
		{
			StartCoroutine(Init());
		}
		
		public IEnumerator Init()
		{
			// The steps below need repository and language data that GameManager.Init loads, so
			// they wait for that coroutine to finish.
			yield return StartCoroutine(GameManager.Instance.Init());

			// Init local status
			mum.Init();

			// Loading Scene
			LoadStage(1);
			SyncManager.Instance.AuthInit();
			
			camera_main.orthographic = GameManager.Instance.IsCameraOrthographic();
		}

		private void Start()
		{
			GameManager.Instance.SetQuality(GameManager.Instance.GetQualityFromPref());
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				Debug.Log("BACK!");
				
				if (Application.platform == RuntimePlatform.Android)
				{
					OnPressBackButton();
				}
				else
				{
					OnPressBackButton();
				}
			}
		}
		
		private void OnPressBackButton()
		{
			if (isWaitExit)
			{
				Debug.Log("Quit Application");
				Application.Quit();
			}
			else
			{
				// Arms the exit for three seconds; OnPressBackButtonHelper, invoked by name,
				// disarms it.
				isWaitExit = true;
				mum.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_backtoquit"), ToastType.info, 3);
				Invoke("OnPressBackButtonHelper", 3);
			}
		}

		private void OnPressBackButtonHelper()
		{
			isWaitExit = false;
		}
		
		public void LoadLobbyScene()
		{
			mum.sceneTransition.OpenSceneTransition(GameManager.Instance.LoadLobbyScene);
		}

		private void MyOrientationChangeCode(DeviceOrientation orientation)
		{
		}
		
		private void MyResolutionChangeCode(Vector2 resolution)
		{
		}

		public void LoadStage(int stageId)
		{
			StageModel currentStageData = RepositoryManager.Instance.GetDecorationStageData(stageId);
			// The room is drawn at random from the stage's room sets, so each load may show a
			// different room.
			int randomRoomId = currentStageData.GetRandomRoomIdFromRoomSets();
			sm.MakeStage(StageType.decoration, stageId, randomRoomId, false);

			ThemeInfo themeInfo = RepositoryManager.Instance.GetThemeInfo(currentStageData.theme);
			SetBackgroundColor(themeInfo.skyColor);
			SetSunRotation(themeInfo.intensity, themeInfo.sunRotation);

			// Passes sm.currentRoomData as it stands after MakeStage.
			sm.ProcessRoomRender(currentStageData, sm.currentRoomData);
		}

		public void SetBackgroundColor(Color color)
		{
			// Renderer.material gives this renderer its own material instance, so the color change
			// leaves the shared material asset untouched.
			backgroundRenderer.material.color = color;
		}

		public void SetSunRotation(float intensity, Quaternion sunRotation)
		{
			sun.intensity = intensity;
			sun.transform.rotation = sunRotation;
		}

		private void OnApplicationFocus(bool hasFocus)
		{
			Debug.Log("MainManager.OnApplicationFocus(" + hasFocus + ")");
			if ((Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) && hasFocus)
			{
			}
		}
	}
}
