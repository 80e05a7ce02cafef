/*
 * Sets up a tower on a room node from its model data, its object property and its upgrade level.
 * It tracks the tower's life, writes each change back to the object property, and shows the damage
 * on a camp-coloured health UI. SetTowerColor copies the tower's texture, or reuses a cached copy,
 * and recolours the marker pixels for the camp. Its first renderer material becomes the base
 * material, which a short damage flash swaps out and then restores. OnDisable also restores that
 * material, so a pooled tower does not come back mid-flash.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EllaLor;
using TMPro;
using UnityEngine.UI;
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


    public class TowerComponent : Entity
    {
        // props
        #region variables

        private UIManager _uim;
        /// <summary>
        /// Finds the tagged UIManager once and caches it. While the cache is null, the tag search
        /// runs again on each access.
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

        // ============================================================================================
        // idx
        public string towerId;
        public TowerModel towerData;

        // ============================================================================================
        // prop
        public TowerType towerType;
        /// <summary>
        /// Shared object property. TakeDamage writes the current life back into it.
        /// </summary>
        public SYNONEX.ObjectProperty towerOp;

        // ============================================================================================
        // basic props
        [Header("Props")]
        public Camp camp;
        public int startingLife;

        public int life;

        public bool dead;

        public int attack;
        public int magic;

        public int rate_attack;
        public int rate_magic;
        // ============================================================================================
        // healthui
        [Header("Health UI")]
        public HealthUI healthUI;
        public Transform container_healthui;

        // ============================================================================================
        // Color
        [Header("Render")]
        public Material originalMaterial;
        public Material baseMaterial;
        Renderer[] bodyRenderer;

        /// <summary>
        /// Material shown for the 0.05 s damage flash.
        /// </summary>
        public Material damagedMaterial;
        // ============================================================================================
        #endregion

        private void OnDisable()
        {
            // Unity stops coroutines when an object is disabled, so a flash that was cut short is
            // undone here.
            SetOriginalMaterial();
        }

        #region methods
        // ============================================ UPDATE =======================================
        public void InitTower(RoomModel roomData, TowerModel towerData, MapNode mapNode, SYNONEX.ObjectProperty towerOp)
        {
           
            // The base Init gets only the direction from the object property.
            this.Init(roomData, mapNode, towerOp.direction);

            this.dead = false;

            this.towerData = towerData;

            this.towerOp = towerOp;

            this.towerId = towerOp.objectId;

            // System.Enum.Parse throws if objectType or camp is not an exact member name of the
            // enum.
            this.towerType = (TowerType)System.Enum.Parse(typeof(TowerType), towerOp.objectType);

            this.camp = (Camp)System.Enum.Parse(typeof(Camp), towerOp.camp);
            //set color and texture
            SetTowerColor(camp);
            //get upgrade level
            TowerUpgrade towerUpgrade = RepositoryManager.Instance.GetTowerUpgrade(towerData.towerType, towerOp.level);

            //state
            startingLife = towerData.life + towerUpgrade.life;
            this.life = startingLife;
            this.attack = towerData.attack + towerUpgrade.attack;
            this.magic = towerData.attack + towerUpgrade.attack;

            // rate
            this.rate_attack = this.attack;
            this.rate_magic = this.attack;
            

            // healthUI
            if (healthUI == null)
            {
                healthUI = MakeHealthUI(camp);
            }
            else
            {
                healthUI.transform.localRotation = Quaternion.Euler(new Vector3(40f, -45f, 0f));
            }

            // Unlike tombstones, towers always show the life slider. It is filled with the full
            // starting life.
            healthUI.SetLifeSliderActive(true);
            healthUI.UpdateHpSlider(this.life);
            // camp_a towers get the red heart colour and every other camp gets the blue one.
            if(camp == Camp.camp_a)
            {
                healthUI.SetHeartColor(RepositoryManager.Instance.GetColor("heart_red", 1f));
            }
            else
            {
                healthUI.SetHeartColor(RepositoryManager.Instance.GetColor("heart_blue", 1f));
            }
        }

        // ============================================================================================
        public void TakeDamage(int damage, UnitThinker from)
        {

            // Trace: with life 5 and damage 8, life drops to -3 and is then clamped to 0, while
            // the HUD still shows "-8".
            this.life -= damage;

            uim.MakeCanvasMessageHud(this.transform, "-" + damage.ToString(), new Vector3(0f, 1.5f, 0f), Color.red, Color.white);

            if (this.life < 0)
            {
                this.life = 0;
            }

            // The clamped life is written back to the object property, so the room data follows
            // the tower's state.
            towerOp.life = life;

            DamageEffect();

            // Makes sure a health UI exists before it is updated.
            if (healthUI == null)
            {
                healthUI = MakeHealthUI(camp);
            }

            healthUI.SetLifeSliderActive(true);
            healthUI.UpdateHpSlider(this.life);
        }

        public void DamageEffect()
        {
            StartCoroutine(DamageEffectCo());
        }

        /// <summary>
        /// Flashes the damage material for 0.05 seconds, then puts the base material back.
        /// </summary>
        IEnumerator DamageEffectCo()
        {
            SetDamageMaterial();
            yield return new WaitForSeconds(0.05f);
            SetOriginalMaterial();
        }

        /// <summary>
        /// Both swap loops need bodyRenderer, which only SetTowerColor fills. Null entries are
        /// skipped.
        /// </summary>
        void SetDamageMaterial()
        {
            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                if (bodyRenderer[i] != null) bodyRenderer[i].material = damagedMaterial;
            }
        }

        void SetOriginalMaterial()
        {
            for (int i = 0; i < bodyRenderer.Length; i++)
            {
                if (bodyRenderer[i] != null) bodyRenderer[i].material = baseMaterial;
            }
        }

        // ========================================================================================================
        public bool SetTowerColor(Camp camp)
        {
            // Returns true if a cached texture for this tower id and camp was reused, and false if
            // a new one was copied and cached.
            Color campColor = RepositoryManager.Instance.GetColor(camp.ToString(), 1f);
            bool isPooled = false;

            Texture2D copiedTexture;
            // The cache is keyed by the tower model's id plus the camp name, so all towers of one
            // type and camp share one texture.
            Texture2D pooledTexture = SpriteManager.Instance.GetTowerTexture(towerData.towerId + "_" + camp.ToString());
            if (pooledTexture != null)
            {
                copiedTexture = pooledTexture;
                isPooled = true;
            }
            else
            {
                // The original material's texture must be CPU-readable for the copy.
                copiedTexture = CopyTexture2D((Texture2D)originalMaterial.GetTexture("_MainTex"));
                copiedTexture.name = "copiedtexture_" + this.towerData.towerId + "_" + camp.ToString();
                SpriteManager.Instance.AddTowerTexture(towerData.towerId + "_" + camp.ToString(), copiedTexture);
            }

            bodyRenderer = body.GetComponentsInChildren<Renderer>();

            int totalCount = bodyRenderer.Length;
            for (int i = 0; i < totalCount; i++)
            {
                bodyRenderer[i].material.SetTexture("_MainTex", copiedTexture);
            }
            // This instance becomes the base material that SetOriginalMaterial restores. At least
            // one renderer must exist.
            baseMaterial = bodyRenderer[0].material;

            // The darker shade is 80% of the camp colour. The cached texture is recoloured in
            // place, so reusing it finds no magenta or cyan pixels left.
            Color colorDark = Color.Lerp(campColor, Color.black, .2f);
            SetTextureColorChange(baseMaterial, Color.magenta, campColor);
            SetTextureColorChange(baseMaterial, Color.cyan, colorDark);

            return isPooled;
        }

        /// <summary>
        /// Makes the health UI under container_healthui with a fixed scale and tilt. It is
        /// initialised with startingLife and the camp's "_darken" colour, so it should run after
        /// startingLife is known.
        /// </summary>
        public HealthUI MakeHealthUI(Camp camp)
        {
            HealthUI healthUI = Instantiate(PrefabManager.Instance.healthUIPrefab);
            healthUI.transform.SetParent(this.container_healthui);
            healthUI.transform.localScale = new Vector3(30f / 1920f, 1.5f / 96f, 1f / 64f);
            healthUI.transform.localRotation = Quaternion.Euler(new Vector3(40f, -45f, 0f));
            healthUI.transform.localPosition = Vector3.zero;

            healthUI.Init(startingLife, RepositoryManager.Instance.GetColor(camp.ToString() + "_darken", 1f));
            healthUI.UpdateHpSlider(this.life);

            // When life differs from startingLife, the life slider is hidden. Both callers set it
            // active again right afterwards.
            if (startingLife != life)
            {
                healthUI.SetLifeSliderActive(false);
            }

            return healthUI;
        }

        // ========================================================================================================
        public Texture2D CopyTexture2D(Texture2D copiedTexture)
        {
            // New readable texture of the same size, holding a pixel copy of the source.
            Texture2D texture = new Texture2D(copiedTexture.width, copiedTexture.height);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.SetPixels(copiedTexture.GetPixels());
            texture.Apply();

            return texture;
        }

        /// <summary>
        /// Replaces only pixels that equal beforeColor, looping over every row and column. It then
        /// applies the change and assigns the texture back to the material.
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
