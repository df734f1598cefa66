/*
 * Checks that plugin startup writes one config file per skill slot, registers the body, drone,
 * survivor, skills, states, buffs and projectiles with R2API, and builds language strings from the
 * config values. The second test redirects the BepInEx config folder to edited files, rereads
 * configs and rebuilds strings, then restores both in a finally block so later tests see the
 * defaults again.
 */
using System.IO;
using System.Linq;
using R2API;
using RoR2;
using Xunit;

namespace Xenologist.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void AwakeWritesTheConfigsAndRegistersEverything()
        {
            string folder = Path.Combine(ConfigPath, "Xenologist");
            // Exactly these four files, compared after sorting since GetFiles gives no order.
            Assert.Equal(new[] { "Primary.cfg", "Secondary.cfg", "Special.cfg", "Utility.cfg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            // Carriage returns are stripped so the match holds under either line ending.
            Assert.Contains("[Base Damage]\nValue = 1\n", File.ReadAllText(Path.Combine(folder, "Primary.cfg")).Replace("\r", ""));

            Assert.Contains(MainPlugin.characterPrefab, ContentAddition.bodies);
            Assert.Contains(Prefabs.droneBody, ContentAddition.bodies);
            Assert.Contains(ContentAddition.masters, m => m.GetComponent<CharacterMaster>().bodyPrefab == MainPlugin.characterPrefab);
            SurvivorDef survivor = Assert.Single(ContentAddition.survivors);
            Assert.Same(MainPlugin.characterPrefab, survivor.bodyPrefab);
            Assert.Equal("XenologistDisplay", survivor.displayPrefab.name);
            Assert.Contains(SpecialPickerState.voidtouched, ContentAddition.skillDefs);
            // Exactly five skill families are registered.
            Assert.Equal(5, ContentAddition.skillFamilies.Count);
            Assert.Contains(typeof(Primary), ContentAddition.entityStates);
            Assert.Contains(typeof(DroneScanState), ContentAddition.entityStates);
            Assert.Contains(Prefabs.neutralSampleBuff, ContentAddition.buffDefs);
            Assert.Contains(Prefabs.syringeProjectile, ContentAddition.projectiles);
            Assert.Contains(Prefabs.boomerangProjectile, ContentAddition.projectiles);

            Assert.Equal("Xenologist", LanguageAPI.GetString("XENO_NAME"));
            // Defaults of 0.05 and 0.1 show as 5% and 10% in the built description.
            Assert.Equal(MainPlugin.NEUTRAL + "Damage reduced by <style=cIsDamage>5%</style> and fire rate increased by <style=cIsDamage>10%</style> per sample.", LanguageAPI.GetString(MainPlugin.PRIMARY0DESCRIPTIONKEY));
        }

        [Fact]
        public void AValueInAConfigFileIsTheOneUsed()
        {
            // A separate folder keeps the default config files untouched.
            string other = Path.Combine(ConfigPath, "edited");
            Directory.CreateDirectory(Path.Combine(other, "Xenologist"));
            File.WriteAllText(Path.Combine(other, "Xenologist", "Primary.cfg"), "[Neutral Damage Reduction]\nValue = 0.2\n");
            File.WriteAllText(Path.Combine(other, "Xenologist", "Secondary.cfg"), "[Voidtouched Hit Count]\nValue = 2\n");
            try
            {
                BepInEx.Paths.ConfigPath = other;
                // SetConfigs rereads from the redirected path and CreateStrings rebuilds the text,
                // so both must run, in this order, before asserting.
                Configs.SetConfigs();
                MainPlugin.CreateStrings();
                Assert.Equal(0.2f, Configs.primaryNeutralDamageReduction.Value);
                // 0.2 is rendered as 20%.
                Assert.StartsWith("Damage reduced by <style=cIsDamage>20%</style>", MainPlugin.PRIMARY0DESCRIPTION);
                Assert.EndsWith("again <style=cIsUtility>2</style> times.", MainPlugin.SECONDARY8DESCRIPTION);
            }
            finally
            {
                // Restored even when an assert fails, so the shared config and strings do not leak
                // into other tests.
                BepInEx.Paths.ConfigPath = ConfigPath;
                Configs.SetConfigs();
                MainPlugin.CreateStrings();
            }
        }
    }
}
