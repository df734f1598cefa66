/*
 * Checks the plug-in's hooks on damage, stats, burns and healing by building bodies directly and
 * hitting them through TakeDamage with armor bypassed. Spawn makes a player with a chosen sample
 * ring, an enemy five ahead and a player-team monster with no samples five behind, so each rule is
 * seen for an attacker with samples and one without. Hit returns health plus shield lost, so
 * multipliers read off directly. With applies a buff's stacks only around one stat check. Tests
 * that change a config value restore it in finally, because other tests read the same value.
 */
using System.Linq;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;
using static Xenologist.Prefabs;

namespace Xenologist.Tests
{
    // Expected values follow the config defaults.
    public class HookTests : GameTest
    {
        /// <summary>
        /// Set afresh by Spawn in each test that calls it.
        /// </summary>
        CharacterBody player, monster, other;

        // The player, an enemy and a body without samples (sample rules skip it).
        void Spawn(params int[] ring)
        {
            player = SpawnPlayer();
            monster = SpawnMonster(Vector3.forward * 5f);
            other = SpawnMonster(Vector3.forward * -5f, TeamIndex.Player);
            World.Step(1);
            SetSamples(player, ring);
        }

        // A 4 s burn on the enemy through InflictDot; returns its burn count.
        int Burn(CharacterBody attacker)
        {
            // Inflicts a 4 s burn at multiplier 1 and returns the count of all stacks on the
            // enemy, not only those this call added.
            DotController.InflictDot(monster.gameObject, attacker.gameObject, null, default, DotController.DotIndex.Burn, 4f, 1f);
            return monster.GetComponent<DotController>().dotStacks.Count;
        }

        // A hit (on the enemy by default), armor bypassed; returns the health lost.
        float Hit(CharacterBody attacker, float damage = 10f, DamageTypeCombo type = default, GameObject inflictor = null, bool crit = false, CharacterBody victim = null)
        {
            HealthComponent h = (victim ?? monster).healthComponent;
            float before = h.health + h.shield;
            // BypassArmor is always added so that armor never scales the result; a null attacker
            // gives a hit with no source.
            h.TakeDamage(new DamageInfo { attacker = attacker?.gameObject, inflictor = inflictor, damage = damage, crit = crit, damageType = type | DamageType.BypassArmor });
            return before - h.health - h.shield;
        }

        // Adds stacks, recalculates, checks a stat, takes the stacks away.
        static void With(CharacterBody body, BuffDef buff, int stacks, System.Func<CharacterBody, float> stat, float expected)
        {
            for (int i = 0; i < stacks; i++) body.AddBuff(buff);
            body.RecalculateStats();
            Assert.Equal(expected, stat(body), 3);
            for (int i = 0; i < stacks; i++) body.RemoveBuff(buff);
        }

        static (float, float, float, float, float, float, float, float) Stats(CharacterBody b) => (b.armor, b.damage, b.regen, b.moveSpeed, b.attackSpeed, b.maxHealth, b.maxShield, b.curse);

        [Fact]
        public void SunderMultipliesHitsAndGlacialPickupAddsArmor()
        {
            Spawn(0);
            // Each call adds a 1.5 s stack with a cap of two, so two calls leave two stacks, and
            // 10 damage then comes out as 25.
            monster.AddTimedBuff(sunder, 1.5f, 2);
            monster.AddTimedBuff(sunder, 1.5f, 2);
            Assert.Equal(10f * 1.25f * 2f, Hit(player), 3);
            float armor = player.armor;
            player.AddBuff(glacialPickup);
            player.AddBuff(glacialPickup);
            // Two pickup stacks, 8 armor each.
            Assert.Equal(armor + 16f, player.armor);

            // 75 steps are 1.5 s, so both sunder stacks have run out and a hit is a plain 10
            // again.
            World.Step(75);
            Assert.Equal(10f, Hit(player));
        }

