/*
 * Shared enumerations, two interfaces and one serializable grid struct used across the game. Most
 * enums take implicit values counting up from zero, but several set explicit bits or codes, so
 * combined masks and stored integers depend on those exact numbers. Plain ints kept in MetaNode
 * are turned back into these enums by casting, as TornadoComponent does with terrainType. A C#
 * cast never checks that the int matches a declared member.
 */
using System;
using System.Linq;

namespace EllaLor
{
    public enum AccessoryType
    {
        none,
        ring,
        amulet,
    }
    /// <summary>
    /// none is declared last, so its value is 4 and default(ActionSignal) is attack, not none.
    /// </summary>
    public enum ActionSignal
    {
        attack,
        dash,
        shield,
        fling,
        none,
    }
    public enum ArenaGrade
    {
        arena_a,
        arena_b,
        arena_c,
        arena_d,
        arena_e,
        arena_f,
        arena_g,
    }
    /// <summary>
    /// Every member but none has its own bit. bodyarmor takes 1 implicitly, and the rest are
    /// assigned out of declaration order: boots 2, gloves 4, belt 8, helm 16, shield 32. Without
    /// [Flags], ToString on a combination such as boots | gloves prints 6 rather than names.
    /// </summary>
    public enum ArmorType
    {
        none,
        bodyarmor,
        helm = 1<<4,
        shield = 1<<5,
        boots = 1 << 1,
        gloves = 1 << 2,
        belt = 1 << 3, 
    }

	public enum AttackTowerType
	{
		crossbow,
		cannon,
		magic,
	}
    public enum AttackType
    {
        melee,
        missile,
        magic,
        explosion
    }
    public enum CameraAngleType
    {
        vertical,
        horizontal,
    }
    /// <summary>
    /// Each camp has one bit, from camp_a 1 to camp_e 16, so a value can act as a mask.
    /// TornadoComponent passes one as enemyMask; for example, camp_a | camp_c is 5.
    /// </summary>
    public enum Camp
    {
        none = 0,
        camp_a = 1 << 0,
        camp_b = 1 << 1,
        camp_c = 1 << 2,
        camp_d = 1 << 3,
        camp_e = 1 << 4,
    }
    public enum CampControl
    {
        player,
        ai
    }
    public enum CampaignType
    {
        idle,
    }
    public enum ChestGrade
    {
        normal,
        magic,
        rare,
        unique,
        legend,
    }
    public enum ChestStatus
    {
        waiting,
        opened,
        expired,
        deleted,
    }
    public enum ChestType
    {
        reward,
        gift,
        battle,
    }
    public enum ConsumableType
    {
        none,
        potion,
        scroll,
        book,
    }
    public enum ControlState
    {
        advance,
        hold,
        retreat,
        gather,
    }
    public enum DamageType
    {
        physical,
        magic
    }
    public enum Difficulty
    {
        normal,
        nightmare,
        hell,
    }
    /// <summary>
    /// Cardinal directions start at 1, so default(Direction) is 0, which names no member. The rest
    /// count up implicitly: upleft 5 through downright 8, random 9, none 10.
    /// </summary>
    public enum Direction
    {
        up = 1,
        right = 2,
        down = 3,
        left = 4,
        upleft,
        upright,
        downleft,
        downright,
        random,
        none,
    }
    public enum DockUnitListItemType
    {
        INFODOCK = 0,
        PLAYDOCK = 1
    }
    /// <summary>
    /// The implicit values armor 1 and weapon 2 are already bits, and accessory 4 and tool 8 are
    /// explicit, so all four can be OR-ed into one mask.
    /// </summary>
    public enum EquipmentType
    {
        none,
        armor,
        weapon,
        accessory = 1 << 2,
        tool = 1 << 3,
    }
    public enum GemType
    {
        purple,
        orange,
    }
    /// <summary>
    /// Damage arrives as separate melee and magic amounts, together with the hit direction, a
    /// knockback switch and the attacking UnitThinker.
    /// </summary>
    public interface IDamageable
    {
        void TakeDamage(int damage_melee, int damage_magic, Direction direction, bool isKnockBack, UnitThinker from);
    }
    public interface IMessageReceivable
    {
        void ReceiveMessage(int value);
    }
    /// <summary>
    /// Qualities are distinct bits from normal 1 to legend 16, and none is 0, so several can be
    /// OR-ed together.
    /// </summary>
    public enum ItemQuality
    {
        none,
        normal = 1,
        magic = 2,
        rare = 4,
        unique = 8,
        legend = 16,
    }
    public enum ItemSlotType
    {
        quick = 1,
        inventory =2,
        equipment =3,
        playquick =4,
    }
    /// <summary>
    /// The values are none 0, equipment 1, consumable 2, material 4 and blueprint 32; 8 and 16 are
    /// not assigned.
    /// </summary>
    public enum ItemType
    {
        none,
        equipment,
        consumable,
        material = 4,
        blueprint =32
    }
    public enum LanguageType
    {
        english,
        korean,
        japanese,
        chinese,
    }
    /// <summary>
    /// This shares most names with PlaySceneState but not their numbers. PlaySceneState inserts
    /// pause at 6, so shop is 6 here and 7 there, and an int cast between the two changes the name.
    /// </summary>
    public enum LobbySceneState
    {
        root,
        hire,
        craft,
        craft_result,
        stageinfo,
        player,
        shop,
        shop_buyresult,
        shop_giftresult,
        shop_packageresult,
        unitinfo,
        salvageresult,
        unitupgrade,
        itemupgrade,
        useitemresult,
        setting,
        setting_language,
        setting_contact,
        setting_credit,
        setting_camera,
        chest,
        chest_info,
        chest_rewardresult,
        arena,
        arena_player,
        campaign,
        rest,
        message,
    }
    public enum LoginType
    {
        none,
        facebook,
        google,
    }
    /// <summary>
    /// The codes of MapMaskType, MapObjectType and MapTerrainType follow on from one another, from
    /// on 0x31 to rock 0x49, so no code belongs to two of these enums.
    /// </summary>
    public enum MapMaskType
    {
        on = 0x31,
        off = 0x32,
    }
    public enum MapObjectType
    {
        unit = 0x33,
        water = 0x34,
        deco = 0x35,
        item = 0x36,
        tree = 0x37,
        rock = 0x38,
        pot = 0x39,
        chest = 0x3a,
        trap = 0x3b,
        grass = 0x3c,
        portal = 0x3d,
        shrine = 0x3e,
        switcher = 0x3f,
        blocker = 0x40,
        tower = 0x41,
        marker = 0x42,
    }
    /// <summary>
    /// MetaNode.terrainType holds these codes as a plain int. TornadoComponent casts it back and
    /// stops its walk at hole.
    /// </summary>
    public enum MapTerrainType
    {
        hole = 0x43,
        grass = 0x44,
        dirt = 0x45,
        wall = 0x46,
        brick = 0x47,
        pebble = 0x48,
        rock = 0x49,
    }
    /// <summary>
    /// coin is set to 5, so 4 names no material, and gem and relic follow as 6 and 7.
    /// </summary>
    public enum MaterialType
    {
        none,
        lumber,
        ore,
        plant,
        coin = 5, 
        gem,
        relic,
    }
    /// <summary>
    /// This is a serializable per-cell record. TornadoComponent compares the walkHeight of
    /// neighbouring cells and refuses a step that rises or falls by more than 2.
    /// </summary>
    [Serializable]
    public struct MetaNode
    {
        public int terrainType;
        public int terrainHeight;
        public int walkHeight;
        public int flightHeight;
        public bool isPossiblePutUnit;
        public bool isPossiblePutUnitEntrance;
        public bool isStandable;
    }

