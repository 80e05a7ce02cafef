/*
 * Keeps one ad manager alive across scene loads and wraps Unity Ads: Init starts the service with
 * the Android game id when the platform is supported, after which ShowAd and IsAdvertisementReady
 * check and show placements. Awake and the Instance getter share the static _instance, so the
 * first object registered survives and later copies are destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

namespace EllaLor
{
    public class AdManager : MonoBehaviour
    {
        private static AdManager _instance;

        public static AdManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Covers access before any Awake has run, and makes the found object
                    // persistent too.
                    _instance = FindObjectOfType<AdManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }
        
        [SerializeField] public string androidGameId;
        public string iOSGameId;
        public string gameId;

        public bool enableTestMode = true;

        private void Awake()
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(this.gameObject);
            }
        }

        public void Init()
        {
            Debug.Log("AdManager.Init()");
            gameId = androidGameId;
            
            Debug.Log("Advertisement Manager Init");
            if (Advertisement.isSupported)
            {
                Advertisement.Initialize(gameId, enableTestMode);
            }
        }

        public void ShowAd(ShowOptions showOptions, string zone="rewardedVideo")
        {
            if (string.Equals(zone, string.Empty))
            {
                zone = null;
            }

            // When the placement isn't ready, the call does nothing and reports nothing to the
            // caller.
            if (Advertisement.IsReady(zone))
            {
                Advertisement.Show(zone, showOptions);
            }
        }

        /// <summary>
        /// Pauses game time while an ad plays: it saves the time scale, waits one frame before
        /// polling isShowing, checks every frame until the ad ends, then restores the saved scale.
        /// </summary>
        IEnumerator WaitForAd()
        {
            float currentTimeScale = Time.timeScale;
            Time.timeScale = 0;

            yield return null;

            while (Advertisement.isShowing)
            {
                yield return null;
            }

            Time.timeScale = currentTimeScale;
        }

        public bool IsAdvertisementReady(string zone)
        {
            Debug.Log($"AdsManager.IsAdvertisementReady({zone})");
            return Advertisement.IsReady(zone);
        }
    }
}
