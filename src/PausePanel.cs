/*
 * Pause overlay for the play scene. OpenPausePanel sets the pause state, shows the panel and picks
 * a random tip. Each action button resumes the game before closing, then may reload the stage or
 * return to the lobby. Prev and next cycle through RepositoryManager's tip list with wrap-around,
 * and repeated clicks on the title toggle the debug console.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Consolation;

namespace EllaLor
{
    public class PausePanel : MonoBehaviour
    {
        private PlayManager _pm = null;
        /// <summary>
        /// Counts title clicks for the panel's lifetime; nothing resets it.
        /// </summary>
        public int consoleCounter;
        public PlayManager pm
        {
            get
            {
                if (_pm == null)
                {
                    _pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
                }
                return _pm;
            }
        }

        public CanvasGroup canvasGroup = null;

        public Transform transform_panelbody = null;
        public Button button_prev = null;
        public Button button_next = null;
        public TextMeshProUGUI text_title = null;
        public TextMeshProUGUI text_content = null;
        public LanguageComponent lc_title = null;
        public LanguageComponent lc_content = null;
        public int tipIndex;

        public Button button_restart = null;
        public Button button_resume = null;
        public Button button_giveup = null;
        public Button button_title = null;

        private void Awake()
        {
            button_restart.onClick.AddListener(() =>
            {
                GameManager.Instance.ResumeGame();
                ClosePausePanel();
                pm.LoadCurrentStage();
            });

            button_resume.onClick.AddListener(() =>
            {
                GameManager.Instance.ResumeGame();
                ClosePausePanel();
            });

            button_giveup.onClick.AddListener(() =>
            {
                GameManager.Instance.ResumeGame();
                ClosePausePanel();
                pm.LoadLobbyScene();
            });

            button_prev.onClick.AddListener(() =>
            {
                ShowPrevTip();
            });

            button_next.onClick.AddListener(() =>
            {
                ShowNextTip();
            });

            button_title.onClick.AddListener(() =>
            {
                // Every fifth click toggles the Console on the PlayManager object; e.g. clicks 5
                // and 10 open it and then close it.
                consoleCounter++;
                if(consoleCounter % 5 == 0)
                {
                    Console console = pm.GetComponent<Console>();
                    console.Toggle();
                    Debug.Log("pm.sm.currentRoomId : " + pm.sm.currentRoomId);
                }
            });
        }

        public void OpenPausePanel()
        {
            Debug.Log("PausePanel.OpenPausePanel()");
            pm.playSceneState = PlaySceneState.pause;
            SetPausePanelActive(true);

            // Random.Range with integer bounds excludes the maximum, so the index runs from 0 to
            // count - 1; the tip list must not be empty.
            int tipLength = RepositoryManager.Instance.tipList.Count;
            int ranIndex = Random.Range(0, tipLength);
            tipIndex = ranIndex;
            string tipId = RepositoryManager.Instance.tipList[ranIndex];
            SetTip(tipId);
        }

        /// <summary>
        /// Only returns to the root play state; the button handlers resume the game before calling
        /// this.
        /// </summary>
        public void ClosePausePanel()
        {
            pm.playSceneState = PlaySceneState.root;


            SetPausePanelActive(false);
        }

        private void SetPausePanelActive(bool value)
        {
            if (value)
            {
                canvasGroup.alpha = 1f;
                canvasGroup.blocksRaycasts = true;
            }
            else
            {
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
            }
        }

        private void ShowPrevTip()
        {
            // Stepping back from 0 wraps to the last tip; with 4 tips the order runs 0, 3, 2.
            tipIndex--;
            
            if (tipIndex < 0)
            {
                tipIndex = RepositoryManager.Instance.tipList.Count -1;
            }
            string tipId = RepositoryManager.Instance.tipList[tipIndex];

            SetTip(tipId);
        }

        private void ShowNextTip()
        {
            // Stepping past the last index wraps to 0; e.g. 3 goes to 0 with 4 tips.
            tipIndex++;

            if(tipIndex >= RepositoryManager.Instance.tipList.Count)
            {
                tipIndex = 0;
            }

            string tipId = RepositoryManager.Instance.tipList[tipIndex];

            SetTip(tipId);
        }

        private void SetTip(string tipId)
        {
            // Each tip id names two translation keys, id_title and id_content; fonts are refreshed
            // after the text changes.
            text_title.text = LanguageManager.Instance.GetTranslate(tipId + "_title");
            text_content.text = LanguageManager.Instance.GetTranslate(tipId + "_content");

            lc_title.UpdateFontSize();
            lc_title.UpdateFontType();
            lc_content.UpdateFontSize();
            lc_content.UpdateFontType();
        }
    }

}
