/*
 * Runs the arena leaderboard screen. It keeps the last server reply for each arena grade, so
 * revisiting a tab redraws from that cache and only an unseen grade or a refresh triggers a
 * request. Requests run as SyncManager coroutines. Their replies arrive through the public success
 * and fail callbacks, which update the cache, redraw the list if the reply matches the current
 * tab, and hide the waiting panel. Opening the panel also sets the lobby scene state and fills the
 * player summary from PlayerManager data.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace EllaLor
{
	public class ArenaPanel : MonoBehaviour
	{
		/// <summary>
		/// Holds one reply per grade; a newer reply for the same grade replaces the older one.
		/// </summary>
		private Dictionary<ArenaGrade, ArenaLeaderboardResponse> arenaResponseDictionary = new Dictionary<ArenaGrade, ArenaLeaderboardResponse>();

		private LobbyManager _lm;
		/// <summary>
		/// Looked up by tag on first use and reused afterwards.
		/// </summary>
		public LobbyManager lm
		{
			get
			{
				if(_lm == null)
				{
					_lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
				}
				return _lm;
			}
		}
		private LobbyUIManager _lum;
		public LobbyUIManager lum
		{
			get
			{
				if(_lum == null)
				{
					_lum = GameObject.FindGameObjectWithTag("LobbyUIManager").GetComponent<LobbyUIManager>();
				}
				return _lum;
			}
		}

		public CanvasGroup canvasGroup;
		public Transform transform_panelbody;
		public Button button_close;

		// 로딩 패널
		public GameObject waitingPanel;

		public GameObject noRankerPanel;

		// 0~9 10~19 20~29 30~39 40~49 50~
		public ArenaGradeTabButton[] buttons_arenagrade;
		public Button button_refresh;
		public Transform container_rankerlist;
		public Transform listitem_ranker;
		// 현재 선택되어진 아레나 그레이드
		public ArenaGrade arenaGrade;
		// 제목 : 등급 랭커들
		public TMPro.TextMeshProUGUI text_title;
		public LanguageComponent lc_title;
		// 플레이어 패널
		public ArenaPlayerPanel panel_arenaplayer;

		public Text text_playername;
		public TMPro.TextMeshProUGUI text_playerarenagrade;
		public LanguageComponent lc_playerarenagrade;
		public TMPro.TextMeshProUGUI text_playerteamrating;
		public TMPro.TextMeshProUGUI text_playerarenapoint;


		// Use this for initialization
		void Awake()
		{
			// Closing also resumes the game through GameManager before hiding the panel.
			button_close.onClick.AddListener(() =>
			{
				GameManager.Instance.ResumeGame();
				CloseArenaPanel();
			});
			// This bypasses the cache and requests the currently selected grade; the reply then
			// overwrites the cached entry.
			button_refresh.onClick.AddListener(() =>
			{
				noRankerPanel.SetActive(false);
				RefreshLeaderboardData();
			});

			// The player panel is activated and then closed, so it starts hidden.
			panel_arenaplayer.gameObject.SetActive(true);
			panel_arenaplayer.CloseArenaPlayerPanel();
		}

		public void OpenArenaPanel()
		{
			lm.lobbySceneState = LobbySceneState.arena;
			SetArenaPanelActive(true);

			// 현재 자신의 아레나 그레이드에 맞게 패널 띄우기
			arenaGrade = ArenaGrade.arena_a;
			// The default is arena_a when the player has no grade. A stored name must match an
			// ArenaGrade member, because Enum.Parse throws otherwise.
			if(!string.IsNullOrEmpty(PlayerManager.Instance.playerData.ArenaGrade))
			{
				arenaGrade = (ArenaGrade)Enum.Parse(typeof(ArenaGrade), PlayerManager.Instance.playerData.ArenaGrade);
			}
			foreach(var arenaGradeTabButton in buttons_arenagrade)
			{
				arenaGradeTabButton.SetTabActive(arenaGradeTabButton.arenaGrade == arenaGrade);
			}
			text_title.text = LanguageManager.Instance.GetTranslate("ui_leaderboard") + " - " + LanguageManager.Instance.GetTranslate(arenaGrade.ToString());
			lc_title.UpdateFontSize();
			lc_title.UpdateFontType();
			// Cached grades are drawn at once; otherwise the waiting panel shows until a callback
			// arrives.
			if(arenaResponseDictionary.ContainsKey(arenaGrade))
			{
				MakeArenaLeaderboard(arenaResponseDictionary[arenaGrade]);
			}
			else
			{
				RequestArenaLeaderboard(arenaGrade);
			}

			MakePlayerPanel();
		}
		public void CloseArenaPanel()
		{
			lm.lobbySceneState = LobbySceneState.root;
			SetArenaPanelActive(false);
		}
		void SetArenaPanelActive(bool value)
		{
			if(value)
			{
				canvasGroup.alpha = 1;
				canvasGroup.blocksRaycasts = true;
			}
			else
			{
				canvasGroup.alpha = 0;
				canvasGroup.blocksRaycasts = false;
			}
		}

		/// <summary>
		/// The waiting panel is hidden by the success or fail callback.
		/// </summary>
		void RequestArenaLeaderboard(ArenaGrade arenaGrade)
		{
			waitingPanel.SetActive(true);
			StartCoroutine(SyncManager.Instance.ArenaLeaderboard(arenaGrade));
		}

		/// <summary>
		/// Same as RequestArenaLeaderboard, but it uses the field arenaGrade rather than a
		/// parameter.
		/// </summary>
		void RefreshLeaderboardData()
		{
			waitingPanel.SetActive(true);
			StartCoroutine(SyncManager.Instance.ArenaLeaderboard(arenaGrade));
		}


		/// <summary>
		/// Repeats the tab, title and cache-or-request steps of OpenArenaPanel without touching the
		/// scene state or the player summary.
		/// </summary>
		public void SelectTabButton(ArenaGrade arenaGrade)
		{
			this.arenaGrade = arenaGrade;
			foreach(var arenaGradeTabButton in buttons_arenagrade)
			{
				arenaGradeTabButton.SetTabActive(arenaGradeTabButton.arenaGrade == arenaGrade);
			}

			text_title.text = LanguageManager.Instance.GetTranslate("ui_leaderboard") + " - " + LanguageManager.Instance.GetTranslate(arenaGrade.ToString());
			lc_title.UpdateFontSize();
			lc_title.UpdateFontType();

			if(arenaResponseDictionary.ContainsKey(arenaGrade))
			{
				MakeArenaLeaderboard(arenaResponseDictionary[arenaGrade]);
			}
			else
			{
				RequestArenaLeaderboard(arenaGrade);
			}
		}
		
		void MakeArenaLeaderboard(ArenaLeaderboardResponse arenaLeaderboard)
		{
			// Old rows are removed before new ones are added, so switching tabs never mixes lists.
			DestroyChildGameObject(container_rankerlist);

			if(arenaLeaderboard.Items != null && arenaLeaderboard.Items.Count > 0)
			{
				noRankerPanel.SetActive(false);

				// The rank passed to each row is its position plus one; for example, the first
				// item gets rank 1.
				for(int i = 0; i < arenaLeaderboard.Items.Count; i++)
				{
					Transform listitem = Instantiate(listitem_ranker);
					listitem.SetParent(container_rankerlist);
					// The scale is reset after reparenting so the row does not inherit a scale
					// from the container's transform.
					listitem.localScale = Vector3.one;
					listitem.position = Vector2.zero;

					RankerListItem rankerListItem = listitem.GetComponent<RankerListItem>();
					rankerListItem.Init(this, arenaLeaderboard.Items[i], (i + 1));
				}
			}
			else
			{
				noRankerPanel.SetActive(true);
			}
		}

		public void OnArenaLeaderboardSuccess(APIResponse response)
		{
			// The grade is read from the reply itself, not from the request, so each reply is
			// filed under the grade it reports.
			ArenaLeaderboardResponse arenaLeaderboardResponse = JsonConvert.DeserializeObject<ArenaLeaderboardResponse>(response.record);

			ArenaGrade arenaGrade = (ArenaGrade)Enum.Parse(typeof(ArenaGrade), arenaLeaderboardResponse.ArenaGrade);
			if(!arenaResponseDictionary.ContainsKey(arenaGrade))
			{
				arenaResponseDictionary.Add(arenaGrade, arenaLeaderboardResponse);
			}
			else
			{
				arenaResponseDictionary[arenaGrade] = arenaLeaderboardResponse;
			}

			// A late reply for a tab the player has left is only cached, not drawn.
			if(arenaGrade == this.arenaGrade)
			{
				MakeArenaLeaderboard(arenaLeaderboardResponse);
			}

			// The waiting panel is hidden even when the reply is only cached.
			waitingPanel.SetActive(false);
		}

		public void OnArenaLeaderboardFail(APIResponse response)
		{
			waitingPanel.SetActive(false);
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(response);
		}

		public void OnArenaLeaderboardFail(string message)
		{
			waitingPanel.SetActive(false);
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(message);
		}

		public void OnGetArenaPlayerSuccess(APIResponse response)
		{
			// The processing overlay is hidden on success and on both kinds of failure.
			lum.processingOverUI.HideOverUIPanel(true);

			ArenaPlayerResponse arenaPlayerResponse = JsonConvert.DeserializeObject<ArenaPlayerResponse>(response.record);
			Debug.Log(arenaPlayerResponse.Player.Name);
			panel_arenaplayer.OpenUpgradeUnitPanel(arenaPlayerResponse);
		}

		public void OnGetArenaPlayerFail(APIResponse response)
		{
			lum.processingOverUI.HideOverUIPanel(true);
		}

		public void OnGetArenaPlayerFail(string message)
		{
			lum.processingOverUI.HideOverUIPanel(true);
		}

		public void DestroyChildGameObject(Transform parent)
		{
			// Children are collected into a list first, then each one is destroyed.
			List<GameObject> children = new List<GameObject>();
			foreach (Transform child in parent)
				children.Add(child.gameObject);
			children.ForEach(child => Destroy(child));
		}

		void MakePlayerPanel()
		{
			DDBPlayer ddbPlayer = PlayerManager.Instance.playerData;
			text_playername.text = ddbPlayer.Name;
			text_playerteamrating.text = Stats.GetFormationRatingAlphabet(ddbPlayer.FormationRating);
			// Below level 10, the grade and points show "-" and the grade label is forced to the
			// English font. For example, level 9 shows "-" and level 10 shows the translated
			// grade.
			if(PlayerManager.Instance.playerData.Level >= 10)
			{
				text_playerarenagrade.text = LanguageManager.Instance.GetTranslate(ddbPlayer.ArenaGrade);
				lc_playerarenagrade.UpdateFontSize();
				lc_playerarenagrade.UpdateFontType();
				text_playerarenapoint.text = ddbPlayer.ArenaPoint.ToString();
			}
			else
			{
				text_playerarenagrade.text = "-";
				lc_playerarenagrade.UpdateFontType(LanguageType.english);
				lc_playerarenagrade.UpdateFontSize();
				text_playerarenapoint.text = "-";
			}
		}
	}
}
