/*
 * Drives the overlay panel only through Animator triggers: show and hide use the fade triggers by
 * default, the instant show or hide triggers when useFade is false, and Reset fires reset.
 */
using UnityEngine;
using UnityEngine.UI;


namespace EllaLor
{
    public class OverUIPanel : MonoBehaviour
    {
        public Animator animator;


        public void ShowOverUIPanel(bool useFade = true)
        {
            if (useFade)
            {
                animator.SetTrigger("fadein");
            }
            else
            {
                animator.SetTrigger("show");
            }
        }

        public void HideOverUIPanel(bool useFade = true)
        {
            if (useFade)
            {
                animator.SetTrigger("fadeout");
            }
            else
            {
                animator.SetTrigger("hide");
            }
        }

        public void Reset()
        {
            animator.SetTrigger("reset");
        }
    }
}
