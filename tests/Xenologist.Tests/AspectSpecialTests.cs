/*
 * Drives the survivor's special skill through each aspect. Helpers build a player with the HUD and
 * crosshair aimed at it and give it ten samples of one aspect. They place sturdy foes or allies on
 * the ground around the origin and press skill4 for a set number of fixed steps. Each test then
 * compares health lost, buffs, skill states or positions with the config values. Samples arrive
 * one pick at a time, so the skill and elite buff change as a count crosses ten, while SetSamples
 * rewrites the whole ring at once.
 */
using System.Linq;
using R2API;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Xunit;
using static Xenologist.Configs;

namespace Xenologist.Tests;

public class AspectSpecialTests : GameTest
{
    // The survivor; the game's HUD and crosshair hand it the panel and the dots.
    static CharacterBody Player(CharacterMaster master = null)
    {
        // Passing a master respawns on it, so a test can check what a later body of that master
        // starts with; otherwise a new player master is made.
        CharacterBody body = master ? master.SpawnBody(Vector3.zero, Quaternion.identity) : SpawnPlayer();
        Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/HUDSimple.prefab").WaitForCompletion()).GetComponent<HUD>().targetBodyObject = body.gameObject;
        Object.Instantiate(body._defaultCrosshairPrefab).GetComponent<HudElement>().targetBodyObject = body.gameObject;
        World.Step(1);
        // Zero base crit keeps hits from doubling at random; the RecalculateStats in Tough applies
        // it along with the large health.
        body.baseCrit = 0f;
        return Tough(body);
    }

    // Ten samples of aspect i picked up, as from kills.
    static CharacterBody Aspect(int i)
    {
        CharacterBody body = Player();
        for (int n = 0; n < 10; n++)
            Pick(body, i);
        return body;
    }

    /// <summary>
    /// Calls the RPC method's body directly, which adds one sample in this process without any
    /// network message.
    /// </summary>
    static void Pick(CharacterBody body, int sample) => body.GetComponent<XenoSampleBehaviour>().RpcAddSample(sample);

    /// <summary>
    /// Bodies stand on the ground plane and the player faces +z, so z is the distance ahead of it;
    /// an ally is the same monster on the player team.
    /// </summary>
    static CharacterBody Foe(float x, float z, TeamIndex team = TeamIndex.Monster) => Tough(SpawnMonster(new Vector3(x, 0f, z), team));

    static CharacterBody Ally(float x, float z) => Foe(x, z, TeamIndex.Player);

    static CharacterBody Tough(CharacterBody body)
    {
        body.baseMaxHealth = 100000f;
        body.RecalculateStats();
        return body;
    }

    static float Lost(CharacterBody body) => body.healthComponent.fullHealth - body.healthComponent.health;

    static bool Alive(CharacterBody body) => body.healthComponent.alive;

    /// <summary>
    /// steps counts the pressed step, so Press(body, 2) runs two steps: one with skill4 down, then
    /// one released or still held.
    /// </summary>
    static void Press(CharacterBody body, int steps, bool hold = false)
    {
        body.inputBank.skill4.down = true;
        World.Step(1);
        body.inputBank.skill4.down = hold;
        World.Step(steps - 1);
    }

    [Fact]
    public void TenBlazingSamplesGiveFireBreathAndAffixRedAndOneFewerUndoesBoth()
    {
        CharacterBody body = Aspect(1);
        GenericSkill special = body.skillLocator.special;
        Assert.Equal("Fire Breath", LanguageAPI.GetString(special.skillDef.skillNameToken));
        Assert.True(body.HasBuff(RoR2Content.Buffs.AffixRed));
        // A neutral pick displaces one blazing sample from the ring of ten, leaving nine, and that
        // takes away both the skill and the buff.
        Pick(body, 0);
        Assert.Same(special.baseSkill, special.skillDef);
        Assert.False(body.HasBuff(RoR2Content.Buffs.AffixRed));
    }

    [Fact]
    public void TheSpecialSwapsBetweenAspectsAndABodySpawnedWithTenStartsWithIt()
    {
        CharacterBody body = Aspect(1);
        SetSamples(body, 2, 1, 2, 2, 2, 2, 2, 2, 2, 2);
        Pick(body, 2);
        Assert.Same(SpecialPickerState.overloading, body.skillLocator.special.skillDef);
        Assert.True(body.HasBuff(RoR2Content.Buffs.AffixBlue));

        // The master outlives its body; a body respawned on it must start with the overloading
        // special, and a neutral pick still reverts it.
        Object.Destroy(body.gameObject);
        body = Player(body.master);
        Assert.Same(SpecialPickerState.overloading, body.skillLocator.special.skillDef);
        Pick(body, 0);
        Assert.Same(body.skillLocator.special.baseSkill, body.skillLocator.special.skillDef);
    }