    public enum MoveType
    {
        normal,
        dash,
        jump,
        push,
        backdash,
        teleport,
    }

    public enum PlaySceneState
    {
        root,
        hire,
        craft,
        craft_result,
        stageinfo,
        player,
        pause,
        shop,
        shop_buyresult,
        shop_giftresult,
        shop_chestresult,
        unitinfo,
        salvageresult,
        unitupgrade,
        itemupgrade,
        useitemresult,
        setting,
        setting_language,
        setting_contact,
        setting_credit,
        setting_tutorial,
        stageresult,
        chest,
        chest_info,
        chest_rewardresult,
        arena,
        arena_player,
    }
    public enum ProjectileTriggerType {
        entity,
        terrain
    }
    public enum RewardType
    {
        exp,
        spoil,
    }
    public enum RoomState
    {
        explore,
        battle
    }
    /// <summary>
    /// It has the same members in the same order as SceneType, so main 0, play 1 and lobby 2 match
    /// by value across both.
    /// </summary>
    public enum SceneStatus
    {
        main,
        play,
        lobby,
    }

    public enum SceneType
    {
        main,
        play,
        lobby
    }
    public enum ScoreType
    {
        kill,
        combo,
        item,
        shrine,
        destroy
    }
    public enum ScrollType
    {
        none,
        exp,
    }

    public enum ShopItemCurrencyType
    {
        none,
        gem,
        coin,
        cash,
        ad,
    }
    public enum ShopItemType
    {
        chest,
        gem,
        coin,
        material,
        consumable,
        buff,
        gift,
        package
    }




    public enum SlotStatus
    {
        unlock,
        locked_level,
        locked_purchase,
    }
    public enum SortType
    {
        datetime,
        level,
    }

