/*
 * Loads the tunable numbers for four skill slots from four BepInEx config files and exposes each
 * one as a static ConfigEntry. SetConfigs opens Primary, Secondary, Utility and Special .cfg files
 * in a Xenologist folder under the BepInEx config path. It then binds each field to a section
 * named after the setting, with a single key "Value" and a default. Every entry field is null
 * until SetConfigs has run, so it must be called before any code reads a .Value. The entries hold
 * no logic of their own; callers just read the current value from them.
 */
using System;
using BepInEx.Configuration;
using BepInEx;
using Microsoft.Win32.SafeHandles;

namespace Xenologist
{
    /// <summary>
    /// Static holder that is never instantiated. Its state is the four ConfigFile objects plus one
    /// ConfigEntry per setting, all shared by every piece of code that reads them.
    /// </summary>
    internal class Configs
    {
        // Primary
        internal static ConfigFile primary;
        /// <summary>
        /// Entries bound against the primary file. The generic argument fixes how the stored text
        /// is read, so primaryBaseFireCount is an integer setting and the rest are floats.
        /// </summary>
        internal static ConfigEntry<float> primaryBaseDamage;
        internal static ConfigEntry<int> primaryBaseFireCount;
        internal static ConfigEntry<float> primaryNeutralDamageReduction;
        internal static ConfigEntry<float> primaryNeutralSpeedIncrease;
        internal static ConfigEntry<float> primaryBlazingDamage;
        internal static ConfigEntry<float> primaryBlazingAllyDamage;
        internal static ConfigEntry<float> primaryOverloadingSpeed;
        internal static ConfigEntry<float> primaryGlacialRadius;
        internal static ConfigEntry<float> primaryGlacialDamageMult;
        internal static ConfigEntry<float> primaryMendingLSMult;
        internal static ConfigEntry<float> primaryMendingAllyHeal;
        internal static ConfigEntry<float> primaryMalachiteDamage;
        internal static ConfigEntry<float> primaryCelestineSlowMult;
        internal static ConfigEntry<float> primaryCelestineArmorReduction;
        internal static ConfigEntry<float> primaryPerfectedCurseMult;
        internal static ConfigEntry<float> primaryPerfectedDamageMult;
        internal static ConfigEntry<float> primaryVoidtouchedKOChance;
        internal static ConfigEntry<float> primaryVoidtouchedKODamage;

        // Secondary
        internal static ConfigFile secondary;
        /// <summary>
        /// Entries bound against the secondary file. Several of these fields are stored under a
        /// section whose name differs from the field name. For example, secondaryBlazingDamageMult
        /// lives in "Blazing Speed Multiplier", secondaryGlacialSpeedReduction in "Glacial CD
        /// Reduction Multiplier" and secondaryMendingWeakenBuff in "Mending Sunder Damage
        /// Increase". Find a setting in the .cfg through its Bind call, not its field name.
        /// </summary>
        internal static ConfigEntry<float> secondaryBaseDamage;
        internal static ConfigEntry<float> secondaryNeutralSpeed;
        internal static ConfigEntry<float> secondaryBlazingRange;
        internal static ConfigEntry<float> secondaryBlazingDamageMult;
        internal static ConfigEntry<float> secondaryOverloadingCDReduction;
        internal static ConfigEntry<float> secondaryOverloadingDashMult;
        internal static ConfigEntry<float> secondaryOverloadingDashDamageMult;
        internal static ConfigEntry<float> secondaryGlacialLifetimeMult;
        internal static ConfigEntry<float> secondaryGlacialSpeedReduction;
        internal static ConfigEntry<float> secondaryMendingRange;
        internal static ConfigEntry<float> secondaryMendingSpeedBuff;
        internal static ConfigEntry<float> secondaryMendingWeakenBuff;
        internal static ConfigEntry<float> secondaryMendingWeakenBuffDuration;
        internal static ConfigEntry<float> secondaryMalachiteStopDuration;
        internal static ConfigEntry<float> secondaryMalachiteFireDelay;
        internal static ConfigEntry<float> secondaryMalachiteDamage;
        internal static ConfigEntry<float> secondaryCelestinePullRadius;
        internal static ConfigEntry<float> secondaryPerfectedFireDelay;
        internal static ConfigEntry<float> secondaryPerfectedDamage;
        internal static ConfigEntry<int> secondaryVoidtouchedHitCount;