    [Fact]
    public void PerfectedNeedsATargetOrLowHealthAndKillsItOrTheUserAtThresholdPlusCurse()
    {
        CharacterBody body = Aspect(7), foe = Foe(0f, 8f);
        GenericSkill special = body.skillLocator.special;
        HealthComponent health = body.healthComponent;
        World.Step(1);
        Assert.False(special.CanExecute());
        foe.healthComponent.health = 1f;
        World.Step(1);
        Press(body, 2);
        Assert.False(Alive(foe));
        Assert.True(Alive(body));

        // 510 steps make 10.2 s at the 0.02 s step that the Celestine test divides by, which lets
        // the skill recharge; after that only the missing target blocks it, as 20 % health shows.
        World.Step(510);
        Assert.False(special.CanExecute());
        health.health = health.fullHealth * 0.2f;
        Assert.True(special.CanExecute());
        // Four curse stacks give 0.2 curse (two give 0.1 in HookTests), so at 35 % health the user
        // falls within threshold plus curse and dies in place of the one-health foe.
        for (int i = 0; i < 4; i++)
            body.AddBuff(Prefabs.curse);
        health.health = health.fullHealth * 0.35f;
        foe = Foe(0f, 8f);
        foe.healthComponent.health = 1f;
        World.Step(1);
        Press(body, 2);
        Assert.False(Alive(body));
        Assert.True(Alive(foe));
    }

    [Fact]
    public void NeutralFiresAPiercingStunningBigCollectShotAndThrowsTheUserBack()
    {
        CharacterBody body = Player();
        // Two foes in a line, 8 and 16 ahead; both losing the full hit shows that the shot passes
        // through the first.
        CharacterBody[] foes = { Foe(0f, 8f), Foe(0f, 16f) };
        Press(body, 12);
        foreach (CharacterBody foe in foes)
        {
            DamageInfo info = foe.healthComponent.lastDamageInfo;
            Assert.Equal(body.damage * specialNeutralDamage.Value, Lost(foe), 2);
            Assert.NotEqual(DamageType.Generic, info.damageType & DamageType.Stun1s);
            Assert.True(DamageAPI.HasModdedDamageType(info, Prefabs.bigCollect));
        }
        Assert.True(body.characterMotor.velocity.y > 0f && body.characterMotor.velocity.z < 0f);
    }

    [Fact]
    public void BlazingHitsHitCountTimesInRangeWithItsConeAndBlocksExecute()
    {
        CharacterBody body = Aspect(1), near = Foe(0f, 10f), far = Foe(0f, 30f);
        near.characterMotor.mass = 1e9f;
        Press(body, 3);
        Transform cone = body.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("Muzzle").GetChild(0);
        Assert.Equal(1, cone.childCount);
        Assert.False(body.GetComponent<XenoSampleBehaviour>().canExecute);
        World.Step(80);
        var burns = near.GetComponent<DotController>().dotStacks;
        // Each hit in range adds one burn stack, so the count matches the hit count, with one
        // fewer allowed at the end of the 80 steps.
        Assert.InRange(burns.Count, specialBlazingHitCount.Value - 1, specialBlazingHitCount.Value);
        Assert.All(burns, b => Assert.Equal(specialBlazingBurnDamage.Value * 10, b.damageMultiplier, 3));
        Assert.Equal(0f, Lost(far));
    }

