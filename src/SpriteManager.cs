/*
 * Builds and caches the sprites and textures for unit portraits, items, towers and other game art,
 * through one MonoBehaviour that persists across scenes and is reached via Instance. Seven keyed
 * caches each pair a dictionary used for lookup with a list holding the same entries in insertion
 * order; each Add refuses a key already present, and each Get returns null for an unknown key.
 * Init loads every sprite sheet named in a fixed table from Resources into static arrays, and
 * GetSprite then finds a sprite by its name. GetPortrait draws a unit portrait on the CPU by
 * copying a body texture, swapping marker colors for palette colors and pasting cloth, hair and
 * mustache overlays, then caches it when a unit id is given.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace EllaLor
{
    public class SpriteManager : MonoBehaviour
    {
        /// <summary>
        /// Backing field for Instance. It is set by the first Awake or by the lazy lookup in the
        /// getter.
        /// </summary>
        private static SpriteManager _instance;

        /// <summary>
        /// When true, GetSprite logs every requested sprite name, which shows the name behind a
        /// failed lookup.
        /// </summary>
        public bool showSpriteName;

        /// <summary>
        /// Base portrait images, one per handled unit type. GetPortrait copies them and never
        /// writes to these assets. Their pixels must be readable because CopyTexture2D reads them
        /// with GetPixel.
        /// </summary>
        public Texture2D portraitHumanBodyTexture;
        public Texture2D portraitSkeletonBodyTexture;
        public Texture2D portraitGoblinBodyTexture;
        public Texture2D portraitGiantBodyTexture;

        /// <summary>
        /// Overlay images indexed by the style numbers in HumanUnitStyle (clothStyle, hairStyle,
        /// mustacheStyle). A style number outside the array length throws when indexed.
        /// </summary>
        public Texture2D[] portraitClothTexture;
        public Texture2D[] portraitHairTexture;
        public Texture2D[] portraitMustacheTexture;

        /// <summary>
        /// Unity does not serialize Dictionary fields, so each cache keeps a parallel list that
        /// shows its entries in the Inspector. Lookups use the dictionary. The Add methods append
        /// to both together, and nothing else in this class writes to them.
        /// </summary>
        [Header("Unit Portrait cache")]
        public List<Sprite> unitPortraitList = new List<Sprite>();
        public Dictionary<string, Sprite> unitPortraitDictionary = new Dictionary<string, Sprite>();

        [Header("Unit Texture cache")]
        public List<Texture2D> unitTextureList = new List<Texture2D>();
        public Dictionary<string, Texture2D> unitTextureDictionary = new Dictionary<string, Texture2D>();

        [Header("Item Texture cache")]
        public List<Texture2D> itemTextureList = new List<Texture2D>();
        public Dictionary<string, Texture2D> itemTextureDictionary = new Dictionary<string, Texture2D>();

        [Header("Tower Texture cache")]
        public List<Texture2D> towerTextureList = new List<Texture2D>();
        public Dictionary<string, Texture2D> towerTextureDictionary = new Dictionary<string, Texture2D>();

        [Header("Hair Texture cache")]
        public List<Texture2D> hairTextureList = new List<Texture2D>();
        public Dictionary<string, Texture2D> hairTextureDictionary = new Dictionary<string, Texture2D>();

        [Header("Mustache Texture cache")]
        public List<Texture2D> mustacheTextureList = new List<Texture2D>();
        public Dictionary<string, Texture2D> mustacheTextureDictionary = new Dictionary<string, Texture2D>();

        [Header("Tombstone Texture cache")]
        public List<Texture2D> tombstoneTextureList = new List<Texture2D>();
        public Dictionary<string, Texture2D> tombstoneTextureDictionary = new Dictionary<string, Texture2D>();

        #region 정적 인스턴스 접근 프로퍼티
        /// <summary>
        /// Returns the scene's SpriteManager. If Awake has not yet set the field, it searches the
        /// scene for one on first access and marks its GameObject to survive scene loads.
        /// </summary>
        public static SpriteManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<SpriteManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Keeps a single instance across scenes. The first one to wake becomes the shared instance
        /// and survives loads, and any later copy, such as one in a reloaded scene, destroys its
        /// own GameObject.
        /// </summary>
        private void Awake()
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(gameObject);
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }

        #region Unit Portrait Cache

        /// <summary>
        /// Stores a portrait under unitId only if none is stored yet. A duplicate key keeps the
        /// first sprite and only logs, so a rebuilt portrait for the same id never enters the
        /// cache, though the caller still gets it. Every Add method below follows the same rule for
        /// its own dictionary and list.
        /// </summary>
        public void AddUnitPortrait(string unitId, Sprite texture)
        {
            if (unitPortraitDictionary.ContainsKey(unitId) == false)
            {
                unitPortraitDictionary.Add(unitId, texture);
                unitPortraitList.Add(texture);
            }
            else
            {
                Debug.Log("unitPortraitDictionary already have texture for " + unitId);
                Debug.Log("fix logical error");
            }
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown id, and GetPortrait uses that null to
        /// decide whether to build a new portrait. The other Get methods behave the same way.
        /// </summary>
        public Sprite GetUnitPortrait(string unitId)
        {
            if (unitPortraitDictionary.ContainsKey(unitId) == false)
            {
                return null;
            }

            return unitPortraitDictionary[unitId];
        }

        #endregion

        #region Unit Texture Cache

        public void AddUnitTexture(string unitId, Texture2D texture)
        {
            if (unitTextureDictionary.ContainsKey(unitId) == false)
            {
                unitTextureDictionary.Add(unitId, texture);
                unitTextureList.Add(texture);
            }
            else
            {
                Debug.Log("unitTextureDictionary already have texture for " + unitId);
                Debug.Log("fix logical error");
            }
        }

        public Texture2D GetUnitTexture(string unitId)
        {
            if (unitTextureDictionary.ContainsKey(unitId) == false)
            {
                return null;
            }

            return unitTextureDictionary[unitId];
        }

        #endregion

        #region Item Texture Cache

        public void AddItemTexture(string itemId, Texture2D texture)
        {
            if (itemTextureDictionary.ContainsKey(itemId) == false)
            {
                itemTextureDictionary.Add(itemId, texture);
                itemTextureList.Add(texture);
            }
            else
            {
                Debug.Log("itemTextureDictionary already have texture for " + itemId);
                Debug.Log("fix logical error");
            }

        }

        public Texture2D GetItemTexture(string itemId)
        {
            if (itemTextureDictionary.ContainsKey(itemId) == false)
            {
                return null;
            }

            return itemTextureDictionary[itemId];
        }

        #endregion

        #region Tower Texture Cache

        public void AddTowerTexture(string towerId, Texture2D texture)
        {
            if (towerTextureDictionary.ContainsKey(towerId) == false)
            {
                towerTextureDictionary.Add(towerId, texture);
                towerTextureList.Add(texture);
            }
            else
            {
                Debug.Log("towerTextureDictionary already have texture for " + towerId);
                Debug.Log("fix logical error");
            }

        }

        public Texture2D GetTowerTexture(string towerId)
        {
            if (towerTextureDictionary.ContainsKey(towerId) == false)
            {
                return null;
            }

            return towerTextureDictionary[towerId];
        }

        #endregion

        #region Hair Texture Cache

        public void AddHairTexture(string hairId, Texture2D texture)
        {
            if (hairTextureDictionary.ContainsKey(hairId) == false)
            {
                hairTextureDictionary.Add(hairId, texture);
                hairTextureList.Add(texture);
            }
            else
            {
                Debug.Log("hairTextureDictionary already have texture for " + hairId);
                Debug.Log("fix logical error");
            }

        }

        public Texture2D GetHairTexture(string hairId)
        {
            if (hairTextureDictionary.ContainsKey(hairId) == false)
            {
                return null;
            }

            return hairTextureDictionary[hairId];
        }

        #endregion

        #region Mustache Texture Cache

        public void AddMustacheTexture(string mustacheId, Texture2D texture)
        {
            if (mustacheTextureDictionary.ContainsKey(mustacheId) == false)
            {
                mustacheTextureDictionary.Add(mustacheId, texture);
                mustacheTextureList.Add(texture);
            }
            else
            {
                Debug.Log("mustacheTextureDictionary already have texture for " + mustacheId);
                Debug.Log("fix logical error");
            }
        }

        public Texture2D GetMustacheTexture(string mustacheId)
        {
            if (mustacheTextureDictionary.ContainsKey(mustacheId) == false)
            {
                return null;
            }

            return mustacheTextureDictionary[mustacheId];
        }

        #endregion

        #region Tombstone Texture Cache

        public void AddTombstoneTexture(string tombstoneId, Texture2D texture)
        {
            if (tombstoneTextureDictionary.ContainsKey(tombstoneId) == false)
            {
                tombstoneTextureDictionary.Add(tombstoneId, texture);
                tombstoneTextureList.Add(texture);
            }
            else
            {
                Debug.Log("tombstoneTextureDictionary already have texture for " + tombstoneId);
                Debug.Log("fix logical error");
            }
        }

        public Texture2D GetTombstoneTexture(string tombstoneId)
        {
            if (tombstoneTextureDictionary.ContainsKey(tombstoneId) == false)
            {
                return null;
            }

            return tombstoneTextureDictionary[tombstoneId];
        }
        #endregion

        #region 스프라이트

        /// <summary>
        /// Static, so loaded sheets are shared by every instance and outlive duplicates destroyed
        /// in Awake. It is keyed by sheet name, and each value holds all sprites loaded from
        /// Resources/texture/&lt;sheet name&gt;.
        /// </summary>
        private static Dictionary<String, Sprite[]> _sprites = new Dictionary<String, Sprite[]>();
        /// <summary>
        /// Parallel to _sprites: for each sheet, entry i is the name of sprite i, so a name's index
        /// here selects the sprite in _sprites.
        /// </summary>
        private static Dictionary<String, String[]> _names = new Dictionary<String, String[]>();
        private static List<String> _textureMap = new List<String>(); // 텍스쳐 리소스 리스트 실제 텍스쳐와 내용 싱크 필요

        /// <summary>
        /// Must run before any GetSprite call, since GetSprite reads the static tables filled here.
        /// Sheets are registered in the order they are added to _textureMap.
        /// </summary>
        public void Init()
        {
            Debug.Log("Sprite Manager Init");
            _textureMap.Add("unitclass");
            _textureMap.Add("spell");
            _textureMap.Add("spell2");

            // item cache
            _textureMap.Add("weapon");
            _textureMap.Add("sword");
            _textureMap.Add("spear");
            _textureMap.Add("polearm");
            _textureMap.Add("staff");
            _textureMap.Add("bow");
            _textureMap.Add("crossbow");
            _textureMap.Add("mace");
            _textureMap.Add("battleaxe");
            _textureMap.Add("pickaxe");
            _textureMap.Add("axe");
            _textureMap.Add("tool");
            _textureMap.Add("bodyarmor");
            _textureMap.Add("shield");
            _textureMap.Add("helm");
            _textureMap.Add("accessory");
            _textureMap.Add("ring");
            _textureMap.Add("amulet");
            _textureMap.Add("consumable");
            _textureMap.Add("book");
            _textureMap.Add("scroll");
            _textureMap.Add("material");
            _textureMap.Add("itemmask");

            // unit cache
            _textureMap.Add("unittype");
            _textureMap.Add("unitprop");
            _textureMap.Add("shopitem");
            _textureMap.Add("buff");


            _textureMap.Add("rebirthicon");
            _textureMap.Add("campaign");
            _textureMap.Add("campaignhd");
            _textureMap.Add("chest");
            _textureMap.Add("smallicon");
            _textureMap.Add("legendunit");
            _textureMap.Add("legendunit2");

            // RegisterSprite skips loading a sheet that is already present, so a sheet listed
            // twice is loaded only once.
            foreach (String textureName in _textureMap) {
                RegisterSprite(textureName);
            }
        }

        // 스프라이트 이름을 이름 테이블에 등록합니다.
        private void RegisterSprite(String textureName)
        {
            // Resources.LoadAll returns an empty array when nothing exists at the path. The sheet
            // is then registered with no sprites, and any GetSprite on it throws.
            if (!_sprites.ContainsKey(textureName))
            {
                _sprites.Add(textureName, Resources.LoadAll<Sprite>("texture/" + textureName));
            }

            if (!_names.ContainsKey(textureName))
            {
                // The name array is sized from the loaded sprites, so its indexes line up one to
                // one with the sprite array.
                _names.Add(textureName, new string[_sprites[textureName].Length]);
            }

            // Names are copied on every call, refreshing the array even when both keys already
            // existed.
            for (int i = 0; i < _sprites[textureName].Length; i++) {
                _names[textureName][i] = _sprites[textureName][i].name;
            }
        }

        // 단일 스프라이트 호출
        public Sprite GetSprite(String spriteName)
        {
            if (showSpriteName) {
                Debug.Log(spriteName);
            }
            // The sheet key is the text before the first underscore, so a sprite name must begin
            // with its sheet name. For example, "sword_3" selects the "sword" sheet, and then the
            // full "sword_3" is searched for among that sheet's names.
            String[] ns = spriteName.Split('_');
            // A sheet key not registered by Init throws KeyNotFoundException. A name missing from
            // the sheet makes Array.IndexOf return -1, and the array access then throws
            // IndexOutOfRangeException.
            return _sprites[ns[0]][Array.IndexOf(_names[ns[0]], spriteName)];
        }
        #endregion

        /// <summary>
        /// Returns the cached portrait for the unit when one exists; otherwise it builds one and
        /// caches it under unitData.unitId. Once cached, later calls return the stored sprite
        /// whatever unitStyle is passed.
        /// </summary>
        public Sprite GetPortrait(UnitModel unitData, UnitStyle unitStyle)
        {
            Sprite portrait = GetUnitPortrait(unitData.unitId);
            if (portrait != null)
            {
                return portrait;
            }
            else
            {
                return GetPortrait(unitData.unitType, unitStyle, unitData.unitId);
            }
        }

        /// <summary>
        /// Builds a fresh portrait sprite for the four handled unit types. For human and giant
        /// units, unitStyle must be a HumanUnitStyle or the cast throws InvalidCastException. A
        /// null unitId builds the portrait without caching it.
        /// </summary>
        public Sprite GetPortrait(UnitType unitType, UnitStyle unitStyle, String unitId = null)
        {
            if (unitType == UnitType.human)
            {
                HumanUnitStyle humanUnitData = (HumanUnitStyle)unitStyle;

                // Works on a copy so the shared body asset keeps its marker colors for the next
                // portrait.
                Texture2D portraitTexture = CopyTexture2D(portraitHumanBodyTexture);

                // Palette colors come from RepositoryManager by key, with alpha 1. The art marks
                // recolorable pixels with exact key colors: (1, 1, 0) for skin, which differs from
                // Unity's Color.yellow, red and blue for cloth, magenta for camp and cyan for
                // hair.
                Color skinColorData = RepositoryManager.Instance.GetColor(unitStyle.skinColor, 1);
                Color hairColorData = RepositoryManager.Instance.GetColor(unitStyle.hairColor, 1);
                Color clothColorData = RepositoryManager.Instance.GetColor(humanUnitData.clothColor, 1);

                // A darker shade of the cloth color, 60 percent of the way from black to it: a
                // cloth color of (1, 0.5, 0, 1) gives (0.6, 0.3, 0, 1).
                Color darkClothColor = Color.Lerp(Color.black, clothColorData, 0.6f);
                Color campColor = RepositoryManager.Instance.GetColor("camp_a", 1);


                // 스킨색 변경
                SetTextureColorChange(ref portraitTexture, new Color(255 / 255.0f, 255 / 255.0f, 0 / 255.0f), skinColorData);

                // 천의 색상 변경
                if (humanUnitData.clothStyle == 0)
                {
                    // With clothStyle 0, the body's red cloth pixels take the skin color, so style
                    // 0 shows bare skin where other styles show cloth.
                    SetTextureColorChange(ref portraitTexture, Color.red, skinColorData);
                }
                else
                {
                    SetTextureColorChange(ref portraitTexture, Color.red, clothColorData);
                }

                // 옷 입히기
                Texture2D clothTexture = portraitClothTexture[humanUnitData.clothStyle];
                // Overlay placement in pixels from the portrait's bottom-left corner, since
                // Texture2D pixel coordinates start there.
                int clothPositionX = 16;
                int clothPositionY = 13;

                for (int i = 0; i < clothTexture.height; i++)
                {
                    for (int j = 0; j < clothTexture.width; j++)
                    {
                        Color clothTextureColor = clothTexture.GetPixel(j, i);

                        // Only pixels with alpha exactly 0 are skipped, so a partly transparent
                        // overlay pixel replaces the body pixel outright instead of blending with
                        // it.
                        if (clothTextureColor.a != 0)
                        {
                            portraitTexture.SetPixel(clothPositionX + j, clothPositionY + i, clothTextureColor);
                        }
                    }
                }

                // These passes run after pasting because the cloth overlay brings its own red,
                // blue and magenta marker pixels. Done before the paste, they would leave those
                // markers unrecolored in the portrait.
                SetTextureColorChange(ref portraitTexture, Color.red, clothColorData);
                SetTextureColorChange(ref portraitTexture, Color.blue, darkClothColor);
                SetTextureColorChange(ref portraitTexture, Color.magenta, campColor);

                // 머리카락 입히기
                Texture2D hairTexture = portraitHairTexture[humanUnitData.hairStyle];
                // Hair and mustache share this offset, so both overlays are drawn from the same
                // corner.
                int hairPositionX = 16;
                int hairPositionY = 29;

                for (int i = 0; i < hairTexture.height; i++)
                {
                    for (int j = 0; j < hairTexture.width; j++)
                    {
                        Color hairTextureColor = hairTexture.GetPixel(j, i);

                        if (hairTextureColor.a != 0)
                        {
                            portraitTexture.SetPixel(hairPositionX + j, hairPositionY + i, hairTextureColor);
                        }
                    }
                }

                // 수염 입히기
                Texture2D mustacheTexture = portraitMustacheTexture[humanUnitData.mustacheStyle];

                // Mustache pixels are written after hair, so where both overlays are opaque the
                // mustache wins.
                for (int i = 0; i < mustacheTexture.height; i++)
                {
                    for (int j = 0; j < mustacheTexture.width; j++)
                    {
                        Color mustacheTextureColor = mustacheTexture.GetPixel(j, i);

                        if (mustacheTextureColor.a != 0)
                        {
                            portraitTexture.SetPixel(hairPositionX + j, hairPositionY + i, mustacheTextureColor);
                        }
                    }
                }

                // Cyan recoloring comes after both hair and mustache are pasted, so the hair color
                // reaches marker pixels from both overlays.
                SetTextureColorChange(ref portraitTexture, Color.cyan, hairColorData);

                // 실제 텍스쳐 최종 적용
                portraitTexture.Apply();

                // 스프라이트 생성
                Sprite result = Sprite.Create(portraitTexture, new Rect(0, 0, portraitTexture.width, portraitTexture.height), new Vector2(0.5f, 0.5f));

                // If the id is already cached, AddUnitPortrait keeps the older sprite and logs,
                // while this new sprite is still returned.
                if (unitId != null)
                {
                    AddUnitPortrait(unitId, result);
                }
                return result;
            }
            else if (unitType == UnitType.skeleton)
            {
                // Skeleton and goblin portraits recolor only the skin marker and add no overlays.
                Texture2D portraitTexture = CopyTexture2D(portraitSkeletonBodyTexture);

                Color skinColorData = RepositoryManager.Instance.GetColor(unitStyle.skinColor, 1);

                SetTextureColorChange(ref portraitTexture, new Color(255 / 255.0f, 255 / 255.0f, 0 / 255.0f), skinColorData);

                portraitTexture.Apply();

                Sprite result = Sprite.Create(portraitTexture, new Rect(0, 0, portraitTexture.width, portraitTexture.height), new Vector2(0.5f, 0.5f));

                if (unitId != null)
                {
                    AddUnitPortrait(unitId, result);
                }
                return result;
            }
            else if (unitType == UnitType.goblin)
            {
                Texture2D portraitTexture = CopyTexture2D(portraitGoblinBodyTexture);

                Color skinColorData = RepositoryManager.Instance.GetColor(unitStyle.skinColor, 1);

                SetTextureColorChange(ref portraitTexture, new Color(255 / 255.0f, 255 / 255.0f, 0 / 255.0f), skinColorData);

                portraitTexture.Apply();

                Sprite result = Sprite.Create(portraitTexture, new Rect(0, 0, portraitTexture.width, portraitTexture.height), new Vector2(0.5f, 0.5f));

                if (unitId != null)
                {
                    AddUnitPortrait(unitId, result);
                }
                return result;
            }
            else if (unitType == UnitType.giant)
            {
                // Giant portraits reuse the human style fields and overlays but paste no cloth
                // overlay, so only the body's own red and magenta markers are recolored.
                HumanUnitStyle humanUnitData = (HumanUnitStyle)unitStyle;

                Texture2D portraitTexture = CopyTexture2D(portraitGiantBodyTexture);

                Color skinColorData = RepositoryManager.Instance.GetColor(unitStyle.skinColor, 1);
                Color hairColorData = RepositoryManager.Instance.GetColor(unitStyle.hairColor, 1);
                Color campColor = RepositoryManager.Instance.GetColor("camp_a", 1);

                // 스킨색 변경
                SetTextureColorChange(ref portraitTexture, new Color(255 / 255.0f, 255 / 255.0f, 0 / 255.0f), skinColorData);

                // 천의 색상 변경
                if (humanUnitData.clothStyle == 0)
                {
                    SetTextureColorChange(ref portraitTexture, Color.red, skinColorData);
                }
                else
                {
                    SetTextureColorChange(ref portraitTexture, Color.red, RepositoryManager.Instance.GetColor(humanUnitData.clothColor, 1));
                }
                SetTextureColorChange(ref portraitTexture, Color.magenta, campColor);

                // 머리카락 입히기
                Texture2D hairTexture = portraitHairTexture[humanUnitData.hairStyle];
                int hairPositionX = 16;
                // Hair sits six pixels higher than on the human portrait (35 against 29).
                int hairPositionY = 35;

                for (int i = 0; i < hairTexture.height; i++)
                {
                    for (int j = 0; j < hairTexture.width; j++)
                    {
                        Color hairTextureColor = hairTexture.GetPixel(j, i);

                        if (hairTextureColor.a != 0)
                        {
                            portraitTexture.SetPixel(hairPositionX + j, hairPositionY + i, hairTextureColor);
                        }
                    }
                }

                // 수염 입히기
                Texture2D mustacheTexture = portraitMustacheTexture[humanUnitData.mustacheStyle];

                for (int i = 0; i < mustacheTexture.height; i++)
                {
                    for (int j = 0; j < mustacheTexture.width; j++)
                    {
                        Color mustacheTextureColor = mustacheTexture.GetPixel(j, i);

                        if (mustacheTextureColor.a != 0)
                        {
                            portraitTexture.SetPixel(hairPositionX + j, hairPositionY + i, mustacheTextureColor);
                        }
                    }
                }

                SetTextureColorChange(ref portraitTexture, Color.cyan, hairColorData);

                // 실제 텍스쳐 최종 적용
                portraitTexture.Apply();

                // 스프라이트 생성
                Sprite result = Sprite.Create(portraitTexture, new Rect(0, 0, portraitTexture.width, portraitTexture.height), new Vector2(0.5f, 0.5f));

                if (unitId != null)
                {
                    AddUnitPortrait(unitId, result);
                }
                return result;
            }

            // Reached for any unit type other than the four above, and nothing is cached.
            return null;
        }

        /// <summary>
        /// Clones by reading and writing each pixel, so it works for any source size. The copy uses
        /// point filtering, which samples without interpolation so pixel art stays sharp, and
        /// clamped wrapping so edge pixels don't repeat across the border.
        /// </summary>
        public Texture2D CopyTexture2D(Texture2D copiedTexture)
        {
            // 폭과 높이를 알지 못하는 카피대상으로부터 클론하기
            Texture2D result = new Texture2D(copiedTexture.width, copiedTexture.height);

            result.filterMode = FilterMode.Point;
            result.wrapMode = TextureWrapMode.Clamp;
            for (int i = 0; i < result.height; i++)
            {
                for (int j = 0; j < result.width; j++)
                {
                    result.SetPixel(j, i, copiedTexture.GetPixel(j, i));
                }
            }

            // Apply uploads the copied pixels, so the clone draws correctly even before any
            // recoloring.
            result.Apply();

            return result;
        }

        /// <summary>
        /// Replaces every pixel equal to beforeColor with afterColor across the whole texture, then
        /// uploads the result. The texture is changed in place; the ref would only matter if the
        /// method reassigned the caller's variable, which it never does.
        /// </summary>
        public void SetTextureColorChange(ref Texture2D texture, Color beforeColor, Color afterColor)
        {
            for (int i = 0; i < texture.height; i++)
            {
                for (int j = 0; j < texture.width; j++)
                {
                    Color bufferColor = texture.GetPixel(j, i);

                    // Unity's Color equality tolerates tiny float differences, so marker colors
                    // that differ only by rounding still match, while colors further off are left
                    // unchanged.
                    if (bufferColor == beforeColor)
                    {
                        texture.SetPixel(j, i, afterColor);
                    }
                }
            }

            // Each call uploads the whole texture, so a portrait built with several passes is
            // uploaded several times before its final Apply.
            texture.Apply();
        }
    }
}
