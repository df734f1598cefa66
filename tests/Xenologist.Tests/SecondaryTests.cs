using System.Linq;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static RoR2.Projectile.BoomerangProjectile;
using static Xenologist.Configs;

namespace Xenologist.Tests
{
    public class SecondaryTests : GameTest
    {
        static EntityStateMachine Machine(CharacterBody body) => body.GetComponents<EntityStateMachine>().First(m => m.customName == "Boomerang");

        static BoomerangVoidBehaviour[] Strikes() => Resources.FindObjectsOfTypeAll<BoomerangVoidBehaviour>();

        static GameObject Ghost(XenoBoomerang b) => b.GetComponent<ProjectileController>().ghost.gameObject;

        static CharacterBody Player(params int[] ring)
        {
            CharacterBody body = SpawnPlayer();
            SetSamples(body, ring);
            body.baseCrit = 0f; // crit is a roll
            body.RecalculateStats();
            return body;
        }

        static CharacterBody Enemy(Vector3 position)
        {
            CharacterBody enemy = SpawnMonster(position);
            enemy.baseMaxHealth = 1000f;
            enemy.RecalculateStats();
            enemy.healthComponent.health = 1000f;
            return enemy;
        }

        // The wind-up blocks the other skills until the fire curve throws.
        static XenoBoomerang Throw(CharacterBody body)
        {
            body.inputBank.skill2.down = true;
            World.Step(2);
            Assert.IsType<Secondary>(Machine(body).state);
            Assert.False(body.skillLocator.primary.CanExecute());
            for (int i = 0; i < 40 && Machine(body).state is Secondary; i++)
            {
                World.Step(1);
            }
            body.inputBank.skill2.down = false;
            World.Step(1);
            Assert.True(body.skillLocator.primary.CanExecute());
            return body.GetComponent<XenoSampleBehaviour>().boomerangBehaviour;
        }

        // A fresh press, held till the wait turns it into the recall.
        static void Recall(CharacterBody body)
        {
            body.inputBank.skill2.down = true;
            for (int i = 0; i < 25 && !(Machine(body).state is SecondaryRecall); i++)
            {
                World.Step(1);
            }
            Assert.IsType<SecondaryRecall>(Machine(body).state);
            body.inputBank.skill2.down = false;
        }

        [Fact]
        public void AThrownBoomerangHitsAnEnemyAndASecondPressRecallsIt()
        {
            CharacterBody body = Player(0);
            CharacterBody enemy = Enemy(new Vector3(0f, 0f, 12f));
            XenoBoomerang rang = Throw(body);
            World.Step(10);
            Assert.Equal(1000f - body.damage * secondaryBaseDamage.Value, enemy.healthComponent.health, 3);
            Recall(body);
            Assert.Equal(BoomerangState.FlyBack, rang.boomerang.boomerangState);
        }

        [Fact]
        public void ThrowAndRecallFollowTheSamples()
        {
            CharacterBody body = Player(0, 0, 3, 3, 3, 3, 2, 2, 2, 2);
            CharacterBody enemy = Enemy(new Vector3(0f, 0f, 3f));
            body.inputBank.aimDirection = new Vector3(0f, 0.6f, 0.8f);
            XenoBoomerang rang = Throw(body);
            float ideal = 60f * (1f + secondaryNeutralSpeed.Value * 2);
            Assert.Equal(ideal * (1f - secondaryGlacialSpeedReduction.Value * 4), rang.boomerang.travelSpeed, 3);
            Assert.Equal(1f + secondaryGlacialLifetimeMult.Value * 4, rang.boomerang.transitionDuration, 3);
            Assert.Equal(body.damage * secondaryBaseDamage.Value, rang.GetComponent<ProjectileDamage>().damage, 3);
            Assert.Equal(new[] { 0, 2, 3 }, rang.sampleModifiers);
            Assert.InRange(body.skillLocator.secondary.cooldownRemaining, 10f - 2f - 0.4f, 10f - 2f);
            float health = enemy.healthComponent.health;
            Recall(body);
            Assert.True(body.characterMotor.velocity.y > 0f);
            Assert.Equal(ideal, rang.boomerang.travelSpeed, 3);
            Assert.Equal("secondary2", body.skillLocator.secondary.skillDef.icon.name);
            float dash = rang.transform.position.z * secondaryOverloadingDashMult.Value * 4;
            World.Step(24);
            Assert.InRange(body.transform.position.z, dash * 0.9f, dash * 1.1f);
            Assert.Equal(health - body.damage * secondaryOverloadingDashDamageMult.Value, enemy.healthComponent.health, 2);
            World.Step(2);
            Assert.Equal("secondary", body.skillLocator.secondary.skillDef.icon.name);
        }

        [Fact]
        public void BlazingRecallBlastsAndDoublesTheRing()
        {
            CharacterBody body = Player(1, 0);
            XenoBoomerang rang = Throw(body);
            World.Step(16);
            CharacterBody enemy = Enemy(rang.transform.position + new Vector3(0f, -6f, 0f));
            int effects = EffectManager.spawned.Count;
            Recall(body);
            Transform hitbox = rang.GetComponentInChildren<HitBox>().transform;
            Assert.Equal(2f * (5.9f + 0.8f * 5), hitbox.localScale.x, 3);
            Assert.Equal(hitbox.localScale.x * 0.16949153f, Ghost(rang).GetComponentsInChildren<MeshRenderer>()[2].transform.localScale.x, 3);
            Assert.Equal(secondaryBlazingRange.Value * 5, Assert.Single(EffectManager.spawned.Skip(effects), e => e.prefab == Prefabs.boomerangBlazingExplosion).scale);
            Assert.Equal(1000f - body.damage * secondaryBlazingDamageMult.Value * 5, enemy.healthComponent.health, 2);
            Assert.Same(body.gameObject, enemy.healthComponent.lastDamageInfo.attacker);
        }