        [Fact]
        public void StatBuffsAddPerStackAndNothingWithoutStacks()
        {
            CharacterBody body = SpawnMonster(Vector3.zero);
            World.Step(1);
            // Plain monster stats in the order Stats reads them; the expectations below scale
            // them, e.g. 13.2 is 12 × 1.1 damage, 12.6 is 7 × 1.8 speed, 72 is 90 × 0.8 health and
            // 14.4 is 12 × 1.2.
            var plain = (0f, 12f, 1f, 7f, 1f, 90f, 0f, 0f);
            Assert.Equal(plain, Stats(body));
            With(body, blazingPickup, 2, b => b.regen, 2f);
            With(body, overloadingPickup, 2, b => b.maxShield, 180f);
            With(body, perfectedPickup, 2, b => b.maxHealth, 72f);
            With(body, perfectedPickup, 2, b => b.maxShield / b.maxHealth, 0.4f);
            With(body, enemySpeedBuff, 2, b => b.moveSpeed, 12.6f);
            With(body, dmgUp, 2, b => b.damage, 13.2f);
            With(body, slow, 2, b => b.moveSpeed, 7f / 1.2f);
            With(body, slow, 2, b => b.armor, -20f);
            With(body, curse, 2, b => b.curse, 0.1f);
            With(body, curse, 2, b => b.damage, 14.4f);
            With(body, celestineBuff, 1, b => b.armor, 100f);
            With(body, celestineBuff, 1, b => b.moveSpeed, 21f);
            With(body, neutralSampleBuff, 1, b => b.attackSpeed, 1.5f);
            With(body, neutralSampleBuff, 1, b => b.moveSpeed, 10.5f);
            Assert.Equal(plain, Stats(body));
        }

        [Fact]
        public void MalachiteTakesFromAlliesWithinSixMetresNotItself()
        {
            CharacterBody body = SpawnMonster(Vector3.zero);
            CharacterBody near = SpawnMonster(Vector3.forward * 4f);
            SpawnMonster(Vector3.forward * 8f);
            // Only the body at 4 is an ally within six metres: the one at 8 is too far, and the
            // one at -3 is on the player team.
            SpawnMonster(Vector3.forward * -3f, TeamIndex.Player);
            World.Step(1);
            near.AddBuff(glacialPickup);
            Hit(null, 30f, victim: near);
            body.AddBuff(malachitePickup);
            body.AddBuff(malachitePickup);
            // Against plain 12 damage, 7 speed and 90 health, two stacks give 13.2 damage, 96
            // health, 0.8 armor and 0.1 more regen and attack speed; speed stays 7.
            Assert.Equal((0.8f, 13.2f, 1.1f, 7f, 1.1f, 96f, 0f, 0f), Stats(body));
        }

        [Fact]
        public void DisableHealingStopsHealingForEightSeconds()
        {
            Spawn(0);
            Hit(player);
            Assert.False(monster.HasBuff(RoR2Content.Buffs.HealingDisabled));
            DamageTypeCombo type = default;
            DamageAPI.AddModdedDamageType(ref type, disableHealing);
            Hit(player, type: type);
            Assert.Equal(0f, monster.healthComponent.Heal(5f, default));
            // At 0.02 s a step, the 400th step is the 8 s mark: healing is still off after 399
            // steps and back after one more.
            World.Step(399);
            Assert.True(monster.HasBuff(RoR2Content.Buffs.HealingDisabled));
            World.Step(1);
            Assert.Equal(5f, monster.healthComponent.Heal(5f, default));
        }

        [Fact]
        public void PerfectedScanOnEitherSideMultipliesHits()
        {
            // One perfected sample and nine neutral; the scan works whether the enemy or the
            // attacker carries it, but only for an attacker that holds a perfected sample.
            Spawn(7, 0, 0, 0, 0, 0, 0, 0, 0, 0);
            Assert.Equal(10f, Hit(player));
            monster.AddTimedBuff(perfectedScan, 5f);
            Assert.Equal(15f, Hit(player));
            // other has no samples, so the enemy's scan gives it no bonus.
            Assert.Equal(10f, Hit(other));
            monster.ClearTimedBuffs(perfectedScan);
            player.AddTimedBuff(perfectedScan, 5f);
            Assert.Equal(15f, Hit(player));
            SetSamples(player, 0);
            Assert.Equal(10f, Hit(player));
        }

        [Fact]
        public void NeutralScanCritsByConfigAndNeutralCount()
        {
            Spawn(0);
            float chance = Configs.utilityNeutralCrit.Value;
            try
            {
                Configs.utilityNeutralCrit.Value = 1f;
                Assert.Equal(10f, Hit(player));
                monster.AddTimedBuff(neutralScan, 5f);
                // With crit chance 1 the scan turns the hit into a crit, doubling 10 to 20.
                Assert.Equal(20f, Hit(player));
                SetSamples(player, 1);
                // A ring with no neutral sample gets no crit from the scan.
                Assert.Equal(10f, Hit(player));
                SetSamples(player, 0);
                Configs.utilityNeutralCrit.Value = 0f;
                Assert.Equal(10f, Hit(player));
                // With chance 0 the scan adds nothing, but a hit already marked crit still
                // doubles.
                Assert.Equal(20f, Hit(player, crit: true));
            }
            finally
            {
                Configs.utilityNeutralCrit.Value = chance;
            }
        }

