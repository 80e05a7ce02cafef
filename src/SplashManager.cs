/*
 * Any left mouse press fires the animator's "skip" trigger. A separate method loads the
 * GoogleSignInSample scene on request.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EllaLor
{
    public class SplashManager : MonoBehaviour
    {
        public SplashAnimator splashAnimator;

        void Update ()
        {
            if (Input.GetMouseButtonDown(0))
            {
                splashAnimator.animator.SetTrigger("skip");
            }
        }

        public void OpenGoogleSignInSampleScene ()
        {
            SceneManager.LoadScene("GoogleSignInSample");
        }
    }
}
