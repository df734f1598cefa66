/*
 * Tests for the utility skill: pressing it puts the player's "Drone" state machine into Utility
 * while the drone's "Weapon" machine scans the tracked enemy, and the ring's samples add buffs,
 * healing, spikes, lightning, freezing, aggro loss or infestation. Setup rebuilds the world each
 * time, so one test can loop through several scenarios. With sets a config entry only for one
 * action and restores it in a finally block. Chance entries are forced to 0 or 1 to make each
 * roll's outcome certain.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Xenologist.Tests
{
    public class UtilityTests : GameTest
    {
        CharacterBody player;
        CharacterBody enemy;

        // A fresh world: the survivor, an enemy 10 m ahead, the utility recharged.
        void Setup(int[] ring, Func<CharacterBody> spawnEnemy = null)
        {
            // Clearing first lets a test call Setup again without leftovers from the last
            // scenario.
            World.Clear();
            player = SpawnPlayer();
            SetSamples(player, ring);
            enemy = spawnEnemy != null ? spawnEnemy() : SpawnMonster(new Vector3(0f, 0f, 10f));
            // 260 steps let the utility finish recharging before the test presses it.
            World.Step(260);
        }

        void Press()
        {
            player.inputBank.skill3.down = true;
            // Held for two steps so the press registers.
            World.Step(2);
            player.inputBank.skill3.down = false;
        }

        /// <summary>
        /// First throws if the body has no machine of that name.
        /// </summary>
        static EntityState State(CharacterBody body, string machine) => body.GetComponents<EntityStateMachine>().First(m => m.customName == machine).state;

        /// <summary>
        /// The drone is found through the tracker on the player's master.
        /// </summary>
        EntityState DroneWeapon() => State(player.GetComponent<XenoSampleBehaviour>().tracker.droneMaster.GetBody(), "Weapon");

        static void With(ConfigEntry<float> entry, float value, Action act)
        {
            float old = entry.Value;
            // The finally block puts the old value back even if an assert inside fails.
            try { entry.Value = value; act(); } finally { entry.Value = old; }
        }

        [Fact]
        public void PressedUtilityScansTheTrackedEnemyAndEndsWithTheScan()
        {
            Setup(new[] { 0 });
            Press();
            Assert.IsType<Utility>(State(player, "Drone"));
            Assert.IsType<DroneScanState>(DroneWeapon());
            // Even a neutral-only ring marks the target with the neutral scan buff.
            Assert.True(enemy.HasBuff(Prefabs.neutralScan));
            World.Step(240);
            Assert.IsType<Utility>(State(player, "Drone"));
            World.Step(15);
            Assert.IsNotType<DroneScanState>(DroneWeapon());
            // Still scanning after 242 steps but done after 257: the scan ends within that window.
            Assert.IsNotType<Utility>(State(player, "Drone"));
        }

        [Fact]
        public void TrackingPicksTheNearestEnemyInTheConeAndGatesTheUtility()
        {
            Setup(new[] { 0 });
            SpawnMonster(new Vector3(0f, 0f, 20f));
            // This one is nearer (about 8.9 m) than the chosen enemy at 10 m, so it loses by lying
            // outside the aim cone; the ally at 3 m is skipped for its team.
            SpawnMonster(new Vector3(8f, 0f, 4f));
            SpawnMonster(new Vector3(0f, 0f, 3f), TeamIndex.Player);
            var behaviour = player.GetComponent<XenoSampleBehaviour>();
            World.Step(6);
            Assert.Same(enemy.mainHurtBox, behaviour.trackingTarget);
            Assert.Same(enemy.mainHurtBox.transform, behaviour.indicator.targetTransform);
            Assert.True(behaviour.indicator.active);

            behaviour.canExecute = false;
            World.Step(1);
            // With canExecute false the skill is blocked and the indicator hidden, though a target
            // exists.
            Assert.False(player.skillLocator.utility.CanExecute());
            Assert.False(behaviour.indicator.active);
            Press();
            Assert.IsNotType<Utility>(State(player, "Drone"));

            behaviour.canExecute = true;
            // Aiming backward leaves no enemy in the cone, which also blocks the skill.
            player.inputBank.aimDirection = Vector3.back;
            World.Step(6);
            Assert.Null(behaviour.trackingTarget);
            Assert.False(player.skillLocator.utility.CanExecute());
            Assert.False(behaviour.indicator.active);
            Press();
            Assert.IsNotType<Utility>(State(player, "Drone"));
        }

        [Fact]
        public void ScanSwapsTheTargetsMaterialsAndEndsEarlyWhenItDies()
        {
            Setup(new[] { 0 });
            var model = enemy.modelLocator.modelTransform.GetComponent<CharacterModel>();
            var before = model.baseRendererInfos.Select(r => r.defaultMaterial).ToArray();
            Press();
            // Every renderer of the scanned target gets the material named "baton".
            Assert.All(model.baseRendererInfos, r => Assert.Equal("baton", r.defaultMaterial.name));
            enemy.healthComponent.Suicide();
            // The target's death ends the scan within three steps and puts the original materials
            // back.
            World.Step(3);
            Assert.IsNotType<DroneScanState>(DroneWeapon());
            Assert.IsNotType<Utility>(State(player, "Drone"));
            Assert.Equal(before, model.baseRendererInfos.Select(r => r.defaultMaterial));
        }

        [Fact]
        public void BlazingMarksForFiveSecondsAndPerfectedForTheScan()
        {
            With(Configs.utilityBaseTargetDuration, 2f, () =>
            {
                Setup(new[] { 1, 7 });
                Press();
                Assert.True(enemy.HasBuff(Prefabs.blazingScan) && enemy.HasBuff(Prefabs.perfectedScan));
                // With a 2 s scan, 105 steps (2.1 s) outlast it: the perfected mark goes with the
                // scan while blazing stays.
                World.Step(105);
                Assert.True(enemy.HasBuff(Prefabs.blazingScan));
                Assert.False(enemy.HasBuff(Prefabs.perfectedScan));
                Assert.IsNotType<DroneScanState>(DroneWeapon());
                // 255 steps in total (5.1 s) pass the blazing mark's five seconds.
                World.Step(150);
                Assert.False(enemy.HasBuff(Prefabs.blazingScan));
            });
        }

        [Fact]
        public void MendingLeechesEachSecondAndHealsTheOwnerAtTheEnd()
        {
            Setup(new[] { 4 });
            // No crit, so each tick deals exactly damage times the configured factor.
            player.baseCrit = 0f;
            player.RecalculateStats();
            player.healthComponent.health = 1f;
            float leech = player.damage * Configs.utilityMendingDamage.Value;
            float full = enemy.healthComponent.health;
            Press();
            // 52 steps cover the first tick: the enemy loses one leech and the player gains it.
            World.Step(52);
            Assert.Equal(full - leech, enemy.healthComponent.health, 3);
            Assert.Equal(1f + leech, player.healthComponent.health, 3);
            World.Step(210);
            float lost = full - enemy.healthComponent.health;
            // Four or five ticks have landed by 262 steps, depending on when the last one falls.
            Assert.InRange(lost, 4 * leech - 0.01f, 5 * leech + 0.01f);
            // At the end the owner also gains ten times the heal factor times the total leeched,
            // on top of the leeched health.
            Assert.Equal(1f + lost + lost * Configs.utilityMendingHeal.Value * 10, player.healthComponent.health, 3);
        }

        [Fact]
        public void MalachiteFiresASpikePerSampleWhoseHitsDisableHealing()
        {
            With(Configs.utilityMalachiteDamage, 0.1f, () =>
            {
                // Four samples; spikes leave the target toward the nearest other enemy.
                Setup(new[] { 5, 5, 0, 0, 0 });
                // Four metres beyond the target, it is the nearest other enemy and so takes every
                // spike.
                CharacterBody other = SpawnMonster(new Vector3(0f, 0f, 14f));
                player.baseCrit = 0f;
                player.RecalculateStats();
                float full = other.healthComponent.health;
                Press();
                World.Step(10);
                // Each spike deals 0.1 of damage, four spikes in all.
                Assert.Equal(full - 4 * player.damage * 0.1f, other.healthComponent.health, 3);
                Assert.True(other.HasBuff(RoR2Content.Buffs.HealingDisabled));
            });
        }

        [Fact]
        public void ChanceSamplesActOnlyWhenTheirRollSucceeds()
        {
            foreach (float chance in new[] { 0f, 1f })
            {
                With(Configs.utilityOverloadingLightningChance, chance, () =>
                {
                    // Four samples; the other enemy is 22 m beyond the target: in the widened range only.
                    Setup(new[] { 2, 2, 0, 0, 0 });
                    CharacterBody other = SpawnMonster(new Vector3(0f, 0f, 32f));
                    Press();
                    // At chance 0 no lightning orb flies; at chance 1 exactly one.
                    var orb = OrbManager.instance.flying.OfType<LightningOrb>().SingleOrDefault();
                    Assert.Equal(chance == 1f, orb != null);
                    if (orb != null)
                    {
                        Assert.Same(other.mainHurtBox, orb.target);
                        Assert.Equal(player.damage * Configs.utilityOverloadingLightningDamage.Value, orb.damageValue);
                        // The orb starts at the enemy 22 m beyond the target with 8 bounces left.
                        Assert.Equal(8, orb.bouncesRemaining);
                    }
                });
                With(Configs.utilityGlacialFreezeChance, chance, () =>
                {
                    Setup(new[] { 3 });
                    var freeze = enemy.GetComponent<SetStateOnHurt>();
                    Press();
                    // The frozen timer is about 3 s at chance 1 and zero at chance 0, and stays
                    // near 3 after 255 more steps.
                    Assert.InRange(freeze.frozenTimer, chance * 2.9f, chance * 3f);
                    World.Step(255);
                    Assert.InRange(freeze.frozenTimer, chance * 2.8f, chance * 3f);
                });
                With(Configs.utilityCelestineChance, chance, () =>
                {
                    Setup(new[] { 6 });
                    var ai = enemy.master.GetComponent<BaseAI>();
                    Press();
                    // The enemy's AI is pointed at the player; at chance 1 one step later it has
                    // no enemy.
                    ai.currentEnemy.gameObject = player.gameObject;
                    World.Step(1);
                    Assert.Equal(chance == 1f, !ai.currentEnemy.gameObject);
                });
                With(Configs.utilityVoidtouchedChance, chance, () =>
                {
                    Setup(new[] { 8 });
                    CharacterBody other = SpawnMonster(new Vector3(6f, 0f, 12f));
                    Press();
                    // Infestation moves both body and master to the player team, gives the void
                    // elite equipment and turns the AI onto the other enemy.
                    bool infested = chance == 1f;
                    var team = infested ? TeamIndex.Player : TeamIndex.Monster;
                    Assert.Equal(team, enemy.teamComponent.teamIndex);
                    Assert.Equal(team, enemy.master.teamIndex);
                    Assert.Equal(infested, enemy.inventory.currentEquipmentIndex == DLC1Content.Elites.Void.eliteEquipmentDef.equipmentIndex);
                    Assert.Equal(infested ? other.gameObject : null, enemy.master.GetComponent<BaseAI>().currentEnemy.gameObject);
                });
            }
        }

        [Fact]
        public void VoidtouchedNeverInfestsBossesPlayersMachinesOrMasterlessBodies()
        {
            With(Configs.utilityVoidtouchedChance, 1f, () =>
            {
                // Bosses, player-controlled, mechanical and masterless bodies (null uses
                // SpawnMasterless): the scan still starts but the target stays on the monster
                // team.
                Action<CharacterBody>[] marks = { b => b.isBoss = true, b => b.isPlayerControlled = true, b => b.bodyFlags |= CharacterBody.BodyFlags.Mechanical, null };
                foreach (var mark in marks)
                {
                    Setup(new[] { 8 }, mark == null ? SpawnMasterless : null);
                    mark?.Invoke(enemy);
                    Press();
                    Assert.IsType<DroneScanState>(DroneWeapon());
                    Assert.Equal(TeamIndex.Monster, enemy.teamComponent.teamIndex);
                }
            });
        }

        /// <summary>
        /// A Huntress body made straight from its prefab without a master, placed where Setup's
        /// enemy would be and set to the monster team.
        /// </summary>
        static CharacterBody SpawnMasterless()
        {
            var prefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Huntress/HuntressBody.prefab").WaitForCompletion();
            var body = UnityEngine.Object.Instantiate(prefab, new Vector3(0f, 0f, 10f), Quaternion.identity).GetComponent<CharacterBody>();
            body.teamComponent.teamIndex = TeamIndex.Monster;
            return body;
        }
    }
}
