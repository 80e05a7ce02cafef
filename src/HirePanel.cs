/*
 * Runs the hire screen, where the player builds a new unit. The player picks a type, a start item,
 * hair and skin color, hair, mustache and cloth styles, and a grade; the grade sets base stats,
 * random bonus points and a coin or gem price. OpenHirePanel resets every option through
 * InitOptions and fills in a default name. Each Select method highlights its button and stores the
 * choice in the public param fields, and UpdatePreview redraws the portrait from those fields.
 * ProcessHireUnit checks the name, builds the unit models and hands them to SyncManager.HireUnit,
 * after which OnHireUnitSuccess or an OnHireUnitFail overload finishes the flow, in either the
 * lobby (SceneType.play) or the main scene (SceneType.main).
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.Purchasing;

namespace EllaLor
{
    public class HirePanel : MonoBehaviour
    {
        // Lobby
        public SceneType sceneType;
        /// <summary>
        /// Cached lazily: the tag lookup runs on the first access and again whenever the cached
        /// reference compares equal to null, including after the found object has been destroyed.
        /// </summary>
        private UIManager _uim;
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
        /// <summary>
        /// Same lazy tag lookup as uim. If no object carries the tag, GetComponent is called on
        /// null and throws.
        /// </summary>
        private LobbyManager _lm;
        public LobbyManager lm
        {
            get
            {
                if (_lm == null)
                {
                    _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return _lm;
            }
        }
        /// <summary>
        /// Handed on to the unit info panel when leaving through button_unit or after a lobby hire;
        /// nothing in this class sets it.
        /// </summary>
        public bool somethingIsChanged;

        // Default
        public CanvasGroup canvasGroup;
        public Transform transform_panelbody;
        public Button button_close;
        public Button button_unit;
        public Image image_preview;
        public Image image_startitem;

        // Style Options
        [Header("Style Options")]
        public StyleSelectButton[] buttons_unittype;
        /// <summary>
        /// Start item, hair color and skin color buttons match by styleStringId, and the three
        /// style arrays below match by styleIntegerId.
        /// </summary>
        public StyleSelectButton[] buttons_startitem;
        public StyleSelectButton[] buttons_haircolor;
        public StyleSelectButton[] buttons_skincolor;
        public StyleSelectButton[] buttons_mustachestyle;
        public StyleSelectButton[] buttons_clothstyle;
        public StyleSelectButton[] buttons_hairstyle;

        // Stats and Grade
        [Header("Stats and Grade")]
        public TextMeshProUGUI text_life;
        public TextMeshProUGUI text_efficiency;
        public TextMeshProUGUI text_attack;
        public TextMeshProUGUI text_defense;
        public TextMeshProUGUI text_attack_magic;
        public TextMeshProUGUI text_resist_magic;
        /// <summary>
        /// Each button is lit when its unitGrade equals the selected grade.
        /// </summary>
        public UnitGradeButton[] buttons_unitgrade;

        // Hire Process
        [Header("Hire Process")]
        public InputField input_unitname;
        /// <summary>
        /// Also serves as the lobby error line: ProcessHireUnit turns it red and swaps in a
        /// message.
        /// </summary>
        public Text text_placeholder;
        public Text text_unitname;
        public Button button_hire;
        /// <summary>
        /// Switched by SelectUnitGrade: sprite_coin for trainee, sprite_gem for normal and master.
        /// </summary>
        public Image image_currencytype;
        public Sprite sprite_coin;
        public Sprite sprite_gem;
        public TextMeshProUGUI text_hirecost;
        public Animator animator;

        // params
        [Header("Params")]
        public UnitType unitType;
        /// <summary>
        /// Current selections, written by the Select methods and read by UpdatePreview and
        /// ProcessHireUnit.
        /// </summary>
        public string startItemId;
        public string hairColorId;
        public string skinColorId;
        public int mustacheStyle;
        public int hairStyle;
        public int clothStyle;
        public UnitGrade unitGrade;
        /// <summary>
        /// Final stats, each the grade base plus the rolled bonus, written by SelectUnitGrade; only
        /// these sums go into the hired UnitModel.
        /// </summary>
        public int life;
        public int efficiency;
        public int attack;
        public int defense;
        public int attack_magic;
        public int resist_magic;

        /// <summary>
        /// Wires the two navigation buttons once. Either button may be left unassigned and is then
        /// skipped.
        /// </summary>
        void Awake()
        {
            // Init Form
            input_unitname.characterValidation = InputField.CharacterValidation.None;
            input_unitname.onValueChanged.AddListener(delegate
            {
            });

            // Add Listener
            if (button_close != null)
            {
                button_close.onClick.AddListener(
                    delegate
                    {
                        // Closing leaves the hire flow: the game resumes, and the panel and the
                        // resources overlay are hidden.
                        GameManager.Instance.ResumeGame();
                        CloseHirePanel();
                        lm.lum.resourcesOverUI.HideOverUIPanel(true);
                    }
                );
            }
            if (button_unit != null)
            {
                button_unit.onClick.AddListener(
                    delegate
                    {
                        // Go Back to info
                        CloseHirePanel();
                        // Goes back to the unit info panel on the unit id that panel already
                        // holds, and passes this panel's somethingIsChanged flag to it.
                        lm.lum.resourcesOverUI.HideOverUIPanel(false);
                        lm.lum.panel_unitinfo.OpenUnitInfoPanel(UnitInfoPanelState.unit, EquipmentType.weapon, lm.lum.panel_unitinfo.unitId);
                        lm.lum.panel_unitinfo.somethingIsChanged = somethingIsChanged;
                    }
                );
            }

            // Localization
            text_placeholder.text = LanguageManager.Instance.GetTranslate("ui_enterunitname");
        }

        /// <summary>
        /// Resets every option to its defaults, rerolls the stats through InitOptions, and refills
        /// the name each time, so use it instead of showing the canvas group directly.
        /// </summary>
        public void OpenHirePanel()
        {
            if (sceneType == SceneType.play)
            {
                lm.lobbySceneState = LobbySceneState.hire;
                lm.lum.resourcesOverUI.ShowOverUIPanel(true);
            }
            else if (sceneType == SceneType.main)
            {
                // Found by tag on every call, since this class keeps no cached MainManager.
                MainManager mm = GameObject.FindGameObjectWithTag("MainManager").GetComponent<MainManager>();
                mm.mum.resourcesOverUI.ShowOverUIPanel(true);
            }

            SetHirePanelActive(true);
            // InitOptions passes updatePreview false to each Select call, so this one
            // UpdatePreview draws the final combination only once.
            InitOptions();
            UpdatePreview();
            text_placeholder.text = LanguageManager.Instance.GetTranslate("ui_enterunitname");
            // The default name is the player name cut to 8 characters plus the next unit number
            // padded to two digits. For example, a 10-character name with 2 units becomes its
            // first 8 characters + "03", 10 characters in all. Even with 99 or more units the
            // result is at most 11 characters, inside the 2–12 limit that ProcessHireUnit
            // enforces.
            string autoInputText = PlayerManager.Instance.playerData.Name;
            if (autoInputText.Length > 8) autoInputText = autoInputText.Substring(0, 8);
            autoInputText = autoInputText + (PlayerManager.Instance.playerUnitDatas.Count + 1).ToString("00");
            input_unitname.text = autoInputText;

            // During the lobby tutorial, the tutorial manager is told through HireUnit2 once the
            // panel is ready.
            if (sceneType == SceneType.play && lm.tm.isTutorialRunning)
            {
                lm.tm.HireUnit2();
            }
        }

        /// <summary>
        /// Only hides the panel and, in the lobby, sets the scene state back to root; overlays are
        /// left to the callers.
        /// </summary>
        public void CloseHirePanel()
        {
            if (sceneType == SceneType.play)
            {
                lm.lobbySceneState = LobbySceneState.root;
            }
            else if (sceneType == SceneType.main)
            {
                // nothing to do
            }

            SetHirePanelActive(false);
        }

        /// <summary>
        /// Hides the panel through alpha and raycast blocking instead of deactivating the
        /// GameObject. The component and its listeners stay alive, and a hidden panel takes no
        /// clicks.
        /// </summary>
        private void SetHirePanelActive(bool value)
        {
            if (value)
            {
                canvasGroup.alpha = 1;
                canvasGroup.blocksRaycasts = true;
            }
            else
            {
                canvasGroup.alpha = 0;
                canvasGroup.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// The type is set before the grade so that SelectUnitGrade computes stats for the new
        /// type. If the previous type was giant, SelectUnitType already recomputes once with the
        /// old grade, and the trainee call here recomputes again.
        /// </summary>
        private void InitOptions()
        {
            SelectUnitType(UnitType.human, false);
            SelectStartItem("sword_shortsword", false);
            SelectHairColor("hair_A", false);
            SelectSkinColor("skin_E", false);
            SelectMustacheStyle(0, false);
            SelectClothStyle(0, false);
            SelectHairStyle(2, false);
            SelectUnitGrade(UnitGrade.trainee);
        }

        /// <summary>
        /// Stats are recomputed only when switching into or out of giant, since only giants have
        /// different base values and a smaller bonus pool. Switching between other types keeps the
        /// stats already rolled.
        /// </summary>
        public void SelectUnitType(UnitType unitType, bool updatePreview)
        {
            bool refreshStats = false;
            if (unitType == UnitType.giant && this.unitType != UnitType.giant)
            {
                refreshStats = true;
            }
            else if (unitType != UnitType.giant && this.unitType == UnitType.giant)
            {
                refreshStats = true;
            }

            this.unitType = unitType;
            foreach (StyleSelectButton button in buttons_unittype)
            {
                // Each unit type button's styleStringId must be an exact UnitType name, or
                // Enum.Parse throws.
                button.SetButtonActive((UnitType)Enum.Parse(typeof(UnitType), button.styleStringId) == unitType);
            }
            // Cloth is only for humans. Mustache, hair style and hair color are for humans and
            // giants, and every other type gets all of them disabled. Values chosen earlier stay
            // stored even when their buttons turn non-interactable.
            foreach (StyleSelectButton button in buttons_clothstyle)
            {
                button.GetComponent<Button>().interactable = unitType == UnitType.human;
            }
            foreach (StyleSelectButton button in buttons_mustachestyle)
            {
                button.GetComponent<Button>().interactable = unitType == UnitType.human || unitType == UnitType.giant;
            }
            foreach (StyleSelectButton button in buttons_hairstyle)
            {
                button.GetComponent<Button>().interactable = unitType == UnitType.human || unitType == UnitType.giant;
            }
            foreach (StyleSelectButton button in buttons_haircolor)
            {
                button.GetComponent<Button>().interactable = unitType == UnitType.human || unitType == UnitType.giant;
            }
            // In the lobby every start item is usable except for giants. In the main scene only
            // the sword_shortsword button stays usable, whatever the type.
            if (sceneType == SceneType.play)
            {
                foreach (StyleSelectButton button in buttons_startitem)
                {
                    button.GetComponent<Button>().interactable = unitType != UnitType.giant;
                }
            }
            else if (sceneType == SceneType.main)
            {
                foreach (StyleSelectButton button in buttons_startitem)
                {
                    button.GetComponent<Button>().interactable = button.styleStringId.Equals("sword_shortsword");
                }
            }

            if (refreshStats)
            {
                // Reapplying the current grade recomputes the base stats for the new type and
                // rerolls the bonus points.
                SelectUnitGrade(unitGrade);
            }
            if (updatePreview)
            {
                UpdatePreview();
            }
        }

        /// <summary>
        /// Stores the id and lights only the button whose styleStringId matches it. An id with no
        /// matching button leaves all buttons off but is still stored and used by the preview.
        /// </summary>
        public void SelectStartItem(string startItemId, bool updatePreview)
        {
            this.startItemId = startItemId;
            foreach (StyleSelectButton button in buttons_startitem)
            {
                button.SetButtonActive(button.styleStringId == startItemId);
            }
            if (updatePreview)
            {
                UpdatePreview();
            }
        }

        public void SelectHairColor(string hairColorId, bool updatePreview)
        {
            this.hairColorId = hairColorId;
            foreach (StyleSelectButton button in buttons_haircolor)
            {
                button.SetButtonActive(button.styleStringId == hairColorId);
            }
            if (updatePreview)
            {
                UpdatePreview();
            }
        }

        public void SelectSkinColor(string skinColorId, bool updatePreview)
        {
            this.skinColorId = skinColorId;
            foreach (StyleSelectButton button in buttons_skincolor)
            {
                button.SetButtonActive(button.styleStringId == skinColorId);
            }
            if (updatePreview)
            {
                UpdatePreview();
            }
        }

        /// <summary>
        /// The integer styles match buttons by styleIntegerId instead of the string id.
        /// </summary>
        public void SelectMustacheStyle(int mustacheStyle, bool updatePreview)
        {
            this.mustacheStyle = mustacheStyle;
            foreach (StyleSelectButton button in buttons_mustachestyle)
            {
                button.SetButtonActive(button.styleIntegerId == mustacheStyle);
            }
            if (updatePreview)
            {
                UpdatePreview();
            }
        }

        public void SelectHairStyle(int hairStyle, bool updatePreview)
        {
            this.hairStyle = hairStyle;
            foreach (StyleSelectButton button in buttons_hairstyle)
            {
                button.SetButtonActive(button.styleIntegerId == hairStyle);
            }
            if (updatePreview)
            {
                UpdatePreview();
            }
        }

        /// <summary>
        /// The cloth index also picks the cloth id string through the mapping repeated in
        /// UpdatePreview and ProcessHireUnit.
        /// </summary>
        public void SelectClothStyle(int clothStyle, bool updatePreview)
        {
            this.clothStyle = clothStyle;
            foreach (StyleSelectButton button in buttons_clothstyle)
            {
                button.SetButtonActive(button.styleIntegerId == clothStyle);
            }
            if (updatePreview)
            {
                UpdatePreview();
            }
        }

        /// <summary>
        /// Recomputes everything that depends on the grade: the grade highlight, fresh bonus
        /// points, the stat labels, the stored sums, the price, the currency icon and the hire
        /// button state. Every call rerolls, so picking the same grade again gives new bonuses.
        /// </summary>
        public void SelectUnitGrade(UnitGrade unitGrade)
        {
            this.unitGrade = unitGrade;
            foreach (UnitGradeButton button in buttons_unitgrade)
            {
                button.SetActiveState(button.unitGrade == unitGrade);
            }

            // A grade outside the three branches below leaves all stats and bonuses at 0 and the
            // cost display unchanged.
            int life = 0;
            int efficiency = 0;
            int attack = 0;
            int defense = 0;
            int attack_magic = 0;
            int resist_magic = 0;

            int grantedLife = 0;
            int grantedEfficiency = 0;
            int grantedAttack = 0;
            int grantedDefense = 0;
            int grantedAttackMagic = 0;
            int grantedResistMagic = 0;

            // Giants double life, attack and defense and get 0 efficiency and 0 magic stats. For a
            // trainee human the bases are life 10, efficiency 5, attack 5, defense 10, magic
            // attack 5 and magic resist 10, plus 5 bonus points.
            if (unitGrade == UnitGrade.trainee)
            {
                life = (this.unitType != UnitType.giant) ? 10 : 20;
                efficiency = (this.unitType != UnitType.giant) ? 5 : 0;
                attack = (this.unitType != UnitType.giant) ? 5 : 10;
                defense = (this.unitType != UnitType.giant) ? 10 : 20;
                attack_magic = (this.unitType != UnitType.giant) ? 5 : 0;
                resist_magic = (this.unitType != UnitType.giant) ? 10 : 0;
                // The bonus pool grows with grade: 5 points for trainee, 10 for normal, 15 for
                // master.
                SetRandomStats(this.unitType, 5, ref grantedLife, ref grantedEfficiency, ref grantedAttack, ref grantedDefense, ref grantedAttackMagic, ref grantedResistMagic);
            }
            else if (unitGrade == UnitGrade.normal)
            {
                life = (this.unitType != UnitType.giant) ? 13 : 26;
                efficiency = (this.unitType != UnitType.giant) ? 8 : 0;
                attack = (this.unitType != UnitType.giant) ? 8 : 16;
                defense = (this.unitType != UnitType.giant) ? 13 : 26;
                attack_magic = (this.unitType != UnitType.giant) ? 8 : 0;
                resist_magic = (this.unitType != UnitType.giant) ? 13 : 0;
                SetRandomStats(this.unitType, 10, ref grantedLife, ref grantedEfficiency, ref grantedAttack, ref grantedDefense, ref grantedAttackMagic, ref grantedResistMagic);
            }
            else if (unitGrade == UnitGrade.master)
            {
                life = (this.unitType != UnitType.giant) ? 15 : 30;
                efficiency = (this.unitType != UnitType.giant) ? 10 : 0;
                attack = (this.unitType != UnitType.giant) ? 10 : 20;
                defense = (this.unitType != UnitType.giant) ? 15 : 30;
                attack_magic = (this.unitType != UnitType.giant) ? 10 : 0;
                resist_magic = (this.unitType != UnitType.giant) ? 15 : 0;
                SetRandomStats(this.unitType, 15, ref grantedLife, ref grantedEfficiency, ref grantedAttack, ref grantedDefense, ref grantedAttackMagic, ref grantedResistMagic);
            }

            // Labels show the base and the bonus apart, e.g. "10 <color=#4EAFFF>+2</color>", which
            // TextMeshPro rich text renders with the "+2" in color.
            text_life.text = life.ToString() + " <color=#4EAFFF>+" + grantedLife.ToString() + "</color>";
            text_efficiency.text = efficiency.ToString() + " <color=#4EAFFF>+" + grantedEfficiency.ToString() + "</color>";
            text_attack.text = attack.ToString() + " <color=#4EAFFF>+" + grantedAttack.ToString() + "</color>";
            text_defense.text = defense.ToString() + " <color=#4EAFFF>+" + grantedDefense.ToString() + "</color>";
            text_attack_magic.text = attack_magic.ToString() + " <color=#4EAFFF>+" + grantedAttackMagic.ToString() + "</color>";
            text_resist_magic.text = resist_magic.ToString() + " <color=#4EAFFF>+" + grantedResistMagic.ToString() + "</color>";

            // The stored fields hold the sums (10 + 2 = 12 in that example), and ProcessHireUnit
            // sends only these.
            this.life = (life + grantedLife);
            this.efficiency = (efficiency + grantedEfficiency);
            this.attack = (attack + grantedAttack);
            this.defense = (defense + grantedDefense);
            this.attack_magic = (attack_magic + grantedAttackMagic);
            this.resist_magic = (resist_magic + grantedResistMagic);

            // Prices are 100 coins for trainee, 10 gems for normal and 100 gems for master.
            int traineeCost = 100;
            int normalCost = 10;
            int masterCost = 100;

            if (this.unitGrade == UnitGrade.trainee)
            {
                image_currencytype.sprite = sprite_coin;
                text_hirecost.text = traineeCost.ToString();
                // If the player can't pay, the price turns red and the hire button is disabled.
                // Affordability is checked only here, when a grade is selected.
                if (PlayerManager.Instance.HasEnoughCoin(traineeCost))
                {
                    text_hirecost.color = Color.white;
                    button_hire.interactable = true;
                }
                else
                {
                    text_hirecost.color = Color.red;
                    button_hire.interactable = false;
                }
            }
            else if (this.unitGrade == UnitGrade.normal)
            {
                image_currencytype.sprite = sprite_gem;
                text_hirecost.text = normalCost.ToString();
                if (PlayerManager.Instance.HasEnoughGem(normalCost))
                {
                    text_hirecost.color = Color.white;
                    button_hire.interactable = true;
                }
                else
                {
                    text_hirecost.color = Color.red;
                    button_hire.interactable = false;
                }
            }
            else if (this.unitGrade == UnitGrade.master)
            {
                image_currencytype.sprite = sprite_gem;
                text_hirecost.text = masterCost.ToString();
                if (PlayerManager.Instance.HasEnoughGem(masterCost))
                {
                    text_hirecost.color = Color.white;
                    button_hire.interactable = true;
                }
                else
                {
                    text_hirecost.color = Color.red;
                    button_hire.interactable = false;
                }
            }
        }

        /// <summary>
        /// Hands out exactly quantity points by sweeping the stats in a fixed order. Each stat gets
        /// a point with a 33-in-100 chance (Range(0, 100) returns 0–99), and the sweep repeats
        /// until no points remain. Giants skip efficiency and both magic stats, so their points
        /// land only on life, attack and defense. The ref values are added to rather than reset, so
        /// callers pass zeros; a quantity of zero or less does nothing.
        /// </summary>
        public void SetRandomStats(UnitType unitType, int quantity, ref int life, ref int efficiency, ref int attack, ref int defense, ref int attack_magic, ref int resist_magic)
        {
            while (quantity > 0)
            {
                if (UnityEngine.Random.Range(0, 100) < 33)
                {
                    life++;
                    quantity--;
                }
                // Checked after each stat so that no stat gets a point once the pool has run out
                // mid-sweep.
                if (quantity < 1) break;
                if (unitType != UnitType.giant && UnityEngine.Random.Range(0, 100) < 33)
                {
                    efficiency++;
                    quantity--;
                }
                if (quantity < 1) break;
                if (UnityEngine.Random.Range(0, 100) < 33)
                {
                    attack++;
                    quantity--;
                }
                if (quantity < 1) break;
                if (UnityEngine.Random.Range(0, 100) < 33)
                {
                    defense++;
                    quantity--;
                }
                if (quantity < 1) break;
                if (unitType != UnitType.giant && UnityEngine.Random.Range(0, 100) < 33)
                {
                    attack_magic++;
                    quantity--;
                }
                if (quantity < 1) break;
                if (unitType != UnitType.giant && UnityEngine.Random.Range(0, 100) < 33)
                {
                    resist_magic++;
                    quantity--;
                }
                if (quantity < 1) break;
            }
        }

        /// <summary>
        /// Builds the portrait and the start-item mask from the current params. It reads
        /// startItemId, so a start item must be set first.
        /// </summary>
        private void UpdatePreview()
        {
            // cloth
            string clothStyleId = "white";
            // Cloth index 0–5 maps to cloth_A…cloth_F, and any other index falls back to "white".
            // ProcessHireUnit repeats this mapping, so both must change together.
            if (clothStyle == 0) clothStyleId = "cloth_A";
            else if (clothStyle == 1) clothStyleId = "cloth_B";
            else if (clothStyle == 2) clothStyleId = "cloth_C";
            else if (clothStyle == 3) clothStyleId = "cloth_D";
            else if (clothStyle == 4) clothStyleId = "cloth_E";
            else if (clothStyle == 5) clothStyleId = "cloth_F";

            // startItem
            string weaponOrToolTypeStr = "fist";
            // The cast requires the start item's data to be an EquipmentModel. Weapons and tools
            // use their subtype name for the mask sprite, and anything else keeps "fist".
            EquipmentModel equipment = (EquipmentModel)RepositoryManager.Instance.GetItemData(this.startItemId);
            if (equipment.equipmentType == EquipmentType.weapon)
            {
                WeaponModel weapon = (WeaponModel)equipment;
                weaponOrToolTypeStr = weapon.weaponType.ToString();
            }
            else if (equipment.equipmentType == EquipmentType.tool)
            {
                ToolModel tool = (ToolModel)equipment;
                weaponOrToolTypeStr = tool.toolType.ToString();
            }
            // Giants always show the fist mask, in line with start items being disabled for them
            // in the lobby.
            if (this.unitType == UnitType.giant) weaponOrToolTypeStr = "fist";
            image_startitem.sprite = SpriteManager.Instance.GetSprite("itemmask_" + weaponOrToolTypeStr);

            // update sprite
            HumanUnitStyle humanUnitStyle = new HumanUnitStyle("newUnit", hairColorId, skinColorId, clothStyleId, hairStyle, mustacheStyle, clothStyle);
            // The portrait style uses the id "newUnit", since the unit has no id yet.
            image_preview.sprite = SpriteManager.Instance.GetPortrait(this.unitType, humanUnitStyle);
        }

        /// <summary>
        /// Checks the name, builds the unit, meta and style models, shows the processing overlay
        /// and starts the hire coroutine. If the name fails, it returns early and sends no request.
        /// </summary>
        public void ProcessHireUnit()
        {
            // Process Unit Name
            string unitname = input_unitname.text.Trim();
            // For a name that is empty after trimming, the main scene shows a toast and the lobby
            // puts the prompt into the red placeholder.
            if (unitname.Equals(string.Empty))
            {
                text_placeholder.color = Color.red;
                if (sceneType == SceneType.main)
                {
                    MainManager mm = GameObject.FindGameObjectWithTag("MainManager").GetComponent<MainManager>();
                    mm.mum.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_enterunitname"), ToastType.danger, 3f);
                }
                else if (sceneType == SceneType.play)
                {
                    text_placeholder.text = LanguageManager.Instance.GetTranslate("ui_enterunitname");
                }
                return;
            }
            else if (unitname.Length < 2 || unitname.Length > 12)
            {
                // The 2–12 limit counts UTF-16 characters of the trimmed name, so "A" fails and
                // "Al" passes. In the lobby the field is cleared so that the red placeholder
                // message becomes visible.
                text_placeholder.color = Color.red;
                if (sceneType == SceneType.main)
                {
                    MainManager mm = GameObject.FindGameObjectWithTag("MainManager").GetComponent<MainManager>();
                    mm.mum.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_unitnameinvalid"), ToastType.danger, 3f);
                }
                else if (sceneType == SceneType.play)
                {
                    input_unitname.text = string.Empty;
                    text_placeholder.text = LanguageManager.Instance.GetTranslate("ui_unitnameinvalid");
                }
                return;
            }

            // cloth
            string clothStyleId = "white";
            if (clothStyle == 0) clothStyleId = "cloth_A";
            else if (clothStyle == 1) clothStyleId = "cloth_B";
            else if (clothStyle == 2) clothStyleId = "cloth_C";
            else if (clothStyle == 3) clothStyleId = "cloth_D";
            else if (clothStyle == 4) clothStyleId = "cloth_E";
            else if (clothStyle == 5) clothStyleId = "cloth_F";

            // Register Unit
            byte[] bytesToEncode = Encoding.UTF8.GetBytes(unitname);
            // The name is sent as Base64 of its UTF-8 bytes, e.g. "Al" becomes "QWw=".
            string encodedName = Convert.ToBase64String(bytesToEncode);
            // The constructor takes the stats in the order attack, efficiency, defense, life,
            // which differs from the field order. The id is null here, and the unit id used
            // afterwards comes from the hire response.
            UnitModel unit = new UnitModel(null, unitType, unitGrade, encodedName, attack, efficiency, defense, life, attack_magic, resist_magic, DateTime.Now);
            UnitMeta unitMeta = new UnitMeta(null, 1, 0, 0);
            HumanUnitStyle unitStyle = new HumanUnitStyle(null, hairColorId, skinColorId, clothStyleId, hairStyle, mustacheStyle, clothStyle);

            if (sceneType == SceneType.play)
            {
                lm.lum.processingOverUI.ShowOverUIPanel(true);
            }
            else if (sceneType == SceneType.main)
            {
                MainManager mm = GameObject.FindGameObjectWithTag("MainManager").GetComponent<MainManager>();
                mm.mum.processingOverUI.ShowOverUIPanel(true);
            }

            string startItemId = this.startItemId;

            // This instance is handed to the coroutine; OnHireUnitSuccess and both OnHireUnitFail
            // overloads hide the processing overlay shown above.
            StartCoroutine(SyncManager.Instance.HireUnit(this, unit, unitMeta, unitStyle, startItemId));
        }

        /// <summary>
        /// Clears the name and adds the returned unit and optional start item to local data. It
        /// then applies the returned player data, refreshes the currency UI by the resulting delta,
        /// and in the lobby tutorial moves the tutorial on.
        /// </summary>
        public void OnHireUnitSuccess(APIResponse response)
        {
            input_unitname.text = string.Empty;

            //--- Add DDBUnit to PlayerManager
            HireResponse hireResponse = JsonConvert.DeserializeObject<HireResponse>(response.record);
            // The unit is added to the repository first, then read back as a UnitModel for the
            // player's unit list.
            RepositoryManager.Instance.AddUnit(hireResponse.Unit);
            UnitModel unit = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(hireResponse.Unit.UnitId);
            PlayerManager.Instance.AddPlayerUnitOp(unit);
            if (hireResponse.Item != null) // Item can be optional
            {
                // After the item is given to the player, a clone of the stored entry gets the new
                // unit as owner and a slot, and then replaces the stored entry by haveId. Weapons
                // go to the weapon slot and every other equipment type to the tool slot.
                string haveId = PlayerManager.Instance.GiveItemToPlayer(hireResponse.Item.HaveId, hireResponse.Item.ItemId, 1, string.Empty, hireResponse.Item.CreationDateTime);
                UnitItem newItem = (UnitItem)RepositoryManager.Instance.GetPlayerItemByHaveId(haveId).Clone();
                EquipmentModel equipment = ((EquipmentModel)RepositoryManager.Instance.GetItemData(newItem.itemId));
                newItem.ownerId = hireResponse.Unit.UnitId;
                newItem.slotIndex = (equipment.equipmentType == EquipmentType.weapon) ? UnitEquipment.weaponSlotIndex : UnitEquipment.toolSlotIndex;
                RepositoryManager.Instance.UpdatePlayerItemByHaveId(newItem.haveId, newItem);
            }

            //--- Set PlayerManager
            PlayerDelta delta = PlayerManager.Instance.SetPlayerData(hireResponse.Player);

            // delta holds the coin and gem changes from applying the new player data; each
            // currency display is updated only when its change is nonzero.
            if (sceneType == SceneType.play)
            {
                CloseHirePanel();
                lm.lum.processingOverUI.HideOverUIPanel(true);

                // Go to info
                lm.lum.resourcesOverUI.HideOverUIPanel(false);
                // In the lobby the flow ends on the unit info panel showing the new unit.
                lm.lum.panel_unitinfo.OpenUnitInfoPanel(UnitInfoPanelState.unit, EquipmentType.weapon, hireResponse.Unit.UnitId);
                lm.lum.panel_unitinfo.somethingIsChanged = somethingIsChanged;

                if (delta.Coin != 0)
                {
                    lm.lum.UpdateCoinUI(delta.Coin, true);
                }
                if (delta.PurpleGem != 0 || delta.OrangeGem != 0)
                {
                    lm.lum.UpdateGemUI(delta.PurpleGem, delta.OrangeGem, true);
                }
            }
            else if (sceneType == SceneType.main)
            {
                // The main scene just closes the panel and hides the overlays.
                CloseHirePanel();
                MainManager mm = GameObject.FindGameObjectWithTag("MainManager").GetComponent<MainManager>();
                mm.mum.processingOverUI.HideOverUIPanel(true);

                mm.mum.resourcesOverUI.HideOverUIPanel(false);

                if (delta.Coin != 0)
                {
                    mm.mum.UpdateCoinUI(delta.Coin, true);
                }
                if (delta.PurpleGem != 0 || delta.OrangeGem != 0)
                {
                    mm.mum.UpdateGemUI(delta.PurpleGem, delta.OrangeGem, true);
                }
            }

            // In the tutorial the unit list is sorted by date before the tutorial manager's
            // SetUnit1 runs.
            if (sceneType == SceneType.play && lm.tm.isTutorialRunning)
            {
                GameManager.Instance.SetUnitListSort(SortType.datetime);
                lm.tm.SetUnit1();
            }
        }

        /// <summary>
        /// Both failure overloads hide the processing overlay and show the error: in the lobby on
        /// the error panel, in the main scene (which has none) as a toast.
        /// </summary>
        public void OnHireUnitFail(APIResponse response)
        {
            Debug.Log("CraftPanel.OnHireUnitFail(" + response.message + ")");
            if (sceneType == SceneType.main)
            {
                MainManager mm = GameObject.FindGameObjectWithTag("MainManager").GetComponent<MainManager>();
                mm.mum.processingOverUI.HideOverUIPanel(true);
                mm.mum.toastPanel.AddToast(response.message, ToastType.danger);
                return;
            }

            lm.lum.processingOverUI.HideOverUIPanel(true);
            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(response);
        }

        /// <summary>
        /// Same flow as the overload above, but with a plain message string instead of an
        /// APIResponse.
        /// </summary>
        public void OnHireUnitFail(string message)
        {
            Debug.Log("CraftPanel.OnHireUnitFail(" + message + ")");
            if (sceneType == SceneType.main)
            {
                MainManager mm = GameObject.FindGameObjectWithTag("MainManager").GetComponent<MainManager>();
                mm.mum.processingOverUI.HideOverUIPanel(true);
                mm.mum.toastPanel.AddToast(message, ToastType.danger);
                return;
            }

            lm.lum.processingOverUI.HideOverUIPanel(true);
            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(message);
        }
    }

    /// <summary>
    /// Serializable payload that pairs a unit with a start item id, that item's slot index and a
    /// token.
    /// </summary>
    [System.Serializable]
    public class HireRequest
    {
        public DDBUnit Unit;
        public string StartItemId;
        public int StartItemSlotIndex;
        public string AWSToken;

        //constructor
        public HireRequest(DDBUnit Unit, string StartItemId, int StartItemSlotIndex, string AWSToken)
        {
            this.Unit = Unit;
            this.StartItemId = StartItemId;
            this.StartItemSlotIndex = StartItemSlotIndex;
            this.AWSToken = AWSToken;
        }
    }

    /// <summary>
    /// Shape of response.record after a hire. Item may be null, in which case OnHireUnitSuccess
    /// skips the item step.
    /// </summary>
    [System.Serializable]
    public class HireResponse
    {
        public DDBPlayer Player;
        public DDBUnit Unit;
        public DDBItem Item;
    }
}
