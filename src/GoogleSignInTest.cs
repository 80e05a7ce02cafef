/*
 * Wires two buttons to Google Sign-In: the sign-in button starts an asynchronous sign-in and
 * passes the finished task to GGLoginHandleResult, and the sign-out button calls SignOut. Start
 * installs a configuration that asks for an ID token and the email, with game sign-in turned off.
 * Awake runs before Start, so the listeners are in place before that configuration is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace EllaLor
{
    public class GoogleSignInTest : MonoBehaviour
    {
        static UnityAction un;

        public GoogleSignInConfiguration configuration;

        private string webClientId = "YOUR_WEB_CLIENT_ID.apps.googleusercontent.com";

        public Button button_googlesignin;
        public Button button_googlesignout;

        void Awake()
        {
            button_googlesignin.onClick.AddListener(() =>
            {
                // ContinueWith without a scheduler runs the handler on the current task scheduler,
                // which is not tied to Unity's main thread; the handler is called for faulted,
                // canceled and successful tasks alike.
                GoogleSignIn.DefaultInstance.SignIn().ContinueWith(GGLoginHandleResult);
            });

            button_googlesignout.onClick.AddListener(() =>
            {
                GoogleSignIn.DefaultInstance.SignOut();
            });
        }

        void Start()
        {
            configuration = new GoogleSignInConfiguration 
            {
                WebClientId = webClientId,
                RequestIdToken = true,
                RequestEmail = true,
                UseGameSignIn =false
            };
            GoogleSignIn.Configuration = configuration;
        }

        internal void GGLoginHandleResult(Task<GoogleSignInUser> task)
        {
            Debug.Log("GGLoginHandleResult()");
            if (task.IsFaulted)
            {
                // Only the first inner exception is read, cast to SignInException so its status
                // can be logged; a faulted task with no inner exceptions logs the aggregate
                // instead.
                using (IEnumerator<System.Exception> enumerator =
                        task.Exception.InnerExceptions.GetEnumerator())
                {
                    if (enumerator.MoveNext())
                    {
                        GoogleSignIn.SignInException error =
                                (GoogleSignIn.SignInException)enumerator.Current;
                        Debug.Log("Got Error: " + error.Status + "|" + error.Message + "|" + error.ToString());
                    }
                    else
                    {
                        Debug.Log("Got Unexpected Exception?!?" + task.Exception);
                    }
                }
            }
            else if (task.IsCanceled)
            {
                Debug.Log("Canceled");
            }
            else
            {
                // On success, the ID token, user id and email are passed on; the token is never
                // logged, only whether it arrived.
                GoogleLoggedInHandler(task.Result.IdToken, task.Result.UserId, task.Result.Email);
            }
        }

        void GoogleLoggedInHandler(string token, string id, string socialName)
        {
            UnityEngine.Debug.Log("GG user logged in!!!");
            UnityEngine.Debug.Log("token : " + (string.IsNullOrEmpty(token) ? "none" : "received"));
            UnityEngine.Debug.Log("id : " + id);
            UnityEngine.Debug.Log("socialName : " + socialName);
        }
    }
}
