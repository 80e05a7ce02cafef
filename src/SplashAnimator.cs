/*
 * Has one method for other code to call: it logs, then loads the scene named "main".
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EllaLor
{
    public class SplashAnimator : MonoBehaviour
    {
        public Animator animator;

        public void LoadMainScene ()
        {
            Debug.Log("SplashAnimator.LoadMainScene()");
            SceneManager.LoadScene("main");
        }
    }
}