        // Another player's recall, as a client runs it: the boomerang comes back, the dash is that player's.
        [Fact]
        public void AClientRunsAnotherPlayersRecallWithoutAuthority()
        {
            CharacterBody body = Player(2, 0);
            XenoBoomerang rang = Throw(body);
            try
            {
                NetworkServer.active = false;
                Machine(body).SetNextState(new SecondaryRecall());
                World.Step(30);
                Assert.Equal(BoomerangState.FlyBack, rang.boomerang.boomerangState);
                Assert.Equal(0f, body.transform.position.z);
            }
            finally
            {
                NetworkServer.active = true;
            }
        }

        [Fact]
        public void MendingLuresSpeedsAndSundersAndCelestinePulls()
        {
            CharacterBody body = Player(4, 6, 0, 0, 0);
            CharacterBody enemy = Enemy(new Vector3(4f, 0f, 12f));
            BaseAI ai = enemy.master.GetComponent<BaseAI>();
            XenoBoomerang rang = Throw(body);
            RadialForce pull = rang.GetComponent<RadialForce>();
            Assert.Equal(secondaryCelestinePullRadius.Value * 2, pull.radius);
            Assert.Equal(Vector3.one * pull.radius / 3, rang.GetComponentInChildren<ObjectScaleCurve>().baseScale);
            World.Step(8);
            Assert.True(enemy.characterMotor.velocity.x < 0f);
            Assert.Same(rang.gameObject, ai.customTarget.gameObject);
            Assert.IsType<AIFolowProjectileState>(ai.stateMachine.state);
            Assert.True(Vector3.Distance(rang.transform.position, ai.goalPosition.Value) < 2f);
            Assert.Equal(2, enemy.GetBuffCount(Prefabs.enemySpeedBuff));
            Assert.Equal(0, enemy.GetBuffCount(Prefabs.sunder));
            Recall(body);
            World.Step(6);
            Assert.Equal(2, enemy.GetBuffCount(Prefabs.sunder));
            World.Step(60);
            Assert.Null(enemy.master.GetComponent<AIFollowProjectile>());
            Assert.Null(ai.customTarget.gameObject);
            Assert.IsNotType<AIFolowProjectileState>(ai.stateMachine.state);
        }

        [Fact]
        public void MalachiteStopsAndFiresAtTheNearestEnemy()
        {
            float delay = secondaryMalachiteFireDelay.Value;
            try
            {
                secondaryMalachiteFireDelay.Value = 0.25f;
                CharacterBody body = Player(5, 0, 0, 0, 0, 0, 0, 0, 0, 0);
                CharacterBody near = Enemy(new Vector3(0f, -6f, 40f)), far = Enemy(new Vector3(0f, -6f, 10f));
                XenoBoomerang rang = Throw(body);
                while (rang.currentState != BoomerangState.FlyBack)
                {
                    World.Step(1);
                }
                Vector3 stop = rang.transform.position;
                World.Step(48);
                Assert.Equal(stop, rang.transform.position);
                World.Step(4);
                Assert.NotEqual(stop, rang.transform.position);
                World.Step(30);
                Assert.Equal(1000f - 4 * body.damage * secondaryMalachiteDamage.Value, near.healthComponent.health, 2);
                Assert.Equal(1000f, far.healthComponent.health);
            }
            finally
            {
                secondaryMalachiteFireDelay.Value = delay;
            }
        }

        [Fact]
        public void PerfectedDropsMeteorsOnTheGroundBelow()
        {
            CharacterBody enemy = Enemy(new Vector3(0f, -9.5f, 36f));
            GameObject meteor = Prefabs.Load<GameObject>("RoR2/Base/Meteor/MeteorStrikeImpact.prefab");
            int effects = EffectManager.spawned.Count;
            Throw(Player(7, 0));
            World.Step(12);
            Assert.DoesNotContain(EffectManager.spawned.Skip(effects), e => e.prefab == meteor);
            GameObject ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            ground.transform.position = new Vector3(0f, -10f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(400f, 1f, 400f);
            World.Step(20);
            Assert.Equal(-9.5f, EffectManager.spawned.Skip(effects).First(e => e.prefab == meteor).origin.y, 3);
            Assert.True(enemy.healthComponent.health < 1000f);
        }

        [Fact]
        public void VoidtouchedHitsStrikeAgainWithoutChaining()
        {
            int hits = secondaryVoidtouchedHitCount.Value;
            try
            {
                secondaryVoidtouchedHitCount.Value = 2;
                CharacterBody body = Player(8, 0, 0, 0, 0);
                CharacterBody enemy = Enemy(new Vector3(0f, 0f, 12f));
                XenoBoomerang rang = Throw(body);
                World.Step(8);
                Assert.False(Ghost(rang).activeSelf);
                World.Step(10);
                Assert.Single(Strikes());
                Assert.Equal(1000f - 5 * body.damage * secondaryBaseDamage.Value, enemy.healthComponent.health, 2);
                World.Step(20);
                Assert.Empty(Strikes());
                Assert.True(Ghost(rang).activeSelf);
            }
            finally
            {
                secondaryVoidtouchedHitCount.Value = hits;
            }
        }
    }
}