        // Utility
        internal static ConfigFile utility;
        /// <summary>
        /// Entries bound against the utility file; every one of them is a float.
        /// </summary>
        internal static ConfigEntry<float> utilityBaseTargetDuration;
        internal static ConfigEntry<float> utilityBaseTargetCD;
        internal static ConfigEntry<float> utilityNeutralCrit;
        internal static ConfigEntry<float> utilityBlazingDamage;
        internal static ConfigEntry<float> utilityOverloadingLightningChance;
        internal static ConfigEntry<float> utilityOverloadingLightningDamage;
        internal static ConfigEntry<float> utilityOverloadingLightningRange;
        internal static ConfigEntry<float> utilityGlacialFreezeChance;
        internal static ConfigEntry<float> utilityMendingDamage;
        internal static ConfigEntry<float> utilityMendingHeal;
        internal static ConfigEntry<float> utilityMalachiteDamage;
        internal static ConfigEntry<float> utilityCelestineChance;
        internal static ConfigEntry<float> utilityCelestineDuration;
        internal static ConfigEntry<float> utilityPerfectedDMGMult;
        internal static ConfigEntry<float> utilityVoidtouchedChance;

        // Special
        internal static ConfigFile special;
        /// <summary>
        /// Entries bound against the special file. specialBlazingHitCount, specialCelestineArmor
        /// and specialVoidtouchedHPLeft are integers; the others are floats.
        /// </summary>
        internal static ConfigEntry<float> specialBaseDamage;
        internal static ConfigEntry<float> specialNeutralDamage;
        internal static ConfigEntry<float> specialBlazingDamage;
        internal static ConfigEntry<int> specialBlazingHitCount;
        internal static ConfigEntry<float> specialBlazingBurnDamage;
        internal static ConfigEntry<float> specialOverloadingDamage;
        internal static ConfigEntry<float> specialGlacialDamage;
        internal static ConfigEntry<float> specialGlacialRadius;
        internal static ConfigEntry<float> specialMendingHeal;
        internal static ConfigEntry<float> specialMalachiteDamage;
        internal static ConfigEntry<float> specialMalachiteForce;
        internal static ConfigEntry<float> specialMalachiteRate;
        internal static ConfigEntry<int> specialCelestineArmor;
        internal static ConfigEntry<float> specialCelestineSpeed;
        internal static ConfigEntry<float> specialCelestineDuration;
        internal static ConfigEntry<float> specialPerfectedExecuteThreshold;
        internal static ConfigEntry<int> specialVoidtouchedHPLeft;