    [Fact]
    public void OverloadingHoversInvincibleThenDashesStrikingEachEnemyOnce()
    {
        CharacterBody body = Aspect(2), near = Foe(0f, 8f), passed = Foe(0f, 30f), far = Foe(0f, 200f);
        Press(body, 5);
        Assert.True(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
        Assert.Equal(Vector3.zero, body.transform.position);
        World.Step(40);
        // 40 steps later the user is more than 60 ahead, past the foes at 8 and 30; each lost
        // exactly one strike, and the foe at 200 lost nothing.
        Assert.True(body.transform.position.z > 60f);
        Assert.Equal(body.damage * specialOverloadingDamage.Value, Lost(near), 2);
        Assert.Equal(Lost(near), Lost(passed));
        Assert.Equal(0f, Lost(far));
    }

    [Fact]
    public void GlacialWaitsForTheReleaseThenFreezesAroundTheMarkerAndTheUser()
    {
        CharacterBody body = Aspect(3), foe = Foe(8f, 0f), behind = Foe(-41f, 0f);
        body.inputBank.aimDirection = Vector3.right;
        Press(body, 10, hold: true);
        Assert.Equal(0f, Lost(foe));
        body.inputBank.skill4.down = false;
        World.Step(2);
        Assert.Equal(body.damage * specialGlacialDamage.Value, Lost(foe), 2);
        // About a two-second freeze, read at most two steps after it began.
        Assert.InRange(foe.GetComponent<SetStateOnHurt>().frozenTimer, 1.95f, 2f);
        Assert.Same(body.gameObject, body.healthComponent.lastDamageInfo.attacker);
        Assert.Equal(0f, Lost(behind));
    }

    [Fact]
    public void GlacialAimedAtNothingStrikesAroundTheUser()
    {
        CharacterBody body = Aspect(3), near = Foe(0f, 300f);
        // The user stands 10 short of the foe and aims straight up at nothing, so only the blast
        // around the user can reach the foe.
        body.transform.position = new Vector3(0f, 0f, 290f);
        body.inputBank.aimDirection = Vector3.up;
        Press(body, 3);
        Assert.Equal(body.damage * specialGlacialDamage.Value, Lost(near), 2);
    }

    // Another player's glacial state, as a client runs it: the blast is that player's to release.
    [Fact]
    public void AClientRunsAnotherPlayersGlacialWithoutAuthority()
    {
        CharacterBody body = Aspect(3), foe = Foe(8f, 0f);
        EntityStateMachine weapon = body.GetComponents<EntityStateMachine>().First(m => m.customName == "Weapon");
        try
        {
            // NetworkServer.active is static, so this makes the process act as a client for the
            // whole try block, and finally must restore it for later tests.
            NetworkServer.active = false;
            weapon.SetNextState(new SpecialGlacial());
            World.Step(5);
            Assert.IsType<SpecialGlacial>(weapon.state);
            Assert.Equal(0f, Lost(foe));
        }
        finally
        {
            NetworkServer.active = true;
        }
    }

    [Fact]
    public void MendingHealsAlliesInRangeAfterOneSecond()
    {
        CharacterBody body = Aspect(4);
        CharacterBody[] all = { body, Ally(5f, 0f), Ally(30f, 0f), Foe(0f, 8f) };
        foreach (CharacterBody b in all)
            b.healthComponent.health = 1f;
        Press(body, 40);
        Assert.Equal(1f, all[1].healthComponent.health);
        World.Step(15);
        // At 55 steps (1.1 s) the user and the ally 5 away are full again; the ally at 30 and the
        // foe are not.
        Assert.Equal(new[] { true, true, false, false }, all.Select(b => Lost(b) == 0f));
    }

    [Fact]
    public void MalachitePushesEnemiesAwayAndStrikesThemWhileAirborne()
    {
        CharacterBody body = Aspect(5), foe = Foe(0f, 8f), far = Foe(0f, 30f);
        Press(body, 2);
        SpecialMalachiteDotBehaviour dot = foe.GetComponent<SpecialMalachiteDotBehaviour>();
        Assert.Same(body, dot.attacker);
        Assert.True(foe.characterMotor.velocity.z > 0f && !foe.characterMotor.isGrounded);
        Assert.False(far.GetComponent<SpecialMalachiteDotBehaviour>());
        for (int i = 0; i < 200 && !foe.characterMotor.isGrounded; i++)
            World.Step(1);
        Assert.True(foe.characterMotor.isGrounded);
        float lost = Lost(foe);
        Assert.True(lost >= body.damage * specialMalachiteDamage.Value * 5);
        World.Step(10);
        Assert.Equal(lost, Lost(foe));
        // Unity's bool test on a destroyed component gives false, so the dot is gone once the foe
        // lands, and no damage follows.
        Assert.False(dot);
    }

    [Fact]
    public void CelestineAttachesAWardGivingNearbyAlliesItsBuffForItsDuration()
    {
        CharacterBody body = Aspect(6), ally = Ally(10f, 0f), far = Ally(20f, 0f);
        Press(body, 3);
        BuffWard ward = body.GetComponentInChildren<BuffWard>();
        Assert.Same(body.gameObject, ward.GetComponent<NetworkedBodyAttachment>().attachedBodyObject);
        Assert.True(body.HasBuff(Prefabs.celestineBuff) && ally.HasBuff(Prefabs.celestineBuff));
        Assert.False(far.HasBuff(Prefabs.celestineBuff));
        // Duration in seconds over the 0.02 s step, plus five steps of slack; by then the ward
        // object is destroyed.
        World.Step((int)(specialCelestineDuration.Value / 0.02f) + 5);
        Assert.False(ward);
    }

    [Fact]
    public void VoidtouchedKillsEveryOtherBodyNearbyAtThreeSecondsAndLeavesTheUserLow()
    {
        CharacterBody body = Aspect(8), foe = Foe(0f, 8f), ally = Ally(5f, 0f), far = Foe(0f, 25f);
        // 140 steps are 2.8 s and the foe still lives; 15 more reach 3.1 s, past the three-second
        // mark.
        Press(body, 140);
        Assert.True(Alive(foe));
        World.Step(15);
        Assert.False(Alive(foe) || Alive(ally));
        // The foe at 25 is beyond the blast while the ally at 5 died with the foe at 8; the user
        // keeps exactly the configured health.
        Assert.True(Alive(far));
        Assert.Equal(specialVoidtouchedHPLeft.Value, body.healthComponent.health);
    }
}
