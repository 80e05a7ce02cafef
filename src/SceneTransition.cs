/*
 * Starts a fade-in animation and runs the given callback once animationDuration seconds have
 * passed; closing only fires the fade-out trigger and runs no callback.
 */
using System;
using UnityEngine;

namespace EllaLor
{
    public class SceneTransition : MonoBehaviour
    {
        public Animator animator;

        public float animationDuration = 1f;
        Action callback;
        public void OpenSceneTransition(Action callback)
        {
            this.callback = callback;
            Invoke("OpenSceneTransitionHelper", animationDuration);
            animator.SetTrigger("fadein");
        }
        public void OpenSceneTransitionHelper()
        {
            callback();
        }
        public void CloseSceneTransition()
        {
            animator.SetTrigger("fadeout");
        }
    }
}
