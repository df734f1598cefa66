using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace Xenologist.Tests
{
    public class PrimaryTests : GameTest
    {
        static readonly Vector3 Left = new Vector3(-10f, 0f, 10f), Right = new Vector3(10f, 0f, 10f);

        [Fact]
        public void AHeldPrimaryFiresASyringeThatHitsAnEnemyWithTheHeldSamplesTrail()
        {
            var player = SpawnPlayer();
            SetSamples(player, 1);
            var enemy = SpawnMonster(Left);
            player.inputBank.aimDirection = (enemy.corePosition - player.inputBank.aimOrigin).normalized;
            player.inputBank.skill1.down = true;
            World.Step(3);
            // No shot before the fire curve rises.
            Assert.Empty(All<ProjectileController>());
            for (int i = 0; i < 20 && All<ProjectileController>().Length == 0; i++)
            {
                World.Step(1);
            }
            var syringe = Assert.Single(All<ProjectileController>());
            Assert.Equal(player.inputBank.aimOrigin, syringe.transform.position);
            Assert.Same(Prefabs.syringeProjectileGhostBlazing, syringe.ghostPrefab);
            int effects = EffectManager.spawned.Count;
            World.Step(7);
            Assert.True(Lost(enemy) > 0f);
            Assert.Contains(EffectManager.spawned.Skip(effects), e => e.prefab == Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab"));
        }

        [Fact]
        public void NeutralCountSetsDamageAndDurationAndAGoneSampleDoesNothing()
        {
            var player = Player();
            var enemy = SpawnMonster(Left);
            SetSamples(player, Ring(1, 1));
            Shoot(player, enemy.corePosition, 1);
            float damage = player.damage * Configs.primaryBaseDamage.Value * (1f - Configs.primaryNeutralDamageReduction.Value * 9);
            float duration = 1f / Configs.primaryBaseFireCount.Value / (player.attackSpeed + Configs.primaryNeutralSpeedIncrease.Value * 9);
            var weapon = player.GetComponents<EntityStateMachine>().First(m => m.customName == "Weapon");
            var shot = weapon.state;
            SetSamples(player, 0);
            World.Step(15);
            Assert.InRange(shot.fixedAge, duration, duration + 0.021f);
            Assert.Equal(damage, Lost(enemy), 3);
            Assert.Null(enemy.GetComponent<DotController>());
        }

        [Fact]
        public void BlazingBurnsAnEnemyButRaisesAnAllysDamage()
        {
            var player = Player();
            var enemy = SpawnMonster(Left);
            var ally = SpawnMonster(Right, TeamIndex.Player);
            SetSamples(player, Ring(1, 3));
            Shoot(player, enemy);
            Shoot(player, ally);
            var burn = Assert.Single(enemy.GetComponent<DotController>().dotStacks);
            Assert.Equal(Configs.primaryBlazingDamage.Value * 3, burn.damageMultiplier, 4);
            Assert.Equal(3, ally.GetBuffCount(Prefabs.dmgUp));
            World.Step(300);
            Assert.Equal(0, ally.GetBuffCount(Prefabs.dmgUp));
        }

        [Fact]
        public void GlacialBlastsAroundAnEnemyButAdvancesAnAllysRecharge()
        {
            var player = Player();
            var enemy = SpawnMonster(Left);
            var near = SpawnMonster(new Vector3(-12f, 0f, 8f));
            var far = SpawnMonster(new Vector3(-14f, 0f, 6f));
            SetSamples(player, Ring(3, 4));
            Shoot(player, enemy);
            Assert.Equal(player.damage * Configs.primaryGlacialDamageMult.Value * 4, Lost(near), 3);
            Assert.Equal(0f, Lost(far));

            var ally = SpawnPlayer();
            ally.transform.position = Right;
            var utility = ally.skillLocator.utility;
            utility.stock = 0;
            Shoot(player, ally);
            float left = utility.skillDef.baseRechargeInterval - 4;
            Assert.InRange(utility.cooldownRemaining, left - 1f, left);
        }

        [Fact]
        public void MendingHealsAnAlly()
        {
            var player = Player();
            var ally = SpawnMonster(Right, TeamIndex.Player);
            ally.healthComponent.health = 10f;
            SetSamples(player, Ring(4, 2));
            Shoot(player, ally);
            Assert.Equal(10f + ally.healthComponent.fullHealth * Configs.primaryMendingAllyHeal.Value * 2, ally.healthComponent.health, 3);
        }

        [Fact]
        public void MalachiteHomesAndAnAllyHitSendsSkullOrbsAtEnemies()
        {
            var player = Player();
            var ally = SpawnMonster(new Vector3(1.5f, 0f, 15f), TeamIndex.Player);
            var first = SpawnMonster(new Vector3(8f, 0f, 15f));
            var second = SpawnMonster(new Vector3(-8f, 0f, 20f));
            SetSamples(player, Ring(5, 2));
            Shoot(player, new Vector3(0f, 1f, 15f));
            World.Step(50);
            float orb = ally.healthComponent.fullHealth * Configs.primaryMalachiteDamage.Value;
            Assert.Equal(orb, Lost(first), 3);
            Assert.Equal(orb, Lost(second), 3);
        }

        [Fact]
        public void AxiomSlowsAnEnemyButCloaksAnAllyAndCelestineCursesBoth()
        {
            var player = Player();
            var enemy = SpawnMonster(Left);
            var ally = SpawnMonster(Right, TeamIndex.Player);
            SetSamples(player, 6, 6, 6, 7, 7, 0, 0, 0, 0, 0);
            Shoot(player, enemy);
            Shoot(player, ally);
            Assert.Equal(3, enemy.GetBuffCount(Prefabs.slow));
            Assert.True(ally.HasBuff(RoR2Content.Buffs.Cloak));
            Assert.Equal(2, enemy.GetBuffCount(Prefabs.curse));
            Assert.Equal(2, ally.GetBuffCount(Prefabs.curse));
            World.Step(150);
            Assert.Equal(0, enemy.GetBuffCount(Prefabs.slow));
            Assert.False(ally.HasBuff(RoR2Content.Buffs.Cloak));
            Assert.Equal(2, ally.GetBuffCount(Prefabs.curse));
            World.Step(350);
            Assert.Equal(0, enemy.GetBuffCount(Prefabs.curse));
        }

        [Fact]
        public void VoidtouchedShieldsAnAllyByChance()
        {
            var chance = Configs.primaryVoidtouchedKOChance;
            float was = chance.Value;
            var shield = DLC1Content.Buffs.BearVoidReady;
            try
            {
                var player = Player();
                var ally = SpawnMonster(Right, TeamIndex.Player);
                var other = SpawnMonster(Left, TeamIndex.Player);
                SetSamples(player, Ring(8, 5));
                chance.Value = 0.2f;
                Shoot(player, ally);
                chance.Value = 0f;
                Shoot(player, other);
                Assert.True(ally.HasBuff(shield));
                Assert.False(other.HasBuff(shield));
                World.Step(250);
                Assert.False(ally.HasBuff(shield));
            }
            finally
            {
                chance.Value = was;
            }
        }

        [Fact]
        public void OverloadBouncesBetweenEnemiesCountTimesThenStops()
        {
            var player = Player();
            var a = SpawnMonster(Left);
            var b = SpawnMonster(new Vector3(-10f, 0f, 16f));
            SetSamples(player, Ring(2, 3));
            Shoot(player, a.corePosition, 0);
            var seen = new List<int>();
            for (int i = 0; i < 60; i++)
            {
                seen.AddRange(All<OverloadBounce>().Select(o => o.remainingBounces).Where(n => seen.Count == 0 || seen[seen.Count - 1] != n));
                World.Step(1);
            }
            Assert.Equal(new[] { 2, 1, 0 }, seen);
            float hit = player.damage * (1f - Configs.primaryNeutralDamageReduction.Value * 7);
            Assert.Equal(2 * hit, Lost(a), 3);
            Assert.Equal(2 * hit, Lost(b), 3);
            Assert.Empty(All<ProjectileController>());

            // None in range: it flies from the victim's centre through the impact point.
            b.healthComponent.Suicide();
            Shoot(player, a.corePosition, 7);
            var alone = Assert.Single(All<OverloadBounce>());
            Assert.True(Vector3.Dot(alone.transform.forward, (alone.transform.position - a.corePosition).normalized) > 0.9f);
            Assert.True(Vector3.Dot(alone.transform.forward, player.corePosition - a.corePosition) > 0f);
        }

        // A client may start the syringe before its owner arrives: it waits for the owner, then takes its samples.
        [Fact]
        public void ASyringeWaitsForItsOwner()
        {
            var player = Player();
            var syringe = Object.Instantiate(Prefabs.syringeProjectile, new Vector3(0f, 50f, 0f), Quaternion.identity).GetComponent<SyringeBehaviour>();
            World.Step(2);
            syringe.GetComponent<ProjectileController>().owner = player.gameObject;
            World.Step(1);
            Assert.Same(player.GetComponent<XenoSampleBehaviour>(), syringe.behaviour);
        }

        static T[] All<T>() where T : Object => Resources.FindObjectsOfTypeAll<T>();

        static int[] Ring(int type, int count) => Enumerable.Range(0, 10).Select(i => i < count ? type : 0).ToArray();

        static float Lost(CharacterBody body) => body.healthComponent.fullHealth - body.healthComponent.health;

        static CharacterBody Player()
        {
            var player = SpawnPlayer();
            player.baseCrit = 0f;
            player.RecalculateStats();
            // The drone out of the line of fire.
            player.master.GetComponent<SampleTracker>().droneMaster.GetBody().transform.position = new Vector3(0f, 0f, -200f);
            return player;
        }

        static void Shoot(CharacterBody player, CharacterBody target) => Shoot(player, target.corePosition);

        // Holds the primary until a new shot is fired at the point, then lets it fly.
        static void Shoot(CharacterBody player, Vector3 at, int fly = 15)
        {
            var before = All<ProjectileController>();
            player.inputBank.aimDirection = (at - player.inputBank.aimOrigin).normalized;
            player.inputBank.skill1.down = true;
            for (int i = 0; i < 40 && !All<ProjectileController>().Except(before).Any(); i++)
            {
                World.Step(1);
            }
            player.inputBank.skill1.down = false;
            World.Step(fly);
        }
    }
}