    /// <summary>
    /// none sits at 7 in the middle, so default(SpellType) is heal. The spell_ members share names
    /// with UnitProp entries but not their numbers: spell_heal is 15 here and 23 in UnitProp.
    /// </summary>
    public enum SpellType
    {
        heal,
        fireball,
        bomb,
        shield,
        revive,
        exp,
        key,
        none,
        spell_potion,
        spell_summonbat,
        spell_bomb,
        spell_invincible,
        spell_arrowrain,
        spell_crossfire,
        spell_frenzy,
        spell_heal,
        spell_thornfloor,
        spell_tornado,
        spell_revive,
        spell_shield,
    }
    public enum StageGenerate
    {
        specific,
        random,
    }
    public enum StageLoadType
    {
        advance,retreat,court,
    }
    /// <summary>
    /// backward is -1, so current is 0 and is also the default, followed by forward 1 and lobby 2.
    /// </summary>
    public enum StageProgressType
    {
        backward = -1,
        current,
        forward,
        lobby,
    }
    public enum StageResultType
    {
        clear,
        defeat,
    }
    public enum StageState
    {
        unclear,
        pause,
        clear,
        gameover,
    }
    public enum StageTheme
    {
        field,
        castle,
        tundra,
        desert,
        volcano,
        jungle,
        indoor,
    }
    public enum StageType
    {
        campaign,
        arena,
        decoration,
    }
    public enum StyleType
    {
        haircolor,
        skincolor,
        clothcolor,
        hairstyle,
        mustachestyle,
        clothstyle,
        unitclass,
        unitType,
        startItem,
    }


    /// <summary>
    /// The codes run from 0x1 to 0x12, and none is declared last but set to 0, so
    /// default(ThingType) is none.
    /// </summary>
    public enum ThingType
    {
        deco = 0x1,
        chest = 0x2,
        water = 0x3,
        tree = 0x4,
        rock = 0x5,
        pot = 0x6,
        moob = 0x7,
        trap = 0x8,
        bomb = 0x9,
        grass = 0xa,
        portal = 0xb,
        shrine = 0xc,
        switcher = 0xd,
        blocker = 0xe,
        greenzone = 0xf,
        marker = 0x10,
        tombstone=0x11,
        tornado=0x12,
        none = 0

    }




    /// <summary>
    /// The values start at normal 1 and end at message 7, so 0 names no member.
    /// </summary>
    public enum ToastType
    {
        normal = 1,
        success,
        warning,
        danger,
        primary,
        info,
        message
    }
    public enum ToolType
    {
        none,
        axe = 1 << 0,
        pickaxe =1 << 1,
        shovel = 1 << 2,
        hammer = 1 << 3,
    }




    public enum TouchInput
    {
        swipeup,
        swiperight,
        swipedown,
        swipeleft,
        tap,
        doubletap,
        longtap,
        attack,
        dash,
        jump,
        push,
        backdash,
        teleport,
        test,
    }



    public enum TowerType
    {
        none,
        domain,
        spawn,
        attack,
        nexus,
    }
    public enum TrapType
    {
        thornfloor,
        arrowlauncher,
    }
    /// <summary>
    /// Grades run from 1 to 4, so default(UnitGrade) names no member.
    /// </summary>
    public enum UnitGrade
    {
        trainee = 1,
        normal = 2,
        master = 3,
        legend = 4
    }
    public enum UnitInfoPanelState
    {
        deck,
        unit,
        item,
    }
    /// <summary>
    /// Everything after life 1 counts up implicitly, ending with spell_tornado at 25. Inserting a
    /// member shifts every later value.
    /// </summary>
    public enum UnitProp
    {
        none = 0,
        life = 1,
        defense,
        efficiency,
        damage_physical,
        damage_magic,
        damage_missile,
        rate_attack,
        rate_defense,
        rate_block,
        rate_critical,
        resist_fire,
        resist_cold,
        resist_lightning,
        resist_poison,
        resist_all,
        resist_magic,
        knockback,
        speed_attack,
        speed_efficiency,
        spell_arrowrain,
        spell_crossfire,
        spell_frenzy,
        spell_heal,
        spell_thornfloor,
        spell_tornado,
    }
    public enum UnitSlotType
    {
        unit,
        formation,
        occupied,
        empty,
        unlock,
        locked,
        placeholder,
        deck,
        list,
    }
    public enum UnitStatus
    {
        ready,
        active,
        dead,
        ghost
    }
    public enum UnitTendency
    {
        defensive,
        offensive,
    }
    public enum UnitTurn
    {
        turnandmove = 1,
        turnthenmove,
    }

    /// <summary>
    /// all is 0 and is also the default; the kinds follow from human 1 to giant 8.
    /// </summary>
    public enum UnitType
    {
        all = 0,
        human,
        beast,
        monster,
        animal,
        etc,
        skeleton,
        goblin,
        giant
    }
    /// <summary>
    /// Each weapon has one bit, from sword 1 through staff 128, so a mask such as bow | crossbow
    /// (96) can stand for a set of weapons.
    /// </summary>
    public enum WeaponType
    {
        none,
        sword = 1 << 0,
        mace = 1 << 1,
        battleaxe = 1 << 2,
        spear = 1 << 3,
        polearm = 1 << 4,
        bow = 1 << 5,
        crossbow = 1 << 6,
        staff = 1 << 7
    }
    public enum WorkerType
    {
        miner,
        lumberjack,
    }

}
