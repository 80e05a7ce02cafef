/*
 * Fills one arena ranking row from a player record and its rank. Its info button fetches that
 * player's arena data, and both buttons are greyed out on the viewer's own row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class RankerListItem : MonoBehaviour
    {
        private ArenaPanel arenaPanel;
        private DDBPlayer arenaPlayer;

        public Button button_info;
        public Button button_battle;

        public Image image_info;
        public Image image_battle;

        public Text text_name;
        public TMPro.TextMeshProUGUI text_level;
        public TMPro.TextMeshProUGUI text_rank;
        public TMPro.TextMeshProUGUI text_arenapoint;
        public TMPro.TextMeshProUGUI text_teamrating;
        public Image image_rankbg;
        
        public Color color_first;
        public Color color_second;
        public Color color_third;
        public Color color_me;
        public Color color_disable;

        public Image image_bg;

        public void Init(ArenaPanel arenaPanel, DDBPlayer ranker, int rank)
        {
            this.arenaPanel = arenaPanel;
            this.arenaPlayer = ranker;

            //Set Contents
            text_name.text = ranker.Name;
            text_rank.text = rank.ToString();
            text_level.text = ranker.Level.ToString();
            text_arenapoint.text = ranker.ArenaPoint;
            text_teamrating.text = Stats.GetFormationRatingAlphabet(ranker.FormationRating);

            // Only ranks 1 to 3 get a colored rank background; any other rank, including 0 or a
            // negative one, hides that image.
            if (rank == 1)
            {
                image_rankbg.color = color_first;
            }
            else if(rank == 2)
            {
                image_rankbg.color = color_second;
            }
            else if(rank == 3)
            {
                image_rankbg.color = color_third;
            }
            else
            {
                image_rankbg.enabled = false;
            }

            //Set Button Event
            button_info.onClick.AddListener(() => 
            {
                // Shows the processing overlay first, then starts the request as a coroutine on
                // this row. It stops if the row's GameObject is deactivated or destroyed before it
                // finishes.
                arenaPanel.lm.lum.processingOverUI.ShowOverUIPanel(true);
                StartCoroutine(SyncManager.Instance.GetArenaPlayer(arenaPlayer.PlayerId));
            });
            button_battle.onClick.AddListener(() =>
            {
            });

            //Myself
            if (ranker.PlayerId.Equals(PlayerManager.Instance.playerData.PlayerId))
            {
                // The viewer's own row is matched by PlayerId. Both buttons stop responding and
                // take the disable color, and the row background takes color_me.
                button_info.interactable = false;
                button_battle.interactable = false;
                image_bg.color = color_me;
                image_info.color = color_disable;
                image_battle.color = color_disable;
            }
        }
    }
}
