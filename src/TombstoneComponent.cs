/*
 * Shows a tombstone where a unit fell and runs an eleven-second countdown on its health UI and in
 * the matching dock list entry. If the countdown ends, the unit's dock entry and player data are
 * switched to the ghost state, and then the tombstone breaks. InitTombstone must run first: it
 * stores the unit id, starts the countdown coroutine and recolours the body for the unit's camp.
 * DestroyTombstone clears the unit id, removes the tombstone from the room and returns the object
 * to the pool. OnDisable stops a countdown that is still running, so a pooled tombstone does not
 * keep counting for its previous unit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using EllaLor;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Color = UnityEngine.Color;
using Mathf = UnityEngine.Mathf;
using Random = UnityEngine.Random;
using Transform = UnityEngine.Transform;
using GameObject = UnityEngine.GameObject;
using Debug = UnityEngine.Debug;

namespace EllaLor
{
    public class TombstoneComponent : ThingComponent
    {
        // props
        #region variables

        private UIManager _uim;
        /// <summary>
        /// Finds the tagged UIManager on first use and caches it. The tag search is repeated on
        /// each access for as long as the cached value is null.
        /// </summary>
        public UIManager uim
        {
            get
            {
                if (_uim == null)
                {
                    _uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>();
                }

                return _uim;
            }
        }

        public Animator animator;

        /// <summary>
        /// Key into the dock panel and the player unit dictionaries. It is cleared on disable and
        /// on destroy.
        /// </summary>
        public string unitId;
        // ============================================================================================
        [Header("Props")]
        public Camp camp;
        public int startingLife;

        public int life;

        public bool dead;

        // ============================================================================================
        [Header("Health UI")]
        public HealthUI healthUI;
        public Transform container_healthui;

        // ============================================================================================
        [Header("Effect")]
        public ParticleSystem smokeEffect;
        public ParticleSystem breakEffect;
        public Vector3 effectOffset;

        // ============================================================================================
        [Header("Render")]
        public Material originalMaterial;
        public Material baseMaterial;
        Renderer[] bodyRenderer;

        /// <summary>
        /// Handle to the running countdown. It is also added to the unit manager's list so that
        /// code outside this class can reach it.
        /// </summary>
        Coroutine countCoroutine;

        // ============================================================================================
        #endregion


        #region methods
        // ============================================ UPDATE =======================================
        public void InitTombstone(UnitManager um, RoomModel roomData, MapNode mapNode, SYNONEX.ObjectProperty thingOp, UnitThinker unitThinker)
        {
            // The base Init has to run first, because it sets the map node and the object property
            // that DestroyTombstone and SetTombstoneColor rely on.
            this.Init(roomData, mapNode, thingOp);

            this.unitId = unitThinker.unitData.unitId;

            this.camp = unitThinker.myCamp;

            // Pooled tombstones keep their health UI between uses, so a reused one only has its
            // tilt reset instead of being rebuilt.
            if (healthUI == null)
            {
                healthUI = MakeHealthUI();
            }
            else
            {
                healthUI.transform.localRotation = Quaternion.Euler(new Vector3(40f, -45f, 0f));
            }

            // A tombstone has no life bar. Only the countdown timer is shown.
            healthUI.SetLifeSliderActive(false);
            healthUI.SetTimerActive(true);

            // The countdown reads unitId and healthUI, so it is started only after both have been
            // set.
            countCoroutine = StartCoroutine(BreakCountCo());
            um.tombstoneCounterList.Add(countCoroutine);
            healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_resurrectme"), -1);

            // Recolouring uses thingId, which the base Init sets.
            SetTombstoneColor(this.camp);

            SoundManager.Instance.Play("tombstone");
        }

        void OnDisable()
        {
            unitId = string.Empty;
            if (countCoroutine != null)
            {
                StopCoroutine(countCoroutine);
            }
        }

        /// <summary>
        /// Counts down once per second and mirrors each value into the dock entry. Trace: the timer
        /// shows 10 at once, then 9 after 1 s, and so on down to 0 after 10 s. The loop still holds
        /// at 0, so after 11 s the count becomes -1, which triggers the ghost switch and ends the
        /// loop. If the dock has no entry for the unit, no waiting happens and the tombstone breaks
        /// in the same frame.
        /// </summary>
        IEnumerator BreakCountCo()
        {
            int remainCount = 10;
            healthUI.UpdateTimerValue(remainCount);

            PlayDockUnitListItem dockUnitListItem = uim.dockPanel.GetDockUnitListItem(unitId);
            if (dockUnitListItem == null)
            {
                Debug.LogError("do something....");
            }
            else
            {
                while (remainCount >= 0)
                {
                    yield return new WaitForSeconds(1f);
                    remainCount--;
                    healthUI.UpdateTimerValue(remainCount);

                    // Runs only once, on the final tick, because -1 is also the value that ends
                    // the loop.
                    if (remainCount == -1)
                    {
                        dockUnitListItem.text_life.text = "Ghost";
                        dockUnitListItem.SetDockUnitListItemStatus(UnitStatus.ghost);

                        // update playerUnitOpDictionary
                        SYNONEX.ObjectProperty unitDataOp = PlayerManager.Instance.playerUnitOpDictionary[unitId];
                        unitDataOp.isRevived = true;


                        // The spell dock is rebuilt only if the unit that just turned into a ghost
                        // is the one the dock panel is currently showing.
                        if (uim.dockPanel.unitId.Equals(unitId))
                        {
                            uim.playSpellDock.MakePlaySpellDock(unitId);
                        }

                        // dockPanel 업데이트
                        uim.dockPanel.SetListItemUp(dockUnitListItem, false);

                        // These lookups assume the wrapper dictionary has an entry for unitId. A
                        // missing key throws.
                        uim.dockPanel.dockUnitWrapperDictionary[unitId].SetSpellActive(false);
                        uim.dockPanel.dockUnitWrapperDictionary[unitId].SetReviveButtonActive(false);
                        uim.dockPanel.dockUnitWrapperDictionary[unitId].SetLabelActive(true);
                    }
                    else
                    {
                        dockUnitListItem.text_life.text = remainCount.ToString();
                    }
                }
            }

            // Reached both when the countdown finishes and when no dock entry exists.
            DestroyTombstone();
        }

        /// <summary>
        /// Can be called from outside before the countdown ends. Clearing unitId first means
        /// OnDisable and any later use will not see the dead unit's id.
        /// </summary>
        public void DestroyTombstone()
        {
            unitId = string.Empty;
            //Make break effect
            if (breakEffect != null)
            {
                ParticleSystem breakEffectParticle = Instantiate(breakEffect, transform.position + effectOffset, Quaternion.Euler(new Vector3(-90f, 0f, 0f)));
                // The particle object is destroyed one second after the effect's main duration, so
                // the burst has time to finish.
                Destroy(breakEffectParticle.gameObject, breakEffect.main.duration + 1f);
            }
            // The object is flagged as destroyed before the room's stand status is recomputed for
            // this node and before the room component drops it.
            thingOp.isDestroyed = true;

            //update roomData standStatus
            sm.currentRoomData.UpdateStandStatus(mapNode);

            //update roomComponent
            RoomComponent roomComponent = this.sm.currentRoomComponent;
            roomComponent.RemoveThingGameObject(mapNode, this);

            // stage에 SetActive false 해서 풀에 되돌림
            ObjectPool.Recycle(this.gameObject);

            // After the tombstone is gone, the play manager re-checks whether every unit is now a
            // ghost.
            PlayManager playManager = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
            if (playManager != null)
            {
                playManager.CheckAllUnitGhost();
            }
        }

        public void MakeSmokeEffect()
        {
            if (smokeEffect != null)
            {
                ParticleSystem smokeEffectParticle = Instantiate(smokeEffect, transform.position + effectOffset, Quaternion.Euler(new Vector3(-90f, 0f, 0f)));
                Destroy(smokeEffectParticle.gameObject, smokeEffect.main.duration + 1f);
            }
        }

        // ========================================================================================================
        // set color
        public bool SetTombstoneColor(Camp camp)
        {
            // Returns true when a cached texture for this thing and camp already existed. It
            // returns false when a new copy had to be made and cached.
            bool isPooled = false;
            Color campColor = RepositoryManager.Instance.GetColor(camp.ToString(), 1f);

            Texture2D copiedTexture;
            // Cache key is thingId plus "_" plus the camp name. All tombstones of the same kind
            // and camp share one texture.
            Texture2D pooledTexture = SpriteManager.Instance.GetTombstoneTexture(this.thingId + "_" + camp.ToString());
            if (pooledTexture != null)
            {
                copiedTexture = pooledTexture;
                isPooled = true;
            }
            else
            {
                // The copy has to be made from a CPU-readable source texture, because
                // CopyTexture2D uses GetPixels.
                copiedTexture = CopyTexture2D((Texture2D)originalMaterial.GetTexture("_MainTex"));
                copiedTexture.name = "copiedtexture_" + this.thingId + "_" + camp.ToString();
                SpriteManager.Instance.AddTombstoneTexture(this.thingId + "_" + camp.ToString(), copiedTexture);
            }

            bodyRenderer = body.GetComponentsInChildren<Renderer>();

            int totalCount = bodyRenderer.Length;
            for (int i = 0; i < totalCount; i++)
            {
                // Renderer.material gives each renderer its own material instance, so the shared
                // texture is assigned per renderer.
                bodyRenderer[i].material.SetTexture("_MainTex", copiedTexture);
            }
            // Only the first renderer's material is recoloured. This requires the body to have at
            // least one renderer. Because the texture is shared, the other renderers show the same
            // recoloured pixels.
            baseMaterial = bodyRenderer[0].material;

            // Darker shade at 80% of the camp colour. For example, a camp colour of (1, 0.5, 0)
            // gives (0.8, 0.4, 0).
            Color colorDark = Color.Lerp(campColor, Color.black, .2f);
            // Magenta marker pixels become the camp colour and cyan marker pixels become the
            // darker shade. The cached texture is changed in place, so when it is reused no
            // markers are left and these passes change nothing.
            SetTextureColorChange(baseMaterial, Color.magenta, campColor);
            SetTextureColorChange(baseMaterial, Color.cyan, colorDark);

            return isPooled;
        }

        /// <summary>
        /// Builds a health UI under container_healthui with a fixed local scale and a tilt of 40°,
        /// -45°. The same tilt is reapplied when an existing UI is reused. The UI is initialised
        /// with startingLife and the camp's "_darken" colour.
        /// </summary>
        public HealthUI MakeHealthUI()
        {
            HealthUI adjustedHealthUI = Instantiate(PrefabManager.Instance.healthUIPrefab);
            adjustedHealthUI.transform.SetParent(this.container_healthui);
            adjustedHealthUI.transform.localScale = new Vector3(30f / 1920f, 1.5f / 96f, 1f / 64f);
            adjustedHealthUI.transform.localRotation = Quaternion.Euler(new Vector3(40f, -45f, 0f));
            adjustedHealthUI.transform.localPosition = Vector3.zero;

            adjustedHealthUI.Init(startingLife, RepositoryManager.Instance.GetColor(camp.ToString() + "_darken", 1f));
            adjustedHealthUI.UpdateHpSlider(life);

            // When life differs from startingLife, the life slider is hidden. InitTombstone hides
            // it in every case anyway.
            if (startingLife != life)
            {
                adjustedHealthUI.SetLifeSliderActive(false);
            }

            return adjustedHealthUI;
        }

        // ========================================================================================================
        public Texture2D CopyTexture2D(Texture2D copiedTexture)
        {
            // Builds a new texture of the same size. It is readable, so SetTextureColorChange can
            // edit it later.
            Texture2D texture = new Texture2D(copiedTexture.width, copiedTexture.height);
            // Point filtering and clamping keep the edges between recoloured and original pixels
            // hard.
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.SetPixels(copiedTexture.GetPixels());
            texture.Apply();

            return texture;
        }

        /// <summary>
        /// Scans every pixel, width × height GetPixel calls, and replaces only those that equal
        /// beforeColor. It then uploads the result with Apply and assigns the texture back to the
        /// material.
        /// </summary>
        public void SetTextureColorChange(Material material, Color beforeColor, Color afterColor)
        {
            Texture2D texture = (Texture2D)material.GetTexture("_MainTex");

            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    Color color = texture.GetPixel(x, y);
                    if (color == beforeColor)
                    {
                        texture.SetPixel(x, y, afterColor);
                    }
                }
            }
            texture.Apply();
            material.SetTexture("_MainTex", texture);
        }

        // ============================================ GET & SET ====================================
        // ============================================================================================
        #endregion
    }
}
