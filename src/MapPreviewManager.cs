/*
 * Drives a room preview screen. The user types a room ID or steps to a neighboring room, the
 * chosen room is built by the StageManager and themed by the toggles, and progress is reported in
 * an on-screen log. Awake starts the game manager's initialization coroutine and wires up the
 * buttons. Every load goes through LoadStage, which records the room ID, places the camera, makes
 * a decoration stage and then applies the theme's sky color, sun settings and room render.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace EllaLor
{
    public class MapPreviewManager : MonoBehaviour
    {
        #region Field

        private StageManager _sm;
        /// <summary>
        /// A value of -1 means no room is loaded yet, which the previous and next buttons check
        /// for; LoadStage replaces it with the loaded ID.
        /// </summary>
        private int roomId = -1;

        #endregion

        #region Properties

        public StageManager sm
        {
            get
            {
                if (_sm == null) _sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
                return _sm;
            }
        }

        [Header("Background")]
        public Renderer backgroundRenderer;
        public Light sun;

        [Header("Camera")]
        public Transform cameraTransform;

        [Header("UI Element")]
        public TMP_InputField input_roomid;
        public Button button_preview;

        public ToggleGroup themeToggle;
        public Toggle toggle_field;
        public Toggle toggle_desert;
        public Toggle toggle_jungle;
        public Toggle toggle_tundra;
        public Toggle toggle_castle;
        public Toggle toggle_volcano;
        public Toggle toggle_indoor;

        public Button button_prevroom;
        public Button button_nextroom;

        [Header("Dev Console")]
        public GameObject panel_console;
        public Button button_consoleclosebutton;
        public Transform container_console;
        public TextMeshProUGUI listitem_consolemessage;
        public ScrollRect scrollrect_console;

        #endregion

        #region Unity Method

        private void Awake()
        {
            // The coroutine runs until its first yield and then Awake continues, so the listeners
            // below are attached before initialization is known to be finished.
            StartCoroutine(Init());

            button_preview.onClick.AddListener(() =>
            {
                // Only an empty field is caught here; int.Parse throws a FormatException for text
                // that is not a whole number, such as "abc".
                if (input_roomid.text.Equals(string.Empty))
                {
                    LogError("insert room id");
                    return;
                }

                // This local variable shadows the roomId field; the field changes only when
                // LoadStage runs.
                int roomId = int.Parse(input_roomid.text);
                // The room is looked up first so that a missing ID is logged instead of being
                // passed to LoadStage.
                RoomModel roomData = RepositoryManager.Instance.GetRoom(roomId);
                if(roomData == null)
                {
                    LogError("room data no exsist : " + roomId);
                    return;
                }

                LoadStage(roomId);
            });

            button_prevroom.onClick.AddListener(() =>
            {
                // Stepping back from room 5 checks that room 4 exists, writes 4 into the input
                // field and loads it, so the field matches the loaded room.
                if(roomId != -1)
                {
                    RoomModel roomData = RepositoryManager.Instance.GetRoom(roomId - 1);
                    if (roomData == null)
                    {
                        LogError("room data no exsist : " + (roomId - 1));
                        return;
                    }
                    input_roomid.text = (roomId - 1).ToString();
                    LoadStage(roomId - 1);
                }
                else
                {
                    LogError("room id is not inserted");
                }
            });

            button_nextroom.onClick.AddListener(() =>
            {
                // This mirrors the previous-room button, using roomId + 1 instead.
                if(roomId != -1)
                {
                    RoomModel roomData = RepositoryManager.Instance.GetRoom(roomId + 1);
                    if (roomData == null)
                    {
                        LogError("room data no exsist : " + (roomId + 1));
                        return;
                    }
                    input_roomid.text = (roomId + 1).ToString();
                    LoadStage(roomId + 1);
                }
                else
                {
                    LogError("room id is not inserted");
                }
            });

            // Closing only hides the console panel; the logged messages stay in the container.
            button_consoleclosebutton.onClick.AddListener(() => panel_console.SetActive(false));
        }

        #endregion

        #region Encapsulation Method

        /// <summary>
        /// Yielding a started coroutine waits for it, so this finishes only when
        /// GameManager.Instance.Init has finished.
        /// </summary>
        public IEnumerator Init()
        {
            yield return StartCoroutine(GameManager.Instance.Init());
        }

        public void LoadStage(int roomId)
        {
            Log("make room : " + roomId);
            // The stage ID is fixed at 1, so every preview uses the same decoration stage data and
            // only the room changes.
            int stageId = 1;
            StageModel stageData = RepositoryManager.Instance.GetDecorationStageData(stageId);
            RoomModel roomData = RepositoryManager.Instance.GetRoom(roomId);

            // The ID is stored before building, so the previous and next buttons step from this
            // room.
            this.roomId = roomId;

            SetCameraPosition(roomData);
            sm.MakeStage(StageType.decoration, stageId, roomId, false);
                        
            // Starts from the stage's own theme. The first toggle that is on, checked in this
            // order, overrides it and is written back into stageData.theme so the render call
            // below sees the same theme.
            ThemeInfo themeInfo = RepositoryManager.Instance.GetThemeInfo(stageData.theme);
            if (toggle_field.isOn)
            {
                themeInfo = RepositoryManager.Instance.GetThemeInfo(StageTheme.field);
                stageData.theme = StageTheme.field;
            }
            else if (toggle_desert.isOn)
            {
                themeInfo = RepositoryManager.Instance.GetThemeInfo(StageTheme.desert);
                stageData.theme = StageTheme.desert;
            }
            else if (toggle_jungle.isOn)
            {
                themeInfo = RepositoryManager.Instance.GetThemeInfo(StageTheme.jungle);
                stageData.theme = StageTheme.jungle;
            }
            else if (toggle_tundra.isOn)
            {
                themeInfo = RepositoryManager.Instance.GetThemeInfo(StageTheme.tundra);
                stageData.theme = StageTheme.tundra;
            }
            else if (toggle_castle.isOn)
            {
                themeInfo = RepositoryManager.Instance.GetThemeInfo(StageTheme.castle);
                stageData.theme = StageTheme.castle;
            }
            else if (toggle_volcano.isOn)
            {
                themeInfo = RepositoryManager.Instance.GetThemeInfo(StageTheme.volcano);
                stageData.theme = StageTheme.volcano;
            }
            else if (toggle_indoor.isOn)
            {
                themeInfo = RepositoryManager.Instance.GetThemeInfo(StageTheme.indoor);
                stageData.theme = StageTheme.indoor;
            }
            SetBackgroundColor(themeInfo.skyColor);
            SetSunRotation(themeInfo.intensity, themeInfo.sunRotation);
            // The room passed to the render is sm.currentRoomData, not the local roomData fetched
            // above.
            sm.ProcessRoomRender(stageData, sm.currentRoomData);
        }

        private void SetCameraPosition(RoomModel roomData)
        {
            // Centers the camera over the room at height 0; a 20 by 10 room puts it at (10, 0, 5).
            cameraTransform.position = new Vector3(roomData.w / 2f, 0f, roomData.h / 2f);
        }

        public void SetBackgroundColor(Color color)
        {
            // Renderer.material gives this renderer its own material instance on first access, so
            // the color change does not alter the shared material asset.
            backgroundRenderer.material.color = color;
        }

        public void SetSunRotation(float intensity, Quaternion sunRotation)
        {
            sun.intensity = intensity;
            sun.transform.rotation = sunRotation;
        }

        #endregion

        #region Log Method

        public void Log(string message)
        {
            AddConsoleMessage(message, Color.white);
        }

        public void LogError(string message)
        {
            AddConsoleMessage(message, Color.red);
        }

        public void AddConsoleMessage(string message, Color color)
        {
            // Each message is a new copy of the template text object.
            TextMeshProUGUI item = Instantiate(listitem_consolemessage);
            item.text = message;
            item.color = color;
            // SetParent keeps the world transform by default, so the scale and local position are
            // reset afterwards to fit the container.
            item.transform.SetParent(container_console);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector2.zero;

            // A value of 0 is the bottom of the scroll range, so the view moves to the newest
            // message.
            scrollrect_console.verticalNormalizedPosition = 0f;
        }   

        #endregion
    }
}