        /// <summary>
        /// Creates the four files and binds every entry, in that order, because each Bind needs its
        /// ConfigFile to exist. Calling it a second time replaces every static with a new
        /// ConfigFile and fresh entries. Any reference taken earlier would keep pointing at the old
        /// objects.
        /// </summary>
        internal static void SetConfigs()
        {
            // The path is built by plain string concatenation with backslash separators, putting
            // all four files in one Xenologist subfolder of Paths.ConfigPath. The true argument is
            // saveOnInit: when no file exists yet, BepInEx writes one as soon as the ConfigFile is
            // constructed.
            primary = new ConfigFile(Paths.ConfigPath + @"\Xenologist\Primary.cfg", true);
            // Each skill slot has its own file. Identical section names such as "Base Damage" or
            // "Perfected Damage Multiplier" in different files therefore never collide.
            secondary = new ConfigFile(Paths.ConfigPath + @"\Xenologist\Secondary.cfg", true);
            utility = new ConfigFile(Paths.ConfigPath + @"\Xenologist\Utility.cfg", true);
            special = new ConfigFile(Paths.ConfigPath + @"\Xenologist\Special.cfg", true);

            // Bind takes section, key, default value and description. If the file already holds a
            // value under this section and key, that stored value wins and the default here is
            // ignored. Changing a default therefore only affects players with no saved value.
            // Renaming a section or key starts that setting again from its default, since the old
            // name is no longer read. Every description is empty, so the .cfg shows no explanatory
            // text.
            primaryBaseDamage = primary.Bind("Base Damage", "Value", 1f, "");
            // The default 3 is an int literal, so Bind infers ConfigEntry<int>. Field type and
            // literal type must agree: binding 3 to a ConfigEntry<float> field, or 3f to this one,
            // would not compile.
            primaryBaseFireCount = primary.Bind("Base Shots Per Sec", "Value", 3, "");
            primaryNeutralDamageReduction = primary.Bind("Neutral Damage Reduction", "Value", 0.05f, "");
            primaryNeutralSpeedIncrease = primary.Bind("Neutral Fire Rate Increase", "Value", 0.1f, "");
            primaryBlazingDamage = primary.Bind("Blazing Damage", "Value", 0.1f, "");
            primaryBlazingAllyDamage = primary.Bind("Blazing Ally Damage Buff", "Value", 0.05f, "");
            primaryOverloadingSpeed = primary.Bind("Overloading Attack Speed Buff", "Value", 0.05f, "");
            primaryGlacialRadius = primary.Bind("Glacial Radius", "Value", 1f, "");
            primaryGlacialDamageMult = primary.Bind("Glacial Damage", "Value", 0.3f, "");
            primaryMendingLSMult = primary.Bind("Mending Life Steal Multiplier", "Value", 0.1f, "");
            primaryMendingAllyHeal = primary.Bind("Mending Ally MaxHP Heal", "Value", 0.03f, "");
            primaryMalachiteDamage = primary.Bind("Malachite MaxHP Damage Multiplier", "Value", 0.1f, "");
            primaryCelestineSlowMult = primary.Bind("Celestine Slow Multiplier", "Value", 0.1f, "");
            // Unlike most primary defaults, this one is a whole number written as a float. The
            // setting still accepts fractional values from the file.
            primaryCelestineArmorReduction = primary.Bind("Celestine Armor Reduction", "Value", 10f, "");
            primaryPerfectedCurseMult = primary.Bind("Perfected Curse Multiplier", "Value", 0.05f, "");
            primaryPerfectedDamageMult = primary.Bind("Perfected Damage Multiplier", "Value", 0.1f, "");
            primaryVoidtouchedKOChance = primary.Bind("Voidtouched Chance", "Value", 0.01f, "");
            primaryVoidtouchedKODamage = primary.Bind("Voidtouched Damage Multiplier", "Value", 30f, "");

            // Secondary bindings follow the same one-section-per-setting, key "Value" pattern.
            // With no Secondary.cfg present, "Base Damage" starts at 1.5, not the 1 used by the
            // primary file's section of the same name.
            secondaryBaseDamage = secondary.Bind("Base Damage", "Value", 1.5f, "");
            secondaryNeutralSpeed = secondary.Bind("Neutral Speed Multiplier", "Value", 0.05f, "");
            secondaryBlazingRange = secondary.Bind("Blazing Range", "Value", 2f, "");
            secondaryBlazingDamageMult = secondary.Bind("Blazing Speed Multiplier", "Value", 1.5f, "");
            secondaryOverloadingCDReduction = secondary.Bind("Overloading CD Reduction Multiplier", "Value", 0.05f, "");
            secondaryOverloadingDashMult = secondary.Bind("Overloading Dash Distance Mult", "Value", 0.1f, "");
            secondaryOverloadingDashDamageMult = secondary.Bind("Overloading Dash Damage", "Value", 6f, "");
            secondaryGlacialLifetimeMult = secondary.Bind("Glacial Lifetime Multiplier", "Value", 0.2f, "");
            secondaryGlacialSpeedReduction = secondary.Bind("Glacial CD Reduction Multiplier", "Value", 0.05f, "");
            secondaryMendingRange = secondary.Bind("Mending Aggro Range", "Value", 10f, "");
            secondaryMendingSpeedBuff = secondary.Bind("Mending Enemy Speed Buff", "Value", 0.4f, "");
            secondaryMendingWeakenBuff = secondary.Bind("Mending Sunder Damage Increase", "Value", 1.25f, "");
            secondaryMendingWeakenBuffDuration = secondary.Bind("Mending Weaken Buff Duration", "Value", 1.5f, "");
            secondaryMalachiteStopDuration = secondary.Bind("Malachite Stop Duration", "Value", 1f, "");
            secondaryMalachiteFireDelay = secondary.Bind("Malachite Fire Delay", "Value", 1f, "");
            secondaryMalachiteDamage = secondary.Bind("Malachite Damage Multiplier", "Value", 4f, "");
            secondaryCelestinePullRadius = secondary.Bind("Celestine Pull Radius", "Value", 3f, "");
            secondaryPerfectedFireDelay = secondary.Bind("Perfected Fire Delay", "Value", 1f, "");
            secondaryPerfectedDamage = secondary.Bind("Perfected Damage Multiplier", "Value", 6f, "");
            // Integer entry, so its value in the file is read as a whole number even though
            // neighbouring settings are floats.
            secondaryVoidtouchedHitCount = secondary.Bind("Voidtouched Hit Count", "Value", 1, "");

            // Utility bindings follow the same section-per-setting layout. The two Base entries
            // come first, before the element-specific ones.
            utilityBaseTargetDuration = utility.Bind("Base Targetting Duration", "Value", 5f, "");
            utilityBaseTargetCD = utility.Bind("Base Targetting CD", "Value", 15f, "");
            utilityNeutralCrit = utility.Bind("Neutral Crit Chance", "Value", 0.1f, "");
            utilityBlazingDamage = utility.Bind("Blazing Ignite Damage", "Value", 1f, "");
            utilityNeutralCrit = utility.Bind("Neutral Crit Chance", "Value", 0.1f, "");
            utilityOverloadingLightningChance = utility.Bind("Overloading Lightning Chance", "Value", 0.1f, "");
            utilityOverloadingLightningDamage = utility.Bind("Overloading Lightning Damage", "Value", 1f, "");
            utilityOverloadingLightningRange = utility.Bind("Overloading Lightning Range", "Value", 3f, "");
            utilityGlacialFreezeChance = utility.Bind("Glacial Freeze Chance", "Value", 0.1f, "");
            utilityMendingDamage = utility.Bind("Mending Damage", "Value", 1f, "");
            utilityMendingHeal = utility.Bind("Mending Heal", "Value", 0.1f, "");
            utilityMalachiteDamage = utility.Bind("Malachite Damage", "Value", 6f, "");
            utilityCelestineChance = utility.Bind("Celestine Blind Chance", "Value", 0.1f, "");
            utilityCelestineDuration = utility.Bind("Celestine Blind Duration", "Value", 8f, "");
            utilityPerfectedDMGMult = utility.Bind("Perfected Damage Mult", "Value", 0.5f, "");
            utilityVoidtouchedChance = utility.Bind("Voidtouched Infest Chance", "Value", 0.01f, "");

            // Special bindings. The defaults differ widely in scale, from 0.1 up to 20000, so
            // adjust them individually rather than by one common factor.
            specialBaseDamage = special.Bind("Base Damage", "Value", 6f, "");
            specialNeutralDamage = special.Bind("Neutral Damage", "Value", 20f, "");
            specialBlazingDamage = special.Bind("Blazing Max Damage", "Value", 10f, "");
            // Integer entry inferred from the int literal 10. Like the other int settings, it
            // needs its field declared as ConfigEntry<int>.
            specialBlazingHitCount = special.Bind("Blazing Hit Count", "Value", 10, "");
            specialBlazingBurnDamage = special.Bind("Blazing Burn Damage", "Value", 0.5f, "");
            specialOverloadingDamage = special.Bind("Overloading Damage", "Value", 5f, "");
            specialGlacialDamage = special.Bind("Glacial Damage", "Value", 20f, "");
            specialGlacialRadius = special.Bind("Glacial Radius", "Value", 45f, "");
            specialMendingHeal = special.Bind("Mending MaxHP Heal", "Value", 2f, "");
            specialMalachiteDamage = special.Bind("Malachite Damage", "Value", 1f, "");
            specialMalachiteForce = special.Bind("Malachite Knockback Force", "Value", 20000f, "");
            specialMalachiteRate = special.Bind("Malachite Tick Rate", "Value", 0.1f, "");
            // Integer entry, even though the nearby Celestine speed and duration settings are
            // floats. Writing a default of 100f here would not compile against the field type.
            specialCelestineArmor = special.Bind("Celestine Armor Gain", "Value", 100, "");
            specialCelestineSpeed = special.Bind("Celestine Speed Increase", "Value", 2f, "");
            specialCelestineDuration = special.Bind("Celestine Duration", "Value", 10f, "");
            // A float default of 0.25, read from the "Perfected Execute Threshold" section of
            // Special.cfg unless the file already holds a saved value.
            specialPerfectedExecuteThreshold = special.Bind("Perfected Execute Threshold", "Value", 0.25f, "");
            // Last binding of the method, again an int entry. Once it returns, every ConfigEntry
            // field declared in this class has been assigned.
            specialVoidtouchedHPLeft = special.Bind("Voidtouched Flat Health Left", "Value", 1, "");
        }
    }
}
