/*
 * Registers a new playable survivor with Risk of Rain 2 through BepInEx and R2API by cloning the
 * Huntress body and master prefabs and reshaping them. Awake runs a fixed pipeline: load assets
 * and config, build every skill description from config values, build shared prefabs, clone and
 * restyle the body, register entity states, register the survivor with its display model and
 * skills, and finally install hooks. The shared state is the static characterPrefab, filled by
 * CreatePrefab, and the static description strings, filled by CreateStrings. The registration
 * methods read both and keep modifying characterPrefab, so the steps in Awake cannot be reordered
 * freely. Each of the four skill slots gets one skill def in a one-variant family. The special
 * slot also builds nine aspect skill defs, which it stores on SpecialPickerState.
 */
using BepInEx;
using EntityStates;
using EntityStates.Commando;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired.ComponentControls.Effects;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Xenologist
{
    /// <summary>
    /// Each R2API submodule this plugin calls is declared a hard dependency, so BepInEx loads those
    /// modules first and does not load this plugin when any of them is missing. The
    /// NetworkCompatibility setting below requires every player in a session to run this mod at the
    /// same VERSION.
    /// </summary>
    [BepInDependency("com.bepis.r2api.deployable", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.damagetype", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.skins", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, VERSION)]
    public class MainPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Each prefix wraps an aspect name in a rich-text color tag and ends with ": ". The slot
        /// Setup methods put one in front of each per-aspect description token and in front of each
        /// line of the combined keyword token. Index 0 pairs with NEUTRAL, then BLAZING,
        /// OVERLOADING, GLACIAL, MENDING, MALACHITE, CELESTINE and PERFECTED, and index 8 pairs
        /// with VOIDTOUCHED.
        /// </summary>
        public const string VOIDTOUCHED = "<color=#db71ed>Voidtouched</color>: ";
        public const string PERFECTED = "<color=#394d63>Perfected</color>: ";
        public const string CELESTINE = "<color=#94d7d6>Celestine</color>: ";
        public const string MALACHITE = "<color=#94d39c>Malachite</color>: ";
        public const string MENDING = "<color=#a1e74f>Mending</color>: ";
        public const string GLACIAL = "<color=#d6f6f6>Glacial</color>: ";
        public const string OVERLOADING = "<color=#4262db>Overloading</color>: ";
        public const string BLAZING = "<color=#cb3526>Blazing</color>: ";
        public const string NEUTRAL = "<color=#c7dad8>Neutral</color>: "; //These declare the colored text at the beginning of file-wide strings, this allows them to be referenced elsewhere easily.

        /// <summary>
        /// Used both as the CharacterBody bodyColor and as the SurvivorDef primaryColor, so
        /// changing it recolors the character in both places. Unity Color channels are floats from
        /// 0 to 1, not bytes from 0 to 255.
        /// </summary>
        public static readonly Color characterColor = new Color(0.41569f, 0.85098f, 0.99608f);

        // mod colors
        public static readonly Color neutralColor = new Color(0.7803922f, 0.854902f, 0.8470589f);
        /// <summary>
        /// Per-aspect colors for the same nine aspects as the prefix strings, with channels given
        /// as 0 to 1 floats.
        /// </summary>
        public static readonly Color blazingColor = new Color(0.79608f, 0.20784f, 0.14902f);
        public static readonly Color overloadingColor = new Color(0.25882f, 0.38431f, 0.85882f);
        public static readonly Color glacialColor = new Color(0.5254902f, 0.9098039f, 0.9490196f);
        public static readonly Color mendingColor = new Color(0.63137f, 0.90588f, 0.3098f);
        public static readonly Color malachiteColor = new Color(0.2627451f, 0.5647059f, 0.2980392f);
        public static readonly Color celestineColor = new Color(0.2627451f, 0.6039216f, 0.5803922f);
        public static readonly Color perfectedColor = new Color(0.22353f, 0.30196f, 0.38824f);
        public static readonly Color voidtouchedColor = new Color(0.85882f, 0.44314f, 0.92941f);

        /// <summary>
        /// MODUID, MODNAME and VERSION are the values passed to the BepInPlugin attribute. Because
        /// of the NetworkCompatibility strictness, players whose VERSION differs are treated as
        /// incompatible.
        /// </summary>
        public const string MODUID = "com.Garterio.Xenologist";
        public const string MODNAME = "Xenologist";
        public const string VERSION = "1.0.4";

        public const string SURVIVORNAME = "Xenologist";
        public const string SURVIVORNAMEKEY = "XENO";

        /// <summary>
        /// Body prefab, built once by CreatePrefab. RegisterCharacter and every skill setup method
        /// read and change this same object, so it has to be assigned before they run.
        /// </summary>
        public static GameObject characterPrefab;

        /// <summary>
        /// Language token keys. Each slot has one name key, nine per-aspect description keys
        /// numbered 0 to 8 in prefix order, and one keyword key. The name key is also used as the
        /// SkillDef's skillName.
        /// </summary>
        public const string PRIMARYNAMEKEY = "XENO_PRIMARY_NAME";
        public const string PRIMARY0DESCRIPTIONKEY = "XENO_PRIMARY0_DESCRIPTION";
        public const string PRIMARY1DESCRIPTIONKEY = "XENO_PRIMARY1_DESCRIPTION";
        public const string PRIMARY2DESCRIPTIONKEY = "XENO_PRIMARY2_DESCRIPTION";
        public const string PRIMARY3DESCRIPTIONKEY = "XENO_PRIMARY3_DESCRIPTION";
        public const string PRIMARY4DESCRIPTIONKEY = "XENO_PRIMARY4_DESCRIPTION";
        public const string PRIMARY5DESCRIPTIONKEY = "XENO_PRIMARY5_DESCRIPTION";
        public const string PRIMARY6DESCRIPTIONKEY = "XENO_PRIMARY6_DESCRIPTION";
        public const string PRIMARY7DESCRIPTIONKEY = "XENO_PRIMARY7_DESCRIPTION";
        public const string PRIMARY8DESCRIPTIONKEY = "XENO_PRIMARY8_DESCRIPTION";
        public const string PRIMARYKEYWORD = "XENO_PRIMARY_KEYWORD";
        /// <summary>
        /// Description bodies start as empty strings and are filled only by CreateStrings. A token
        /// registered from them before CreateStrings runs would contain nothing but the colored
        /// prefix.
        /// </summary>
        public static string PRIMARY0DESCRIPTION = "";
        public static string PRIMARY1DESCRIPTION = "";
        public static string PRIMARY2DESCRIPTION = "";
        public static string PRIMARY3DESCRIPTION = "";
        public static string PRIMARY4DESCRIPTION = "";
        public static string PRIMARY5DESCRIPTION = "";
        public static string PRIMARY6DESCRIPTION = "";
        public static string PRIMARY7DESCRIPTION = "";
        public static string PRIMARY8DESCRIPTION = "";

        public const string SECONDARYNAMEKEY = "XENO_SECONDARY_NAME";
        public const string SECONDARY0DESCRIPTIONKEY = "XENO_SECONDARY0_DESCRIPTION";
        public const string SECONDARY1DESCRIPTIONKEY = "XENO_SECONDARY1_DESCRIPTION";
        public const string SECONDARY2DESCRIPTIONKEY = "XENO_SECONDARY2_DESCRIPTION";
        public const string SECONDARY3DESCRIPTIONKEY = "XENO_SECONDARY3_DESCRIPTION";
        public const string SECONDARY4DESCRIPTIONKEY = "XENO_SECONDARY4_DESCRIPTION";
        public const string SECONDARY5DESCRIPTIONKEY = "XENO_SECONDARY5_DESCRIPTION";
        public const string SECONDARY6DESCRIPTIONKEY = "XENO_SECONDARY6_DESCRIPTION";
        public const string SECONDARY7DESCRIPTIONKEY = "XENO_SECONDARY7_DESCRIPTION";
        public const string SECONDARY8DESCRIPTIONKEY = "XENO_SECONDARY8_DESCRIPTION";
        public const string SECONDARYKEYWORD = "XENO_SECONDARY_KEYWORD";
        public static string SECONDARY0DESCRIPTION = "";
        public static string SECONDARY1DESCRIPTION = "";
        public static string SECONDARY2DESCRIPTION = "";
        public static string SECONDARY3DESCRIPTION = "";
        public static string SECONDARY4DESCRIPTION = "";
        public static string SECONDARY5DESCRIPTION = "";
        public static string SECONDARY6DESCRIPTION = "";
        public static string SECONDARY7DESCRIPTION = "";
        public static string SECONDARY8DESCRIPTION = "";

        public const string UTILITYNAMEKEY = "XENO_UTILITY_NAME";
        public const string UTILITY0DESCRIPTIONKEY = "XENO_UTILITY0_DESCRIPTION";
        public const string UTILITY1DESCRIPTIONKEY = "XENO_UTILITY1_DESCRIPTION";
        public const string UTILITY2DESCRIPTIONKEY = "XENO_UTILITY2_DESCRIPTION";
        public const string UTILITY3DESCRIPTIONKEY = "XENO_UTILITY3_DESCRIPTION";
        public const string UTILITY4DESCRIPTIONKEY = "XENO_UTILITY4_DESCRIPTION";
        public const string UTILITY5DESCRIPTIONKEY = "XENO_UTILITY5_DESCRIPTION";
        public const string UTILITY6DESCRIPTIONKEY = "XENO_UTILITY6_DESCRIPTION";
        public const string UTILITY7DESCRIPTIONKEY = "XENO_UTILITY7_DESCRIPTION";
        public const string UTILITY8DESCRIPTIONKEY = "XENO_UTILITY8_DESCRIPTION";
        public const string UTILITYKEYWORD = "XENO_UTILITY_KEYWORD";
        public static string UTILITY0DESCRIPTION = "";
        public static string UTILITY1DESCRIPTION = "";
        public static string UTILITY2DESCRIPTION = "";
        public static string UTILITY3DESCRIPTION = "";
        public static string UTILITY4DESCRIPTION = "";
        public static string UTILITY5DESCRIPTION = "";
        public static string UTILITY6DESCRIPTION = "";
        public static string UTILITY7DESCRIPTION = "";
        public static string UTILITY8DESCRIPTION = "";

        /// <summary>
        /// Only the special slot has per-aspect name keys, because each aspect gets its own
        /// separately named skill def in SpecialSetup.
        /// </summary>
        public const string SPECIALNAMEKEY = "XENO_SPECIAL_NAME";
        public const string SPECIAL0NAMEKEY = "XENO_SPECIAL0_NAME";
        public const string SPECIAL1NAMEKEY = "XENO_SPECIAL1_NAME";
        public const string SPECIAL2NAMEKEY = "XENO_SPECIAL2_NAME";
        public const string SPECIAL3NAMEKEY = "XENO_SPECIAL3_NAME";
        public const string SPECIAL4NAMEKEY = "XENO_SPECIAL4_NAME";
        public const string SPECIAL5NAMEKEY = "XENO_SPECIAL5_NAME";
        public const string SPECIAL6NAMEKEY = "XENO_SPECIAL6_NAME";
        public const string SPECIAL7NAMEKEY = "XENO_SPECIAL7_NAME";
        public const string SPECIAL8NAMEKEY = "XENO_SPECIAL8_NAME";
        public const string SPECIAL0DESCRIPTIONKEY = "XENO_SPECIAL0_DESCRIPTION";
        public const string SPECIAL1DESCRIPTIONKEY = "XENO_SPECIAL1_DESCRIPTION";
        public const string SPECIAL2DESCRIPTIONKEY = "XENO_SPECIAL2_DESCRIPTION";
        public const string SPECIAL3DESCRIPTIONKEY = "XENO_SPECIAL3_DESCRIPTION";
        public const string SPECIAL4DESCRIPTIONKEY = "XENO_SPECIAL4_DESCRIPTION";
        public const string SPECIAL5DESCRIPTIONKEY = "XENO_SPECIAL5_DESCRIPTION";
        public const string SPECIAL6DESCRIPTIONKEY = "XENO_SPECIAL6_DESCRIPTION";
        public const string SPECIAL7DESCRIPTIONKEY = "XENO_SPECIAL7_DESCRIPTION";
        public const string SPECIAL8DESCRIPTIONKEY = "XENO_SPECIAL8_DESCRIPTION";
        public const string SPECIALKEYWORD = "XENO_SPECIAL_KEYWORD";
        public static string SPECIAL0DESCRIPTION = "";
        public static string SPECIAL1DESCRIPTION = "";
        public static string SPECIAL2DESCRIPTION = "";
        public static string SPECIAL3DESCRIPTION = "";
        public static string SPECIAL4DESCRIPTION = "";
        public static string SPECIAL5DESCRIPTION = "";
        public static string SPECIAL6DESCRIPTION = "";
        public static string SPECIAL7DESCRIPTION = "";
        public static string SPECIAL8DESCRIPTION = "";
        /// <summary>
        /// Composite format string with placeholders {0} to {3}, in slot order primary, secondary,
        /// utility, special. Nothing fills it here, so a caller has to pass at least four arguments
        /// to string.Format; with fewer, string.Format throws a FormatException. NewLine is read
        /// once, when the static field is initialized.
        /// </summary>
        public static string TOOLTIPBASE = "<style=cIsDamage>Smart Syringe Shot</style>: {0}"
            + System.Environment.NewLine + "<style=cIsDamage>Samplerang</style>: {1}"
            + System.Environment.NewLine + "<style=cIsDamage>Salvaged Spotter</style>: {2}"
            + System.Environment.NewLine + "<style=cIsDamage>Sample Extraction Shot</style>: {3}";

        /// <summary>
        /// sets up assets, strings, prefabs and states before hooking
        /// </summary>
        private void Awake()
        {
            // The asset bundle loads first because CreatePrefab, RegisterCharacter and every skill
            // setup load sprites, meshes and textures from Assets.MainAssetBundle.
            Assets.PopulateAssets();
            // Config entries must exist before CreateStrings reads their .Value for every
            // description.
            Configs.SetConfigs();
            // CreateStrings must run before RegisterCharacter, because SkillSetup copies the
            // static description fields into language tokens. If the order were reversed, those
            // tokens would hold only the color prefix, since the fields start empty.
            CreateStrings();
            // Shared prefabs are built before CreatePrefab, which reads Prefabs.crosshairPrefab
            // and Prefabs.neutral.
            Prefabs.CreatePrefabs();
            CreatePrefab();
            // States are registered before RegisterCharacter creates the skill defs and picker
            // fields that refer to them.
            RegisterStates();
            RegisterCharacter();
            // Hooks are installed last, after the body, the survivor and the skills all exist.
            Hook.Hooks();
        }
        /// <summary>
        /// Assigns the 36 static description fields, nine aspects for each of the four slots, by
        /// concatenating config values between rich-text style tags. Most values pass through
        /// Mult(100). Others, such as radii, ranges, armor, durations, delays and counts, are
        /// concatenated as stored. The method only builds strings; the slot Setup methods register
        /// them later with LanguageAPI. Because strings are immutable, running this method again
        /// after registration would not change any token that is already registered.
        /// </summary>
        internal static void CreateStrings()
        {
            // Each string is the text that follows an aspect prefix. For example,
            // PRIMARY0DESCRIPTION becomes the Neutral line of the primary keyword panel and the
            // body of the XENO_PRIMARY0_DESCRIPTION token.
            PRIMARY0DESCRIPTION = "Damage reduced by <style=cIsDamage>" + Configs.primaryNeutralDamageReduction.Value.Mult(100) + "%</style> and fire rate increased by <style=cIsDamage>" + Configs.primaryNeutralSpeedIncrease.Value.Mult(100) + "%</style> per sample.";
            PRIMARY1DESCRIPTION = "Inflicts <style=cIsDamage>Burn</style> for <style=cIsDamage>" + Configs.primaryBlazingDamage.Value.Mult(100) + "% damage</style> per sample. Allies gain <style=cIsDamage>" + Configs.primaryBlazingAllyDamage.Value.Mult(100) + "% damage</style> per sample for <style=cIsUtility>6s</style>.";
            PRIMARY2DESCRIPTION = "Bounces between allies and enemies once per sample, giving allies <style=cIsDamage>" + Configs.primaryOverloadingSpeed.Value.Mult(100) + " attack speed</style> per sample for <style=cIsUtility>6s</style>.";
            PRIMARY3DESCRIPTION = "Syringes explode in a <style=cIsUtility>" + Configs.primaryGlacialRadius.Value + "m radius</style> with an additional <style=cIsDamage>" + Configs.primaryGlacialDamageMult.Value.Mult(100) + " damage</style> per sample.";
            PRIMARY4DESCRIPTION = "Gains <style=cIsDamage>" + Configs.primaryMendingLSMult.Value.Mult(100) + "% life steal</style> per sample. Allies are <style=cIsHealing>healed</style> for <style=cIsHealth>" + Configs.primaryMendingAllyHeal.Value.Mult(100) + "% MaxHP</style> per sample.";
            PRIMARY5DESCRIPTION = "Syringes home into enemies and allies, becoming more efficient with more samples. Allies a skull per sample when hit, dealing <style=cIsDamage>"+Configs.primaryMalachiteDamage.Value.Mult(100)+"</style> of their <style=cIsHealth>MaxHP</style> as damage. ";
            PRIMARY6DESCRIPTION = "Enemies are <style=cIsDamage>slowed</style> for <style=cIsDamage>" + Configs.primaryCelestineSlowMult.Value.Mult(100) + "%</style> and lose <style=cIsDamage>" + Configs.primaryCelestineArmorReduction.Value + " armor</style> per sample. Allies gain <style=cIsDamage>invisibility</style> for <style=cIsUtility>1s</style> per sample.";
            PRIMARY7DESCRIPTION = "Enemies and allies hit are <style=cIsDamage>cursed</style> for <style=cIsHealth>" + Configs.primaryPerfectedCurseMult.Value.Mult(100) + "% MaxHP</style> and gain <style=cIsDamage>" + Configs.primaryPerfectedDamageMult.Value.Mult(100) + "% damage</style> per sample, for <style=cIsUtility>10s</style>.";
            PRIMARY8DESCRIPTION = "Syringes have <style=cIsDamage>" + Configs.primaryVoidtouchedKOChance.Value.Mult(100) + "% chance</style> per sample to deal <style=cIsDamage>" + Configs.primaryVoidtouchedKODamage.Value.Mult(100) + "% damage</style>. Allies gain shield for <style=cIsUtility>1s</style> that <style=cIsHealing>blocks</style> incoming damage once.";

            // Secondary lines describe how each aspect changes the boomerang. Several of them also
            // describe an extra effect on recall.
            SECONDARY0DESCRIPTION = "Gains <style=cIsDamage>" + Configs.secondaryNeutralSpeed.Value.Mult(100) + "% velocity</style> per sample.";
            SECONDARY1DESCRIPTION = "Gains a ring of fire that extends by <style=cIsUtility>" + Configs.secondaryBlazingRange.Value + "m</style> per sample. The ring explodes when recalled, <style=cIsDamage>doubling</style> its range and inflicting <style=cIsDamage>" + Configs.secondaryBlazingDamageMult.Value.Mult(100) + "% damage</style> per sample.";
            SECONDARY2DESCRIPTION = "Cooldown is reduced by <style=cIsUtility>" + Configs.secondaryOverloadingCDReduction.Value.Mult(100) + "%</style> per sample. When recalled, dash towards it for <style=cIsUtility>"+Configs.secondaryOverloadingDashMult.Value.Mult(100)+ "% distance</style> per sample, dealing <style=cIsDamage>" + Configs.secondaryOverloadingDashDamageMult.Value.Mult(100) + "% damage</style> to nearby enemies.";
            SECONDARY3DESCRIPTION = "Travel duration is increased by <style=cIsUtility>" + Configs.secondaryGlacialLifetimeMult.Value.Mult(100) + "%</style> per sample, and velocity is reduced by <style=cIsDamage>" + Configs.secondaryGlacialSpeedReduction.Value + "%</style> per sample. When recalled, the velocity reduction is removed.";
            SECONDARY4DESCRIPTION = "Draws enemy aggro in a range of <style=cIsUtility>" + Configs.secondaryMendingRange.Value + "m</style> per sample, increasing their <style=cIsDamage>movement speed</style> by <style=cIsDamage>" + Configs.secondaryMendingSpeedBuff.Value.Mult(100) + "%</style> per sample. When recalled, aggroed enenemies are <style=cIsDamage>sundered</style> for <style=cIsUtility>" + Configs.secondaryMendingWeakenBuffDuration.Value + "s</style>, causing them to take an additional <style=cIsDamage>" + Configs.secondaryMendingWeakenBuff.Value.Mult(100) + "% damage per sample</style>. Sundered enemies drop a <style=cIsHealing>healing orb</style> on death.";
            SECONDARY5DESCRIPTION = "Stops in place at the end of its range for <style=cIsUtility>" + Configs.secondaryMalachiteStopDuration.Value + "s</style>, additionally firing a spike every <style=cIsDamage>" + Configs.secondaryMalachiteFireDelay.Value + "s</style> at the closest enemy for <style=cIsDamage>" + Configs.secondaryMalachiteDamage.Value.Mult(100) + "% damage</style> per sample.";
            SECONDARY6DESCRIPTION = "Draws enemies within <style=cIsUtility>" + Configs.secondaryCelestinePullRadius.Value + "m</style> per sample into its center.";
            SECONDARY7DESCRIPTION = "Rain down a meteor every <style=cIsUtility>" + Configs.secondaryPerfectedFireDelay.Value + "s</style> for <style=cIsDamage>" + Configs.secondaryPerfectedDamage.Value.Mult(100) + "% damage</style>.";
            SECONDARY8DESCRIPTION = "Striking an enemy causes it to disappear and strike the enemy again <style=cIsUtility>" + Configs.secondaryVoidtouchedHitCount.Value + "</style> times.";

            // Utility lines describe what the scan does to the marked enemy under each aspect.
            UTILITY0DESCRIPTION = "Grants <style=cIsDamage>" + Configs.utilityNeutralCrit.Value.Mult(100) + "% critical chance</style> per sample against the marked enemy.";
            UTILITY1DESCRIPTION = "Once per scan, when the scanned enemy is ignited, inflict an additional stack for <style=cIsDamage>" + Configs.utilityBlazingDamage.Value.Mult(100) + "% damage</style> per sample.";
            UTILITY2DESCRIPTION = "The scanned enemy gains a <style=cIsDamage>"+Configs.utilityOverloadingLightningChance.Value.Mult(100)+"% chance</style> per sample to arc lightning to enemies within <style=cIsUtility>"+ Configs.utilityOverloadingLightningRange.Value + "m</style> for <style=cIsDamage>" + Configs.utilityOverloadingLightningDamage.Value.Mult(100) + "% damage</style> per sample.";
            UTILITY3DESCRIPTION = "Has a <style=cIsDamage>"+Configs.utilityGlacialFreezeChance.Value.Mult(100)+"% chance</style> per sample to <style=cIsDamage>freeze</style> the enemy on scan.";
            UTILITY4DESCRIPTION = "The scanned enemy's health is leeched off for <style=cIsDamage>"+ Configs.utilityMendingDamage.Value.Mult(100) + "% damage</style> each second, <style=cIsHealing>healing</style> Xenologist for <style=cIsDamage>" + Configs.utilityMendingHeal.Value.Mult(100) + "%</style> of the total damage done on recall.";
            UTILITY5DESCRIPTION = "When scanned, fire a homing spike per sample from the enemy for <style=cIsDamage>" + Configs.utilityMalachiteDamage.Value.Mult(100) + "% damage</style>.";
            UTILITY6DESCRIPTION = "Has a <style=cIsDamage>" + Configs.utilityCelestineChance.Value.Mult(100) + "% chance</style> to <style=cIsDamage>blind</style>, making it unable to attack.";
            UTILITY7DESCRIPTION = "The scanned enemy receives and deals an increased <style=cIsDamage>" + Configs.utilityPerfectedDMGMult.Value.Mult(100) + "% damage</style> per sample.";
            UTILITY8DESCRIPTION = "Has a <style=cIsDamage>" + Configs.utilityVoidtouchedChance.Value.Mult(100) + "% chance</style> per sample to <style=cIsDamage>infest</style> the enemy on scan, converting them to your side.";

            // The Slayer tag for the neutral special is added in SpecialSetup, not in this string.
            // The combined keyword token therefore uses this text without it.
            SPECIAL0DESCRIPTION = "Fire a <style=cIsDamage>piercing</style> beam for <style=cIsDamage>" + Configs.specialNeutralDamage.Value.Mult(100) + "% damage</style>, extracting <style=cIsDamage>3</style> samples from slain <style=cIsDamage>elites</style>.";
            SPECIAL1DESCRIPTION = "Create a cone of fire that hits <style=cIsDamage>" + Configs.specialBlazingHitCount.Value + "x</style> for a total of <style=cIsDamage>" + Configs.specialBlazingDamage.Value.Mult(100) + "% damage</style>, <style=cIsDamage>burning</style> for <style=cIsDamage>" + Configs.specialBlazingBurnDamage.Value.Mult(100) + "% damage</style> on each hit.";
            SPECIAL2DESCRIPTION = "Dash forward, <style=cIsDamage>lightning striking</style> nearby enemies for <style=cIsDamage>" + Configs.specialOverloadingDamage.Value.Mult(100) + "% damage</style>.";
            SPECIAL3DESCRIPTION = "Target an area to create a <style=cIsUtility>" + Configs.specialGlacialRadius.Value + "m</style> radial blast for <style=cIsDamage>" + Configs.specialGlacialDamage.Value.Mult(100) + "% damage</style>, <style=cIsUtility>freezing</style> all enemies hit.";
            SPECIAL4DESCRIPTION = "<style=cIsHealing>Heal</style> nearby allies for <style=cIsHealing>" + Configs.specialMendingHeal.Value.Mult(100) + "% MaxHP</style>.";
            SPECIAL5DESCRIPTION = "Knock nearby enemies away, dealing <style=cIsDamage>" + Configs.specialMalachiteDamage.Value.Mult(100) + "% damage</style> every <style=cIsUtility>" + Configs.specialMalachiteRate.Value + "s</style> while in the air.";
            SPECIAL6DESCRIPTION = "Create a spectral field around you, granting <style=cIsHealing>" + Configs.specialCelestineArmor.Value + " armor</style> and <style=cIsUtility>"+Configs.specialCelestineSpeed.Value.Mult(100)+"% movement speed</style> to you and all nearby allies for <style=cIsUtility>" + Configs.specialCelestineDuration.Value + "s</style>.";
            SPECIAL7DESCRIPTION = "Instantly <style=cIsDamage>execute</style> an enemy at <style=cIsHealth>" + Configs.specialPerfectedExecuteThreshold.Value.Mult(100) + "%</style> health or lower. If used when you are at <style=cIsHealth>" + Configs.specialPerfectedExecuteThreshold.Value.Mult(100) + "%</style> health or lower, execute <style=cIsHealth>yourself</style> instead.";
            // The 18m radius is literal text. In this line only specialVoidtouchedHPLeft comes
            // from config.
            SPECIAL8DESCRIPTION = "Create a void implosion around you instantly <style=cIsDamage>executing</style> any entity within <style=cIsUtility>18m</style>, and bringing your own health down to <style=cIsHealth>" + Configs.specialVoidtouchedHPLeft.Value + "</style>.";
        }

        /// <summary>
        /// Builds the survivor body by cloning the Huntress body prefab and rewriting the clone in
        /// place: stats, model materials and meshes, chest decorations, a single default skin,
        /// extra state machines and a dash hitbox. It then registers the body. WaitForCompletion
        /// blocks until the addressable asset has loaded, so all of this runs synchronously inside
        /// Awake. Passing true as the last InstantiateClone argument asks PrefabAPI to register the
        /// clone for networking.
        /// </summary>
        internal static void CreatePrefab()
        {
            GameObject huntressBody = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Huntress/HuntressBody.prefab").WaitForCompletion();
            characterPrefab = PrefabAPI.InstantiateClone(huntressBody, "XenologistBody", true);
            // Unity defers Destroy to the end of the frame, so the tracker component still exists
            // for the rest of this method.
            UnityEngine.Object.Destroy(characterPrefab.GetComponent<HuntressTracker>()); //Huntress has a tracker component on its body that messes with the scepter skill.

            // With localPlayerAuthority set, the owning client's NetworkIdentity has authority
            // over this body, the same as for other player-controlled bodies.
            characterPrefab.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
            characterPrefab.AddComponent<XenoSampleBehaviour>(); //Base implementation of my custom moveset.
            characterPrefab.AddComponent<SpecialExecuteTracker>(); //Base implementation of my custom moveset.
            CharacterBody body = characterPrefab.GetComponent<CharacterBody>();
            // Setting name on a component renames its GameObject, here to the same name the clone
            // was given.
            body.name = "XenologistBody";
            // These tokens are registered in RegisterCharacter through LanguageAPI.
            body.baseNameToken = "XENO_NAME";
            body.subtitleNameToken = "XENO_SUBTITLE";

            // This is a plain assignment, not a bitwise OR. It replaces every body flag copied
            // from the Huntress with ImmuneToExecutes alone.
            body.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;
            // This read is why Prefabs.CreatePrefabs has to run before CreatePrefab.
            body._defaultCrosshairPrefab = Prefabs.crosshairPrefab;
            body.portraitIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("portrait").texture; //Loaded texture instead of sprite so it isn't weird and grey.

            // Base stats plus growth per level. A stat is base + growth × (level − 1), so at level
            // 5 max health is 130 + 39 × 4 = 286 and base damage is 14 + 2.8 × 4 = 25.2, before
            // items or buffs. Stats not set here, such as armor or jump power, keep the values
            // copied from the Huntress.
            body.baseMaxHealth = 130f;
            body.levelMaxHealth = 39f;
            body.baseRegen = 1.5f;
            body.levelRegen = 0.33f;
            body.baseDamage = 14f;
            body.baseMoveSpeed = 8f;
            body.levelDamage = 2.8f;
            body.bodyColor = characterColor;

            HealthComponent healthComponent = characterPrefab.GetComponent<HealthComponent>();
            healthComponent.health = body.baseMaxHealth; //Annoying health display fix.
            // Shield and barrier on the prefab are zeroed as well, so the starting values show
            // only baseMaxHealth.
            healthComponent.shield = 0f;
            healthComponent.barrier = 0f;

            ModelLocator modelLocator = characterPrefab.GetComponent<ModelLocator>(); //We're swapping out the meshes of a huntress instead of using a custom model.
            // modelTransform is the root of the cloned Huntress model. All the visual edits inside
            // the block below hang off it.
            GameObject modelBase = modelLocator.modelTransform.gameObject;
            if (modelBase)
            {
                // One shared material is built from the bundle's diffuse and emission textures.
                // The bow, the body and both chest rings all use it.
                Material xenoMat = Utils.InstantiateMaterial(
                    Assets.MainAssetBundle.LoadAsset<Texture2D>("xeno_d"),
                    Color.cyan,
                    4f,
                    Assets.MainAssetBundle.LoadAsset<Texture2D>("xeno_e"));
                
                // Both start as null and are filled only when a renderer with that exact name is
                // found. The RendererInfo and MeshReplacement arrays below use them, so a renderer
                // that is not found leaves a null entry in the skin.
                SkinnedMeshRenderer bow = null;
                SkinnedMeshRenderer bodyMesh = null;
                foreach (SkinnedMeshRenderer renderer in modelBase.GetComponentsInChildren<SkinnedMeshRenderer>(true)) //Deactivates everything except for the huntress' bow and body..
                {
                    // Renderers are matched by exact GameObject name. The true passed to
                    // GetComponentsInChildren includes inactive children, so hidden Huntress parts
                    // are found and disabled as well.
                    string name = renderer.name;
                    if(name == "BowMesh")
                    {
                        bow = renderer;
                        renderer.material = xenoMat;
                        continue;
                    }
                    if (name == "HuntressMesh")
                    {
                        bodyMesh = renderer;
                        renderer.material = xenoMat;
                        continue;
                    }
                    // Every other skinned mesh is deactivated, not destroyed. It stays on the
                    // prefab but is not drawn.
                    renderer.gameObject.SetActive(false);
                }


                // FindChild returns null for names the ChildLocator does not know, so the Huntress
                // model has to provide "Muzzle" and "Chest" for the lines below.
                ChildLocator childLocator = modelBase.GetComponent<ChildLocator>();

                // Moves the existing muzzle to a new local offset relative to its parent
                // transform.
                childLocator.FindChild("Muzzle").localPosition = new Vector3(0,-0.106f,-0.15f);
                GameObject coneMuzzle = new GameObject("ConeMuzzle");
                coneMuzzle.transform.SetParent(childLocator.FindChild("Muzzle")); //Attaches a muzzle point into a muzzle to help center the matching childlocator search for the cones of the special and utility.
                // With a zero local offset, ConeMuzzle sits exactly on the moved muzzle. As a
                // child it follows the muzzle whenever the model moves.
                coneMuzzle.transform.localPosition = Vector3.zero;


                
                Transform chest = childLocator.FindChild("Chest"); //This is the whole display samples code that spawns new objects onto a childlocator point.
                // Parenting the instance to the chest bone makes the decoration part of
                // characterPrefab, so every body spawned from the prefab carries it.
                GameObject samples = UnityEngine.Object.Instantiate(Assets.MainAssetBundle.LoadAsset<GameObject>("displaySamples"), chest);
                samples.transform.localPosition = new Vector3(0, 0.2f, -0.3f);
                samples.transform.localScale = Vector3.one;
                samples.transform.localRotation = Quaternion.identity;
                // Only the first child of the sample display gets this extra −45 rotation about
                // its forward axis. The per-mesh rotations in the loop below are added on top of
                // it.
                Utils.AddRotationComponent(samples.transform.GetChild(0).gameObject, -45f, RotateAroundAxis.RotationAxis.Forward);
                
                foreach (MeshRenderer renderer in samples.GetComponentsInChildren<MeshRenderer>()) //Assigns random rotations for each mesh.
                {
                    // RoR2Application.rng is drawn here, once, while the prefab is built, not each
                    // time a body spawns. Each mesh gets three rotation components, on the right,
                    // up and forward axes, each with its own random value between −120 and 120.
                    Utils.AddRotationComponent(renderer.gameObject, RoR2.RoR2Application.rng.RangeFloat(-120, 120), RotateAroundAxis.RotationAxis.Right);
                    Utils.AddRotationComponent(renderer.gameObject, RoR2.RoR2Application.rng.RangeFloat(-120, 120), RotateAroundAxis.RotationAxis.Up);
                    Utils.AddRotationComponent(renderer.gameObject, RoR2.RoR2Application.rng.RangeFloat(-120, 120), RotateAroundAxis.RotationAxis.Forward);
                    // Every sample mesh starts with the neutral material from Prefabs.
                    renderer.material = Prefabs.neutral;
                }

                GameObject rings = UnityEngine.Object.Instantiate(Assets.MainAssetBundle.LoadAsset<GameObject>("rotatingMeshes"), chest); //Spawns the double spinning ring on the chest.
                rings.transform.localPosition = new Vector3(0, 0.2f, -0.25f);
                rings.transform.localScale = Vector3.one;
                rings.transform.localRotation = Quaternion.identity;
                // The rings asset must contain at least two MeshRenderers, because indices 0 and 1
                // are read directly. With fewer renderers these lines throw
                // IndexOutOfRangeException.
                var ringRenderers = rings.GetComponentsInChildren<MeshRenderer>();
                ringRenderers[0].material = xenoMat;
                ringRenderers[1].material = xenoMat;
                // The rotation goes on each ring's parent, not on the renderer itself, so each
                // ring turns about its parent's pivot. The two rings get opposite signs, −120 and
                // 80, on the same forward axis.
                Utils.AddRotationComponent(ringRenderers[0].transform.parent.gameObject, -120, RotateAroundAxis.RotationAxis.Forward);
                Utils.AddRotationComponent(ringRenderers[1].transform.parent.gameObject, 80, RotateAroundAxis.RotationAxis.Forward);
                

                UnityEngine.Object.Destroy(modelBase.GetComponent<AnimationEvents>()); //Animation events are not needed as the behaviours using them are no longer used.

                



                CharacterModel characterModel = modelBase.GetComponent<CharacterModel>();
                ModelSkinController skinController = modelBase.GetComponent<ModelSkinController>();
                
                // Four renderers are listed: the bow, the body and the two rings. All use xenoMat
                // with shadows on, and ignoreOverlays is false, so overlay materials can be drawn
                // on each of them.
                CharacterModel.RendererInfo[] baseRendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = xenoMat,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = bow
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = xenoMat,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = bodyMesh
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = xenoMat,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = ringRenderers[0]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = xenoMat,
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = ringRenderers[1]
                    }
                };


                // Swaps the geometry of the two kept Huntress renderers for meshes from the
                // bundle. The rings are new objects and carry their own meshes, so they need no
                // replacement.
                SkinDef.MeshReplacement[] baseMeshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = Assets.MainAssetBundle.LoadAsset<Mesh>("bowMesh"),
                        renderer = bow
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = Assets.MainAssetBundle.LoadAsset<Mesh>("xenoMesh"),
                        renderer = bodyMesh
                    }
                };

                // The skin icon is generated from four colors. BaseSkins is empty, so nothing is
                // inherited from the Huntress skins. The other empty arrays mean this skin
                // activates no extra objects and replaces no projectile ghosts or minion skins.
                SkinDefInfo skinDefInfo = new SkinDefInfo
                {
                    Icon = Skins.CreateSkinIcon(Color.cyan, new Color(0.223529f, 0.317647f, 0.290195f), new Color(0.431372f, 0.431372f, 0.431372f), new Color(0.168625f, 0.168625f, 0.168625f)),
                    Name = "Default",
                    NameToken = "Default",
                    RootObject = modelBase,
                    BaseSkins = Array.Empty<SkinDef>(),
                    GameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>(),
                    RendererInfos = baseRendererInfos,
                    MeshReplacements = baseMeshReplacements,
                    ProjectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>(),
                    MinionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>()
                };

                SkinDef defaultSkin = Skins.CreateNewSkinDef(skinDefInfo);

                // Assigning a new one-element array drops every Huntress skin, leaving Default as
                // the only skin.
                skinController.skins = new SkinDef[] { defaultSkin };
            }
            // This runs outside the model block. The first EntityStateMachine on the prefab,
            // cloned from the Huntress, gets CharacterMain as its main state.
            EntityStateMachine entityStateMachine = body.GetComponent<EntityStateMachine>();
            entityStateMachine.mainStateType = new SerializableEntityStateType(typeof(CharacterMain));

            CharacterDeathBehavior characterDeathBehavior = characterPrefab.GetComponent<CharacterDeathBehavior>();
            // This lookup also runs before the extra machines are added below, so the death state
            // is set on that same first machine.
            characterDeathBehavior.deathStateMachine = characterPrefab.GetComponent<EntityStateMachine>();
            characterDeathBehavior.deathState = new SerializableEntityStateType(typeof(DeathState));


            // Three extra state machines are added, each identified by its customName. Skill defs
            // choose their machine through activationStateMachineName, so "Boomerang" and "Drone"
            // must exactly match the names used in SecondarySetup and UtilitySetup. Boomerang and
            // Drone sit in Idle until a skill sets their state.
            EntityStateMachine boomerangState = characterPrefab.AddComponent<EntityStateMachine>();
            boomerangState.customName = "Boomerang";
            boomerangState.initialStateType = new SerializableEntityStateType(typeof(EntityStates.Idle));
            boomerangState.mainStateType = new SerializableEntityStateType(typeof(EntityStates.Idle));

            // SpecialPicker uses SpecialPickerState as both its initial and its main state, so it
            // enters that state when the body spawns and has it as its resting state.
            EntityStateMachine specialPickerState = characterPrefab.AddComponent<EntityStateMachine>();
            specialPickerState.customName = "SpecialPicker";
            specialPickerState.initialStateType = new SerializableEntityStateType(typeof(SpecialPickerState));
            specialPickerState.mainStateType = new SerializableEntityStateType(typeof(SpecialPickerState));

            EntityStateMachine droneState = characterPrefab.AddComponent<EntityStateMachine>(); //Drone state machine.
            droneState.customName = "Drone";
            droneState.initialStateType = new SerializableEntityStateType(typeof(EntityStates.Idle));
            droneState.mainStateType = new SerializableEntityStateType(typeof(EntityStates.Idle));


            // NetworkStateMachine syncs the machines listed in its stateMachines array. The three
            // new machines are appended after the existing ones so their states are networked too.
            // Arrays have a fixed size, so the code goes through a List and converts back.
            NetworkStateMachine networkStateMachine = body.GetComponent<NetworkStateMachine>();
            List<EntityStateMachine> list = networkStateMachine.stateMachines.ToList();
            list.Add(boomerangState);
            list.Add(specialPickerState);
            list.Add(droneState);
            networkStateMachine.stateMachines = list.ToArray();


            Transform dashHitbox = Array.Find(modelBase.GetComponentsInChildren<HurtBox>(), x => x.name.Contains("Temp")).transform; //Tempbox shares a similar shape to what would be a lungebox.
            // Array.Find in the lookup above returns null if no HurtBox name contains "Temp", and
            // reading .transform on null would then throw. The new "Dash" hitbox is 5 × 5 × 5.8
            // and sits 1 unit forward on local z from that hurtbox.
            Utils.CreateHitbox("Dash", dashHitbox, new Vector3(5, 5, 5.8f)).transform.localPosition = new Vector3(0f, 0f, 1f);
            ContentAddition.AddBody(characterPrefab); //The last thing called in prefab, adds it to the game basically making it mostly functional.
        }

        /// <summary>
        /// Registers what players see: language tokens for the name, subtitle and outros, the
        /// character-select display model with a background effect, the SurvivorDef, the skills,
        /// and an AI master cloned from the Huntress master. It runs after CreatePrefab, because it
        /// reads characterPrefab, and after RegisterStates, because the skill defs it creates refer
        /// to those states.
        /// </summary>
        private void RegisterCharacter()
        {
            // The description token is four copies of the same styled marker joined by NewLine.
            string desc = "<style=cSub>\r\n\r\n< ! > " + Environment.NewLine + "<style=cSub>\r\n\r\n< ! > " + Environment.NewLine +
"<style=cSub>\r\n\r\n< ! > " + Environment.NewLine + "<style=cSub>\r\n\r\n< ! > ";
            string outro = "..and so she left, in the search for new extraterrestrials to study.";
            string outroFailure = "..and so she vanished, her endless research finally come to an end.";
            // These keys must match the tokens set on the body (XENO_NAME, XENO_SUBTITLE) and on
            // the SurvivorDef below (XENO_DESCRIPTION, XENO_OUTRO, XENO_FAIL).
            LanguageAPI.Add("XENO_NAME", "Xenologist");
            LanguageAPI.Add("XENO_DESCRIPTION", desc);
            LanguageAPI.Add("XENO_SUBTITLE", "Specialized Researcher");
            LanguageAPI.Add("XENO_OUTRO", outro);
            LanguageAPI.Add("XENO_FAIL", outroFailure);

            GameObject displayPrefab = Utils.NewDisplayModel(characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject, "XenologistDisplay"); //Spawns a new display prefab.
            Animator animator = displayPrefab.GetComponentInChildren<Animator>();
            UnityEngine.Object.Destroy(displayPrefab.GetComponentInChildren<AnimationEvents>());
            UnityEngine.Object.Destroy(displayPrefab.GetComponentInChildren<HurtBoxGroup>());
            // GetChild(0) expects the model to be the first child of the display root. The model
            // is raised 0.1 units and turned 10 degrees about Y for the select screen.
            Transform model = displayPrefab.transform.GetChild(0);
            model.localPosition = new Vector3(0, 0.1f, 0);
            model.localRotation = Quaternion.Euler(0, 10, 0);
            // AimAnimator is fetched from the Animator's own GameObject, so both components have
            // to sit on the same object.
            animator.GetComponent<AimAnimator>().enableAimWeight = true;

            model.gameObject.AddComponent<DisplayBehaviour>().model = model.GetComponent<CharacterModel>(); //Attaches display behaviour to it, display behaviours control what colors stuffs have.

            // Copies child index 2 of the base-game knockup projectile prefab under the display as
            // a background effect. The index is positional, so it depends on that prefab's child
            // order. Instantiate makes a copy, so the changes below affect only the copy, not the
            // loaded asset.
            GameObject inst = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/RoboBallBoss/RoboBallDelayKnockupProjectile.prefab").WaitForCompletion().transform.GetChild(2).gameObject, displayPrefab.transform);
            inst.transform.localPosition = new Vector3(0, 0.1f, 0);

            UnityEngine.Rendering.PostProcessing.PostProcessVolume processVolume = inst.GetComponentInChildren<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
            // The volume's profile is replaced with a base-game post-process profile, and
            // sharedProfile is set to the same object so both properties refer to it.
            processVolume.profile = Addressables.LoadAssetAsync<UnityEngine.Rendering.PostProcessing.PostProcessProfile>("RoR2/Base/title/PostProcessing/ppLocalElectricWorm.asset").WaitForCompletion();
            processVolume.sharedProfile = processVolume.profile;
            Light light = inst.GetComponentInChildren<Light>();
            // Both components are removed, which leaves the light with the fixed range of 10,
            // intensity of 50 and point type set below.
            UnityEngine.Object.Destroy(light.GetComponent<LightIntensityCurve>());
            UnityEngine.Object.Destroy(light.GetComponent<LightScaleFromParent>());
            light.range = 10f;
            light.intensity = 50f;
            light.type = LightType.Point;

            // Every particle system in the effect first gets the same settings: looping, play on
            // awake, a 1 s duration, hierarchy scaling and 15 particles per second. Systems are
            // then adjusted by name, and any name not matched keeps only these settings.
            // MainModule, EmissionModule and ShapeModule are struct handles that write straight
            // into the particle system, which is why assigning to these local copies takes effect.
            // Hierarchy scaling is what lets the transform scales set below resize the particles.
            foreach (ParticleSystem particle in inst.GetComponentsInChildren<ParticleSystem>())
            {
                string name = particle.name;
                ParticleSystem.MainModule module = particle.main;
                module.loop = true;
                module.playOnAwake = true;
                module.duration = 1f;
                module.scalingMode = ParticleSystemScalingMode.Hierarchy;
                ParticleSystem.EmissionModule emission = particle.emission;
                emission.rateOverTime = 15f;
                ParticleSystemRenderer renderer = particle.GetComponent<ParticleSystemRenderer>();

                // Systems named Rings are told apart by sibling index. Index 0 is scaled to 5 × 5
                // × 1. Any other index gets a 2 s duration and is scaled to 1 × 1 × 4. Both kinds
                // emit 5 per second.
                if (name == "Rings")
                {
                    emission.rateOverTime = 5f;
                    if(particle.transform.GetSiblingIndex() == 0)
                    {
                        particle.transform.localScale = new Vector3(5, 5, 1);
                    }
                    else
                    {
                        module.duration = 2f;
                        particle.transform.localScale = new Vector3(1, 1, 4);
                    }
                    continue;
                }

                // Only the renderer is disabled, so the system keeps simulating without drawing
                // anything. FloorDust and HarshGlow below are handled the same way.
                if(name == "SquareParticles")
                {
                    renderer.enabled = false;
                    continue;
                }

                // 3DDebris emits 5 per second with a base-game material and is shrunk to 0.2 × 0.2
                // × 0.1.
                if(name == "3DDebris")
                {
                    emission.rateOverTime = 5f;
                    renderer.material = Addressables.LoadAssetAsync<Material>("RoR2/Base/LunarGolem/matLunarGolemChargeGlow.mat").WaitForCompletion();
                    particle.transform.localScale = new Vector3(0.2f, 0.2f, 0.1f);
                    continue;
                }

                if(name == "FloorDust" || name == "HarshGlow")
                {
                    renderer.enabled = false;
                    continue;
                }

                // This is the last check, so it needs no continue. It shrinks the particles to 0.2
                // scale, widens the emission shape radius to 4, and raises the system one unit.
                if(name == "SquareParticles, Big")
                {
                    particle.transform.localScale = Vector3.one * 0.2f;
                    ParticleSystem.ShapeModule shape = particle.shape;
                    shape.radius = 4;
                    particle.transform.localPosition = new Vector3(0, 1, 0);
                }
            }

            // The SurvivorDef ties together the body, the display prefab, the tokens and the
            // color. A null unlockableDef makes the survivor selectable without an unlock.
            SurvivorDef survivorDef = UnityEngine.ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = "XENO_NAME";
            survivorDef.unlockableDef = null;
            survivorDef.descriptionToken = "XENO_DESCRIPTION";
            survivorDef.primaryColor = characterColor;
            survivorDef.bodyPrefab = characterPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.outroFlavorToken = "XENO_OUTRO";
            survivorDef.desiredSortPosition = 69f;
            survivorDef.mainEndingEscapeFailureFlavorToken = "XENO_FAIL";
            ContentAddition.AddSurvivorDef(survivorDef);


            // SkillSetup removes and rebuilds the GenericSkill components on characterPrefab, the
            // same object the SurvivorDef refers to.
            SkillSetup();


            // An AI master cloned from the Huntress monster master is pointed at the new body. The
            // assignment after AddMaster still affects the registered prefab, because both lines
            // work on the same object.
            GameObject huntressMaster = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Huntress/HuntressMonsterMaster.prefab").WaitForCompletion();
            GameObject masterPrefab = PrefabAPI.InstantiateClone(huntressMaster, "XenologistMaster", true);
            ContentAddition.AddMaster(masterPrefab);

            CharacterMaster master = masterPrefab.GetComponent<CharacterMaster>();
            master.bodyPrefab = characterPrefab;
        }
        /// <summary>
        /// Registers with ContentAddition every EntityState type used by the skill defs, the picker
        /// fields, the added state machines and the prefab's main state, so each one is known to
        /// the game's entity state catalog. The out value that reports whether each type was added
        /// is discarded.
        /// </summary>
        private void RegisterStates()
        {
            ContentAddition.AddEntityState<Primary>(out _);
            ContentAddition.AddEntityState<Secondary>(out _);
            ContentAddition.AddEntityState<SecondaryInputWait>(out _);
            ContentAddition.AddEntityState<SecondaryRecall>(out _);
            ContentAddition.AddEntityState<Utility>(out _);
            ContentAddition.AddEntityState<Special>(out _);
            ContentAddition.AddEntityState<SpecialPickerState>(out _);
            ContentAddition.AddEntityState<SpecialNeutral>(out _);
            ContentAddition.AddEntityState<SpecialBlazing>(out _);
            ContentAddition.AddEntityState<SpecialOverloading>(out _);
            ContentAddition.AddEntityState<SpecialGlacial>(out _);
            ContentAddition.AddEntityState<SpecialMending>(out _);
            ContentAddition.AddEntityState<SpecialMalachite>(out _);
            ContentAddition.AddEntityState<SpecialCelestine>(out _);
            ContentAddition.AddEntityState<SpecialPerfected>(out _);
            ContentAddition.AddEntityState<SpecialVoidtouched>(out _);
            ContentAddition.AddEntityState<CharacterMain>(out _);

            ContentAddition.AddEntityState<AIFolowProjectileState>(out _);
            ContentAddition.AddEntityState<DroneScanState>(out _);
        }

        /// <summary>
        /// Replaces the inherited Huntress skills with this survivor's own. The passive is set
        /// first, then one GenericSkill is added per slot in the order primary, secondary, utility,
        /// special.
        /// </summary>
        private void SkillSetup()
        {
            foreach (GenericSkill obj in characterPrefab.GetComponentsInChildren<GenericSkill>()) //Purging all default skills..
            {
                // DestroyImmediate removes each component at once. A deferred Destroy would leave
                // the old GenericSkill components on the prefab alongside the new ones until the
                // end of the frame.
                UnityEngine.Object.DestroyImmediate(obj);
            }
            PassiveSetup();
            PrimarySetup();
            SecondarySetup();
            UtilitySetup();
            SpecialSetup();
        }

        /// <summary>
        /// The passive is display data only, written to the SkillLocator: name, description and
        /// icon. No GenericSkill is added for it.
        /// </summary>
        private void PassiveSetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("XENO_PASSIVE_NAME", "Alien Research");
            LanguageAPI.Add("XENO_PASSIVE_DESCRIPTION", "Become imbued with Aspects by collecting <style=cIsDamage>Samples</style>, enhancing your abilities. Collecting <style=cIsDamage>10</style> of the same sample grants you its <style=cIsDamage>aspect</style> and replaces your <style=cIsUtility>special skill</style> with a matching version. You start with 10 <color=#c7dad8>Neutral</color> samples.");

            skillLocator.passiveSkill.enabled = true;
            skillLocator.passiveSkill.skillNameToken = "XENO_PASSIVE_NAME";
            skillLocator.passiveSkill.skillDescriptionToken = "XENO_PASSIVE_DESCRIPTION";
            skillLocator.passiveSkill.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("passive");

        }

        /// <summary>
        /// Registers the primary's tokens and one skill def on the "Weapon" state machine, then
        /// wraps the def in a one-variant SkillFamily bound to a new GenericSkill. The base
        /// description multiplies by 100f directly, so a primaryBaseDamage of 0.8 is shown as 80%
        /// damage. The nine aspect tokens pair index n with the nth prefix, and PRIMARYKEYWORD
        /// joins all nine on separate lines so the keyword panel lists every aspect.
        /// </summary>
        private void PrimarySetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add(PRIMARYNAMEKEY, "Smart Syringe Shot");
            LanguageAPI.Add("XENOBASE_PRIMARY_DESCRIPTION", "Fire syringes for <style=cIsDamage>" + (Configs.primaryBaseDamage.Value * 100f) + "% damage</style>, which inject enemies with harmful chemicals and allies with helpful ones.");
            LanguageAPI.Add(PRIMARY0DESCRIPTIONKEY, NEUTRAL+PRIMARY0DESCRIPTION);
            LanguageAPI.Add(PRIMARY1DESCRIPTIONKEY, BLAZING+PRIMARY1DESCRIPTION);
            LanguageAPI.Add(PRIMARY2DESCRIPTIONKEY, OVERLOADING+PRIMARY2DESCRIPTION);
            LanguageAPI.Add(PRIMARY3DESCRIPTIONKEY, GLACIAL+PRIMARY3DESCRIPTION);
            LanguageAPI.Add(PRIMARY4DESCRIPTIONKEY, MENDING+PRIMARY4DESCRIPTION);
            LanguageAPI.Add(PRIMARY5DESCRIPTIONKEY, MALACHITE+PRIMARY5DESCRIPTION);
            LanguageAPI.Add(PRIMARY6DESCRIPTIONKEY, CELESTINE+PRIMARY6DESCRIPTION);
            LanguageAPI.Add(PRIMARY7DESCRIPTIONKEY, PERFECTED+PRIMARY7DESCRIPTION);
            LanguageAPI.Add(PRIMARY8DESCRIPTIONKEY, VOIDTOUCHED+PRIMARY8DESCRIPTION);
            LanguageAPI.Add(PRIMARYKEYWORD, NEUTRAL+PRIMARY0DESCRIPTION+Environment.NewLine+
                BLAZING + PRIMARY1DESCRIPTION + Environment.NewLine +
                OVERLOADING + PRIMARY2DESCRIPTION + Environment.NewLine +
                GLACIAL + PRIMARY3DESCRIPTION + Environment.NewLine +
                MENDING + PRIMARY4DESCRIPTION + Environment.NewLine +
                MALACHITE + PRIMARY5DESCRIPTION + Environment.NewLine +
                CELESTINE + PRIMARY6DESCRIPTION + Environment.NewLine +
                PERFECTED + PRIMARY7DESCRIPTION + Environment.NewLine +
                VOIDTOUCHED + PRIMARY8DESCRIPTION);
            // Max stock, required stock and stock consumed are all zero and the recharge interval
            // is zero, so the skill never waits on stock. mustKeyPress false lets it keep
            // activating while the key is held.
            XenoSkillDef primarySkillDef = UnityEngine.ScriptableObject.CreateInstance<XenoSkillDef>();
            primarySkillDef.activationState = new SerializableEntityStateType(typeof(Primary));
            primarySkillDef.activationStateMachineName = "Weapon";
            primarySkillDef.baseMaxStock = 0;
            primarySkillDef.baseRechargeInterval = 0f;
            primarySkillDef.beginSkillCooldownOnSkillEnd = true;
            primarySkillDef.canceledFromSprinting = false;
            primarySkillDef.fullRestockOnAssign = true;
            primarySkillDef.interruptPriority = InterruptPriority.Any; //Can always switch states.
            primarySkillDef.isCombatSkill = true;
            primarySkillDef.mustKeyPress = false;
            primarySkillDef.cancelSprintingOnActivation = true;
            primarySkillDef.rechargeStock = 0;
            primarySkillDef.requiredStock = 0;
            primarySkillDef.stockToConsume = 0;
            primarySkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("primary");
            primarySkillDef.skillDescriptionToken = "XENOBASE_PRIMARY_DESCRIPTION";
            primarySkillDef.skillName = PRIMARYNAMEKEY;
            primarySkillDef.skillNameToken = PRIMARYNAMEKEY;
            primarySkillDef.keywordTokens = new string[] { PRIMARYKEYWORD };
            ContentAddition.AddSkillDef(primarySkillDef);

            skillLocator.primary = characterPrefab.AddComponent<GenericSkill>(); //Skill creation code that uses a skilldef to make it functional.

            // The family is created and written into GenericSkill's private _skillFamily field by
            // reflection (SetFieldValue from R2API.Utils). It is then read back through the public
            // skillFamily property, so the variant written next goes into the same object the
            // component uses. The family has a single variant.
            SkillFamily primaryFamily = UnityEngine.ScriptableObject.CreateInstance<SkillFamily>();
            primaryFamily.variants = new SkillFamily.Variant[1];
            skillLocator.primary.SetFieldValue("_skillFamily", primaryFamily);
            SkillFamily primarySkillFamily = skillLocator.primary.skillFamily;
            primarySkillFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = primarySkillDef,
                viewableNode = new ViewablesCatalog.Node(primarySkillDef.skillNameToken, false, null)
            };
            ContentAddition.AddSkillFamily(primarySkillFamily);
        }
        /// <summary>
        /// Follows the same pattern as the primary. The skill runs on the Boomerang machine added
        /// in CreatePrefab, holds one stock and recharges one stock every 10 seconds.
        /// beginSkillCooldownOnSkillEnd delays the cooldown until the activation state exits, and
        /// mustKeyPress true requires a new press for each use.
        /// </summary>
        private void SecondarySetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add(SECONDARYNAMEKEY, "Samplerang");
            // The secondary base description scales its value with Mult(100), where the primary
            // multiplies by 100f directly.
            LanguageAPI.Add("XENOBASE_SECONDARY_DESCRIPTION", "Throw a boomerang for <style=cIsDamage>" + Configs.secondaryBaseDamage.Value.Mult(100) + "% damage</style> per second. Press again to recall the boomerang.");
            LanguageAPI.Add(SECONDARY0DESCRIPTIONKEY, NEUTRAL + SECONDARY0DESCRIPTION);
            LanguageAPI.Add(SECONDARY1DESCRIPTIONKEY, BLAZING + SECONDARY1DESCRIPTION);
            LanguageAPI.Add(SECONDARY2DESCRIPTIONKEY, OVERLOADING + SECONDARY2DESCRIPTION);
            LanguageAPI.Add(SECONDARY3DESCRIPTIONKEY, GLACIAL + SECONDARY3DESCRIPTION);
            LanguageAPI.Add(SECONDARY4DESCRIPTIONKEY, MENDING + SECONDARY4DESCRIPTION);
            LanguageAPI.Add(SECONDARY5DESCRIPTIONKEY, MALACHITE + SECONDARY5DESCRIPTION);
            LanguageAPI.Add(SECONDARY6DESCRIPTIONKEY, CELESTINE + SECONDARY6DESCRIPTION);
            LanguageAPI.Add(SECONDARY7DESCRIPTIONKEY, PERFECTED + SECONDARY7DESCRIPTION);
            LanguageAPI.Add(SECONDARY8DESCRIPTIONKEY, VOIDTOUCHED + SECONDARY8DESCRIPTION);
            LanguageAPI.Add(SECONDARYKEYWORD, NEUTRAL + SECONDARY0DESCRIPTION + Environment.NewLine +
                BLAZING + SECONDARY1DESCRIPTION + Environment.NewLine +
                OVERLOADING + SECONDARY2DESCRIPTION + Environment.NewLine +
                GLACIAL + SECONDARY3DESCRIPTION + Environment.NewLine +
                MENDING + SECONDARY4DESCRIPTION + Environment.NewLine +
                MALACHITE + SECONDARY5DESCRIPTION + Environment.NewLine +
                CELESTINE + SECONDARY6DESCRIPTION + Environment.NewLine +
                PERFECTED + SECONDARY7DESCRIPTION + Environment.NewLine +
                VOIDTOUCHED + SECONDARY8DESCRIPTION);

            XenoSkillDef secondarySkillDef = UnityEngine.ScriptableObject.CreateInstance<XenoSkillDef>();
            secondarySkillDef.activationState = new SerializableEntityStateType(typeof(Secondary));
            secondarySkillDef.activationStateMachineName = "Boomerang";
            secondarySkillDef.baseMaxStock = 1;
            secondarySkillDef.baseRechargeInterval = 10f;
            secondarySkillDef.beginSkillCooldownOnSkillEnd = true;
            secondarySkillDef.canceledFromSprinting = false;
            // fullRestockOnAssign false: assigning the skill to the slot does not refill its
            // stock.
            secondarySkillDef.fullRestockOnAssign = false;
            secondarySkillDef.interruptPriority = InterruptPriority.Any;
            secondarySkillDef.isCombatSkill = true;
            secondarySkillDef.mustKeyPress = true;
            secondarySkillDef.cancelSprintingOnActivation = false;
            secondarySkillDef.rechargeStock = 1;
            secondarySkillDef.requiredStock = 1;
            secondarySkillDef.stockToConsume = 1;
            secondarySkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("secondary");
            secondarySkillDef.skillDescriptionToken = "XENOBASE_SECONDARY_DESCRIPTION";
            secondarySkillDef.skillName = SECONDARYNAMEKEY;
            secondarySkillDef.skillNameToken = SECONDARYNAMEKEY;
            secondarySkillDef.keywordTokens = new string[] { SECONDARYKEYWORD };
            ContentAddition.AddSkillDef(secondarySkillDef);

            skillLocator.secondary = characterPrefab.AddComponent<GenericSkill>();

            SkillFamily secondaryFamily = UnityEngine.ScriptableObject.CreateInstance<SkillFamily>();
            secondaryFamily.variants = new SkillFamily.Variant[1];
            skillLocator.secondary.SetFieldValue("_skillFamily", secondaryFamily);
            SkillFamily secondarySkillFamily = skillLocator.secondary.skillFamily;
            secondarySkillFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = secondarySkillDef,
                viewableNode = new ViewablesCatalog.Node(secondarySkillDef.skillNameToken, false, null)
            };
            ContentAddition.AddSkillFamily(secondarySkillFamily);
        }
        /// <summary>
        /// Runs on the Drone machine with one stock and a 5 s recharge. Unlike the primary,
        /// secondary and special, it has isCombatSkill set to false, so it is flagged as a
        /// non-combat skill.
        /// </summary>
        private void UtilitySetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add(UTILITYNAMEKEY, "Salvaged Spotter");
            LanguageAPI.Add("XENOBASE_UTILITY_DESCRIPTION", "Deploy a familiar spotter drone to scan an enemy with varying effects influenced by samples.");
            LanguageAPI.Add(UTILITY0DESCRIPTIONKEY, NEUTRAL + UTILITY0DESCRIPTION);
            LanguageAPI.Add(UTILITY1DESCRIPTIONKEY, BLAZING + UTILITY1DESCRIPTION);
            LanguageAPI.Add(UTILITY2DESCRIPTIONKEY, OVERLOADING + UTILITY2DESCRIPTION);
            LanguageAPI.Add(UTILITY3DESCRIPTIONKEY, GLACIAL + UTILITY3DESCRIPTION);
            LanguageAPI.Add(UTILITY4DESCRIPTIONKEY, MENDING + UTILITY4DESCRIPTION);
            LanguageAPI.Add(UTILITY5DESCRIPTIONKEY, MALACHITE + UTILITY5DESCRIPTION);
            LanguageAPI.Add(UTILITY6DESCRIPTIONKEY, CELESTINE + UTILITY6DESCRIPTION);
            LanguageAPI.Add(UTILITY7DESCRIPTIONKEY, PERFECTED + UTILITY7DESCRIPTION);
            LanguageAPI.Add(UTILITY8DESCRIPTIONKEY, VOIDTOUCHED + UTILITY8DESCRIPTION);
            LanguageAPI.Add(UTILITYKEYWORD, NEUTRAL + UTILITY0DESCRIPTION + Environment.NewLine +
                BLAZING + UTILITY1DESCRIPTION + Environment.NewLine +
                OVERLOADING + UTILITY2DESCRIPTION + Environment.NewLine +
                GLACIAL + UTILITY3DESCRIPTION + Environment.NewLine +
                MENDING + UTILITY4DESCRIPTION + Environment.NewLine +
                MALACHITE + UTILITY5DESCRIPTION + Environment.NewLine +
                CELESTINE + UTILITY6DESCRIPTION + Environment.NewLine +
                PERFECTED + UTILITY7DESCRIPTION + Environment.NewLine +
                VOIDTOUCHED + UTILITY8DESCRIPTION);
            XenoSkillDef utilitySkillDef = UnityEngine.ScriptableObject.CreateInstance<XenoSkillDef>();
            utilitySkillDef.activationState = new SerializableEntityStateType(typeof(Utility));
            utilitySkillDef.activationStateMachineName = "Drone";
            utilitySkillDef.baseMaxStock = 1;
            utilitySkillDef.baseRechargeInterval = 5f;
            utilitySkillDef.beginSkillCooldownOnSkillEnd = true;
            utilitySkillDef.canceledFromSprinting = false;
            utilitySkillDef.fullRestockOnAssign = false;
            utilitySkillDef.interruptPriority = InterruptPriority.Any;
            utilitySkillDef.isCombatSkill = false;
            utilitySkillDef.mustKeyPress = true;
            utilitySkillDef.cancelSprintingOnActivation = false;
            utilitySkillDef.rechargeStock = 1;
            utilitySkillDef.requiredStock = 1;
            utilitySkillDef.stockToConsume = 1;
            utilitySkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("utility");
            utilitySkillDef.skillDescriptionToken = "XENOBASE_UTILITY_DESCRIPTION";
            utilitySkillDef.skillName = UTILITYNAMEKEY;
            utilitySkillDef.skillNameToken = UTILITYNAMEKEY;
            utilitySkillDef.keywordTokens = new string[] { UTILITYKEYWORD };
            ContentAddition.AddSkillDef(utilitySkillDef);

            skillLocator.utility = characterPrefab.AddComponent<GenericSkill>();

            SkillFamily utilityFamily = UnityEngine.ScriptableObject.CreateInstance<SkillFamily>();
            utilityFamily.variants = new SkillFamily.Variant[1];
            skillLocator.utility.SetFieldValue("_skillFamily", utilityFamily);
            SkillFamily utilitySkillFamily = skillLocator.utility.skillFamily;
            utilitySkillFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = utilitySkillDef,
                viewableNode = new ViewablesCatalog.Node(utilitySkillDef.skillNameToken, false, null)
            };
            ContentAddition.AddSkillFamily(utilitySkillFamily);
        }
        /// <summary>
        /// Builds the nine aspect special skill defs first and stores them in SpecialPickerState's
        /// static fields. It then builds the base special, which is the only def in the slot's
        /// family. Each aspect has its own name key, so each replacement skill shows its own name.
        /// </summary>
        private void SpecialSetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add(SPECIALNAMEKEY, "Sample Extraction");
            LanguageAPI.Add("XENOBASE_SPECIAL_DESCRIPTION", "<style=cIsDamage>Slayer</style>. Briefly charges before firing an orb which deals <style=cIsDamage>" + Configs.specialBaseDamage.Value.Mult(100) + "% damage</style> and extracts <style=cIsDamage>1</style> sample from slain enemies. It is not modified by samples, instead becoming a new skill entirely once you reach <style=cIsDamage>10</style> of the same sample.");
            LanguageAPI.Add(SPECIAL0NAMEKEY, "Overclocked Extraction");
            LanguageAPI.Add(SPECIAL1NAMEKEY, "Fire Breath");
            LanguageAPI.Add(SPECIAL2NAMEKEY, "Lightning Leap");
            LanguageAPI.Add(SPECIAL3NAMEKEY, "Ice Ignition");
            LanguageAPI.Add(SPECIAL4NAMEKEY, "Earth Soothe");
            LanguageAPI.Add(SPECIAL5NAMEKEY, "Corruption Surge");
            LanguageAPI.Add(SPECIAL6NAMEKEY, "Incorporeal Imbuement");
            LanguageAPI.Add(SPECIAL7NAMEKEY, "Perfect Judgment");
            LanguageAPI.Add(SPECIAL8NAMEKEY, "Void Implosion");
            // Only the neutral aspect's own description token gets the Slayer tag. The combined
            // keyword token below uses SPECIAL0DESCRIPTION without it.
            LanguageAPI.Add(SPECIAL0DESCRIPTIONKEY, NEUTRAL + "<style=cIsDamage>Slayer</style>. " + SPECIAL0DESCRIPTION);
            LanguageAPI.Add(SPECIAL1DESCRIPTIONKEY, BLAZING + SPECIAL1DESCRIPTION);
            LanguageAPI.Add(SPECIAL2DESCRIPTIONKEY, OVERLOADING + SPECIAL2DESCRIPTION);
            LanguageAPI.Add(SPECIAL3DESCRIPTIONKEY, GLACIAL + SPECIAL3DESCRIPTION);
            LanguageAPI.Add(SPECIAL4DESCRIPTIONKEY, MENDING + SPECIAL4DESCRIPTION);
            LanguageAPI.Add(SPECIAL5DESCRIPTIONKEY, MALACHITE + SPECIAL5DESCRIPTION);
            LanguageAPI.Add(SPECIAL6DESCRIPTIONKEY, CELESTINE + SPECIAL6DESCRIPTION);
            LanguageAPI.Add(SPECIAL7DESCRIPTIONKEY, PERFECTED + SPECIAL7DESCRIPTION);
            LanguageAPI.Add(SPECIAL8DESCRIPTIONKEY, VOIDTOUCHED + SPECIAL8DESCRIPTION);
            LanguageAPI.Add(SPECIALKEYWORD, NEUTRAL + SPECIAL0DESCRIPTION + Environment.NewLine +
                BLAZING + SPECIAL1DESCRIPTION + Environment.NewLine +
                OVERLOADING + SPECIAL2DESCRIPTION + Environment.NewLine +
                GLACIAL + SPECIAL3DESCRIPTION + Environment.NewLine +
                MENDING + SPECIAL4DESCRIPTION + Environment.NewLine +
                MALACHITE + SPECIAL5DESCRIPTION + Environment.NewLine +
                CELESTINE + SPECIAL6DESCRIPTION + Environment.NewLine +
                PERFECTED + SPECIAL7DESCRIPTION + Environment.NewLine +
                VOIDTOUCHED + SPECIAL8DESCRIPTION);

            // Each call passes the aspect's entity state, two numbers, a flag, its icon, and its
            // name and description keys to Utils.NewSpecialSkillDef. The values differ per aspect:
            // neutral passes 1, 30f and true, while overloading passes 5, 4f and false. The
            // results go into static fields, so every Xenologist body shares them.
            SpecialPickerState.neutral = Utils.NewSpecialSkillDef(
                new SerializableEntityStateType(typeof(SpecialNeutral)),
                1,
                30f,
                true,
                Assets.MainAssetBundle.LoadAsset<Sprite>("neutralSpecial"),
                SPECIAL0NAMEKEY,
                SPECIAL0DESCRIPTIONKEY);

            SpecialPickerState.blazing = Utils.NewSpecialSkillDef(
                new SerializableEntityStateType(typeof(SpecialBlazing)),
                1,
                10f,
                true,
                Assets.MainAssetBundle.LoadAsset<Sprite>("blazingSpecial"),
                SPECIAL1NAMEKEY,
                SPECIAL1DESCRIPTIONKEY);

            SpecialPickerState.overloading = Utils.NewSpecialSkillDef(
                new SerializableEntityStateType(typeof(SpecialOverloading)),
                5,
                4f,
                false,
                Assets.MainAssetBundle.LoadAsset<Sprite>("overloadingSpecial"),
                SPECIAL2NAMEKEY,
                SPECIAL2DESCRIPTIONKEY);

            SpecialPickerState.glacial = Utils.NewSpecialSkillDef(
                new SerializableEntityStateType(typeof(SpecialGlacial)),
                1,
                20f,
                false,
                Assets.MainAssetBundle.LoadAsset<Sprite>("glacialSpecial"),
                SPECIAL3NAMEKEY,
                SPECIAL3DESCRIPTIONKEY);

            SpecialPickerState.mending = Utils.NewSpecialSkillDef(
                new SerializableEntityStateType(typeof(SpecialMending)),
                1,
                20f,
                false,
                Assets.MainAssetBundle.LoadAsset<Sprite>("mendingSpecial"),
                SPECIAL4NAMEKEY,
                SPECIAL4DESCRIPTIONKEY);

            SpecialPickerState.malachite = Utils.NewSpecialSkillDef(
                new SerializableEntityStateType(typeof(SpecialMalachite)),
                1,
                7f,
                false,
                Assets.MainAssetBundle.LoadAsset<Sprite>("malachiteSpecial"),
                SPECIAL5NAMEKEY,
                SPECIAL5DESCRIPTIONKEY);

            SpecialPickerState.celestine = Utils.NewSpecialSkillDef(
                new SerializableEntityStateType(typeof(SpecialCelestine)),
                1,
                15f,
                false,
                Assets.MainAssetBundle.LoadAsset<Sprite>("celestineSpecial"),
                SPECIAL6NAMEKEY,
                SPECIAL6DESCRIPTIONKEY);

            SpecialPickerState.perfected = Utils.NewSpecialSkillDef(
                new SerializableEntityStateType(typeof(SpecialPerfected)),
                1,
                10f,
                false,
                Assets.MainAssetBundle.LoadAsset<Sprite>("perfectedSpecial"),
                SPECIAL7NAMEKEY,
                SPECIAL7DESCRIPTIONKEY);

            SpecialPickerState.voidtouched = Utils.NewSpecialSkillDef(
                new SerializableEntityStateType(typeof(SpecialVoidtouched)),
                1,
                90f,
                true,
                Assets.MainAssetBundle.LoadAsset<Sprite>("voidtouchedSpecial"),
                SPECIAL8NAMEKEY,
                SPECIAL8DESCRIPTIONKEY);

            // The base special has InterruptPriority.Skill, while the other three slots use Any.
            // It holds one stock on a 6 second recharge and cancels sprinting when activated.
            XenoSkillDef specialSkillDef = UnityEngine.ScriptableObject.CreateInstance<XenoSkillDef>();
            specialSkillDef.activationState = new SerializableEntityStateType(typeof(Special));
            specialSkillDef.activationStateMachineName = "Weapon";
            specialSkillDef.baseMaxStock = 1;
            specialSkillDef.baseRechargeInterval = 6f;
            specialSkillDef.beginSkillCooldownOnSkillEnd = true;
            specialSkillDef.canceledFromSprinting = false;
            specialSkillDef.fullRestockOnAssign = false;
            specialSkillDef.interruptPriority = InterruptPriority.Skill;
            specialSkillDef.isCombatSkill = true;
            specialSkillDef.mustKeyPress = true;
            specialSkillDef.cancelSprintingOnActivation = true;
            specialSkillDef.rechargeStock = 1;
            specialSkillDef.requiredStock = 1;
            specialSkillDef.stockToConsume = 1;
            specialSkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("special");
            specialSkillDef.skillDescriptionToken = "XENOBASE_SPECIAL_DESCRIPTION";
            specialSkillDef.skillName = SPECIALNAMEKEY;
            specialSkillDef.skillNameToken = SPECIALNAMEKEY;
            specialSkillDef.keywordTokens = new string[] { SPECIALKEYWORD };
            ContentAddition.AddSkillDef(specialSkillDef);

            // The slot's GenericSkill starts with the base special. The nine aspect defs are not
            // in this family; they are reachable only through SpecialPickerState's static fields.
            skillLocator.special = characterPrefab.AddComponent<GenericSkill>();

            SkillFamily specialFamily = UnityEngine.ScriptableObject.CreateInstance<SkillFamily>();
            specialFamily.variants = new SkillFamily.Variant[1];
            skillLocator.special.SetFieldValue("_skillFamily", specialFamily);
            SkillFamily specialSkillFamily = skillLocator.special.skillFamily;
            specialSkillFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = specialSkillDef,
                viewableNode = new ViewablesCatalog.Node(specialSkillDef.skillNameToken, false, null)
            };
            ContentAddition.AddSkillFamily(specialSkillFamily);
        }
    }
}