        [Fact]
        public void IgniteOnHitBecomesTheBlazingBurn()
        {
            // The five-entry ring repeats, so the ten slots hold two blazing samples.
            Spawn(1, 0, 0, 0, 0);
            HealthComponent health = monster.healthComponent;
            Hit(other, type: DamageType.IgniteOnHit);
            Assert.Equal(DamageType.IgniteOnHit | DamageType.BypassArmor, health.lastDamageInfo.damageType.damageType);
            Hit(player, type: DamageType.IgniteOnHit);
            // For the attacker with samples, the IgniteOnHit flag is stripped and replaced by a
            // single 10 s burn at multiplier 1, credited to the player.
            Assert.Equal(DamageType.BypassArmor, health.lastDamageInfo.damageType.damageType);
            DotController.DotStack burn = Assert.Single(monster.GetComponent<DotController>().dotStacks);
            Assert.Equal((player.gameObject, 10f, 1f), (burn.attackerObject, burn.timer, burn.damageMultiplier));
        }

        [Fact]
        public void SyringeMendingHealsAndVoidtouchedStrikesOnce()
        {
            // The ring repeats, giving two mending and two voidtouched samples.
            Spawn(4, 8, 0, 0, 0);
            var syringe = new GameObject("Syringe").AddComponent<SyringeBehaviour>();
            GameObject shot = syringe.gameObject;
            syringe.sampleModifiers.Add(SampleInteraction.SampleIdentifier.Mending_Sample);
            Hit(null, 50f, victim: player);
            float health = player.healthComponent.health;
            Hit(player, 50f, inflictor: shot);
            Assert.Equal(health, player.healthComponent.health);
            World.Step(31);
            // 31 steps on, the player has healed 10 % of the 50 damage per mending sample: 50 ×
            // 0.1 × 2 = 10.
            Assert.Equal(health + 50f * 0.1f * 2, player.healthComponent.health, 3);

            syringe.sampleModifiers[0] = SampleInteraction.SampleIdentifier.Voidtouched_Sample;
            player.baseCrit = 0f;
            monster.baseMaxHealth = 10000f;
            monster.RecalculateStats();
            player.RecalculateStats();
            float chance = Configs.primaryVoidtouchedKOChance.Value;
            var hits = GlobalEventManager.instance.hitsEnemy;
            // n marks how many entries hitsEnemy already held, so only the hits added below are
            // checked.
            int n = hits.Count;
            try
            {
                Configs.primaryVoidtouchedKOChance.Value = 0f;
                Assert.Equal(10f, Hit(player, inflictor: shot));
                Assert.Equal(n, hits.Count);
                Configs.primaryVoidtouchedKOChance.Value = 1f;
                float extra = player.damage * 30f;
                // Chance 1 adds one extra hit of 30 times the player's damage, which bypasses
                // armor and block and shows in void colour.
                Assert.Equal(10f + extra, Hit(player, inflictor: shot), 3);
                DamageInfo info = Assert.Single(hits.Skip(n)).damageInfo;
                Assert.Equal((extra, DamageType.BypassArmor | DamageType.BypassBlock, DamageColorIndex.Void), (info.damage, info.damageType.damageType, info.damageColorIndex));
            }
            finally
            {
                Configs.primaryVoidtouchedKOChance.Value = chance;
            }
        }

        [Fact]
        public void BlazingScanAddsOneExtraBurnThatDoesNotChain()
        {
            Spawn(1, 0, 0, 0, 0);
            monster.AddTimedBuff(blazingScan, 5f);
            // A burn from the body with no samples adds one stack and leaves the scan in place.
            Assert.Equal(1, Burn(other));
            Assert.True(monster.HasBuff(blazingScan));
            // The player's burn adds its own 4 s stack and one extra 10 s stack at double
            // multiplier, consuming the scan: 1 + 2 = 3.
            Assert.Equal(3, Burn(player));
            Assert.False(monster.HasBuff(blazingScan));
            var stacks = monster.GetComponent<DotController>().dotStacks;
            Assert.Equal((4f, 1f), (stacks[1].timer, stacks[1].damageMultiplier));
            Assert.Equal((player.gameObject, 10f, 2f), (stacks[2].attackerObject, stacks[2].timer, stacks[2].damageMultiplier));
            // The next burn adds only its own stack, so the extra burn does not set off another.
            Assert.Equal(4, Burn(player));
        }
    }
}
