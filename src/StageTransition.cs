/*
 * Plays the fade-in between stages and runs the caller's load callback after callbackDelay
 * seconds, 0.7 by default. Meanwhile the overlay shows an advance or retreat message with its
 * icon, the stage name and a background color picked from the stage theme. CloseStageTransition
 * plays the fade-out; when to call it is left to the caller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{ 

public class StageTransition : MonoBehaviour
{
    public Animator animator;
    System.Action<string, int, StageLoadType> callback;
    public TextMeshProUGUI text_message;
    public LanguageComponent lc_message;
    public TextMeshProUGUI text_title;
    public Image image_transitionbg;
    public Image image_icon;
    public Sprite sprite_shield;
    public Sprite sprite_battle;
    public float callbackDelay = 0.7f;
    
	public void OpenStageTransition(System.Action<string, int, StageLoadType> callback, string campaignId, int stageId, StageLoadType stageLoadType) {
        this.callback = callback;

        // The delay starts in the same frame as the fade-in trigger, so the load begins only after
        // the fade has been running for callbackDelay seconds.
        StartCoroutine(OpenStageTransitionHelper(callbackDelay, callback, campaignId, stageId, stageLoadType));

        animator.SetTrigger("fadein");
            // court and advance share the battle icon and advance text. A load type other than
            // these and retreat keeps whatever text and icon were shown last.
            if(stageLoadType == StageLoadType.court || stageLoadType == StageLoadType.advance)
            {
                text_message.text = LanguageManager.Instance.GetTranslate("ui_advance");
                image_icon.sprite = sprite_battle;
            }
            else if(stageLoadType == StageLoadType.retreat){
                text_message.text = LanguageManager.Instance.GetTranslate("ui_retreat");
                image_icon.sprite = sprite_shield;
            }
            lc_message.UpdateFontSize();
            lc_message.UpdateFontType();
            StageModel sd = RepositoryManager.Instance.GetCampaignStageData(campaignId, stageId);

            // The color key is "bg_" plus the theme name, at full alpha.
            image_transitionbg.color = RepositoryManager.Instance.GetColor("bg_" + sd.theme.ToString(), 1f);
            text_title.text = sd.stageName;
    }
    IEnumerator OpenStageTransitionHelper(float delay, System.Action<string, int, StageLoadType> callback, string campaignId, int stageId, StageLoadType stageLoadType)
        {
            
            yield return new WaitForSeconds(delay);
            if(this.callback != null)
            {
                callback(campaignId, stageId, stageLoadType);
            }

        
    }
    public void CloseStageTransition() {
        animator.SetTrigger("fadeout");
    }


}
}
