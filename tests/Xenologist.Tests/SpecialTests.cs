/*
 * Tests for the survivor's special: kills with a modded damage type drop sample pickups whose
 * index follows the victim's elite aspect, touching a pickup writes it into the ten-slot ring, and
 * the HUD panel, counters, crosshair dots, heal packs and pickup lifetime follow. SpawnHolding
 * puts the ring on the master before the body exists, and MakeHud builds the game's HUD and
 * crosshair for that body. Kill spawns a victim and lands one overwhelming hit carrying the chosen
 * damage type. Drops calls Kill and then destroys every pickup, so each call sees only its own
 * drops.
 */
using System.Linq;
using R2API;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Xenologist.Tests
{
    public class SpecialTests : GameTest
    {
        // A master already holding this ring (samples outlive the body); no ten of one: the base special.
        static CharacterBody SpawnHolding(params int[] ring)
        {
            CharacterMaster master = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            master.bodyPrefab = MainPlugin.characterPrefab;
            // Set before SpawnBody so the new body finds the ring already in place.
            master.gameObject.AddComponent<SampleTracker>().sampleList = ring.ToList();
            CharacterBody body = master.SpawnBody(Vector3.zero, Quaternion.identity);
            // One step lets the freshly spawned body's components start before the test uses them.
            World.Step(1);
            return body;
        }

        // The game's part: the HUD and the body's crosshair, made for the body.
        static HUD MakeHud(CharacterBody body)
        {
            // WaitForCompletion blocks until the asset is loaded, so the test stays synchronous.
            GameObject prefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/HUDSimple.prefab").WaitForCompletion();
            HUD hud = Object.Instantiate(prefab).GetComponent<HUD>();
            hud.targetBodyObject = body.gameObject;
            // The crosshair is made separately and pointed at the body; until HUD and crosshair
            // exist, added samples are ignored, as the slot-wrapping test shows.
            Object.Instantiate(body._defaultCrosshairPrefab).GetComponent<HudElement>().targetBodyObject = body.gameObject;
            World.Step(1);
            return hud;
        }

        /// <summary>
        /// FindObjectsOfTypeAll also returns inactive objects, so a pickup only leaves this result
        /// once its object is really destroyed.
        /// </summary>
        static SampleInteraction[] Pickups() => Resources.FindObjectsOfTypeAll<SampleInteraction>();
        /// <summary>
        /// Texts in hierarchy order: index i is kind i's counter, so sample 3 shows at [3].
        /// </summary>
        static string[] Counters(HUD hud) => hud.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();

        static CharacterBody Kill(CharacterBody attacker, BuffDef buff, DamageAPI.ModdedDamageType type, bool inflictor = true, string token = null)
        {
            // The victim stands 40 m ahead, clear of the attacker.
            CharacterBody victim = SpawnMonster(new Vector3(0f, 0f, 40f));
            if (buff)
            {
                victim.AddBuff(buff);
            }
            // A token override lets a plain monster pass as another kind: the shopkeeper name
            // alone yields index 7.
            victim.baseNameToken = token ?? victim.baseNameToken;
            DamageTypeCombo damageType = DamageTypeCombo.GenericSpecial;
            DamageAPI.AddModdedDamageType(ref damageType, type);
            // 1e6 damage kills in one hit; passing a null inflictor exercises the case where no
            // sample drops.
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker.gameObject, inflictor = inflictor ? attacker.gameObject : null, damage = 1e6f, damageType = damageType });
            return victim;
        }

        // Indices dropped by a kill (the drops are removed).
        static int[] Drops(CharacterBody killer, BuffDef buff, DamageAPI.ModdedDamageType type, bool inflictor = true, string token = null)
        {
            Kill(killer, buff, type, inflictor, token);
            SampleInteraction[] drops = Pickups();
            // DestroyImmediate, not Destroy, so the next Pickups call in the same frame no longer
            // finds these drops.
            System.Array.ForEach(drops, d => Object.DestroyImmediate(d.gameObject));
            return drops.Select(d => d.sampleIndex).ToArray();
        }

        [Fact]
        public void OrbKillDropsASampleAndTouchingItFillsTheNextSlot()
        {
            CharacterBody player = SpawnHolding(0, 0, 0, 0, 0, 0, 0, 0, 0, 2);
            HUD hud = MakeHud(player);
            CharacterBody plain = SpawnMonster(new Vector3(-8f, 0f, 15f));
            CharacterBody elite = SpawnMonster(new Vector3(-7f, 0f, 15f));
            // AffixRed maps to index 1, so the elite should drop 1 and the plain one 0.
            elite.AddBuff(RoR2Content.Buffs.AffixRed);
            // Health cut to 50 so the special's hits kill both.
            plain.healthComponent.health = elite.healthComponent.health = 50f;
            // Aimed past the drone, which hovers in front of the body.
            player.inputBank.aimDirection = new Vector3(-7.5f, 0f, 15f).normalized;
            player.inputBank.skill4.down = true;
            World.Step(2);
            player.inputBank.skill4.down = false;
            // Forty steps let the attack reach and kill both targets.
            World.Step(40);
            Assert.False(plain.healthComponent.alive || elite.healthComponent.alive);
            SampleInteraction[] drops = Pickups();
            Assert.Equal(2, drops.Length);
            // The plain monster stands at x = -8, left of the -7.5 midpoint, so its drop is the
            // one with index 0.
            Assert.Equal(0, drops.Single(d => d.transform.position.x < -7.5f).sampleIndex);

            // Velocity cleared so the body stays on the drop it is moved onto.
            player.characterMotor.velocity = Vector3.zero;
            player.transform.position = drops.Single(d => d.sampleIndex == 1).transform.position;
            World.Step(2);
            // The neutral one lies within reach too: both are taken, in turn.
            Assert.Empty(Pickups());
            Assert.Equal(new[] { 0, 0, 1, 0, 0, 0, 0, 0, 0, 2 }, player.GetComponent<XenoSampleBehaviour>().tracker.sampleList);
            // Counter 1 is the blazing kind: one sample of it now in the ring.
            Assert.Equal("x1", Counters(hud)[1]);
        }

        [Fact]
        public void DropIndexFollowsTheAspectForCollectKillsBySurvivor()
        {
            CharacterBody player = SpawnPlayer();
            // No aspect gives the neutral index 0.
            Assert.Equal(new[] { 0 }, Drops(player, null, Prefabs.collect));
            BuffDef[] aspects = { RoR2Content.Buffs.AffixRed, RoR2Content.Buffs.AffixBlue, RoR2Content.Buffs.AffixWhite, DLC1Content.Buffs.EliteEarth, RoR2Content.Buffs.AffixPoison, RoR2Content.Buffs.AffixHaunted, RoR2Content.Buffs.AffixLunar, DLC1Content.Buffs.EliteVoid };
            // Aspect i drops index i + 1, so the array order is the mapping under test.
            for (int i = 0; i < aspects.Length; i++)
            {
                Assert.Equal(new[] { i + 1 }, Drops(player, aspects[i], Prefabs.collect));
            }
            Assert.Equal(new[] { 7 }, Drops(player, null, Prefabs.collect, token: "SHOPKEEPER_BODY_NAME"));
            // Without an inflictor, without the collect type, or with a monster as killer, nothing
            // drops.
            Assert.Empty(Drops(player, null, Prefabs.collect, inflictor: false));
            Assert.Empty(Drops(player, null, Prefabs.disableHealing));
            Assert.Empty(Drops(SpawnMonster(new Vector3(0f, 0f, 60f)), null, Prefabs.collect));
        }

        [Fact]
        public void BigCollectKillFansThreeSamples()
        {
            Vector3 core = Kill(SpawnPlayer(), null, Prefabs.bigCollect).corePosition;
            Vector3[] at = Pickups().Select(p => p.transform.position - core).ToArray();
            Assert.Equal(3, at.Length);
            // All three lie on a unit circle round the victim's core, one straight ahead.
            Assert.All(at, v => Assert.Equal(1f, v.magnitude, 3));
            Assert.Contains(at, v => Vector3.Distance(v, Vector3.forward) < 1e-3f);
            // Pairwise gaps of sqrt(3) make an equilateral triangle: on radius 1 a 120° chord is 2
            // sin 60° ≈ 1.732.
            Assert.All(new[] { at[0] - at[1], at[1] - at[2], at[2] - at[0] }, d => Assert.Equal(Mathf.Sqrt(3f), d.magnitude, 3));
        }

        [Fact]
        public void CollectedSampleTakesTheNextSlotWrappingAfterTen()
        {
            CharacterBody player = SpawnPlayer();
            XenoSampleBehaviour b = player.GetComponent<XenoSampleBehaviour>();
            // No HUD counters or crosshair dots yet: ignored.
            b.RpcAddSample(3);
            Assert.DoesNotContain(3, b.tracker.sampleList);
            HUD hud = MakeHud(player);
            int[] raised = null;
            b.onSampleUpdated += (ring, counts) => raised = counts.ToArray();
            // From slot 9 the next slot wraps to 0.
            b.tracker.currentSampleIndex = 9;
            b.RpcAddSample(3);
            Assert.Equal(0, b.tracker.currentSampleIndex);
            Assert.Equal(new[] { 3, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, b.tracker.sampleList);
            // The ring now holds nine 0s and one 3, so count[0] is 9 and count[3] is 1.
            Assert.Equal(new[] { 9, 0, 0, 1, 0, 0, 0, 0, 0 }, b.tracker.sampleCount);
            Assert.Equal(b.tracker.sampleCount, raised);
            // Kinds with zero samples show an empty counter rather than "x0".
            Assert.Equal(new[] { "x9", "", "", "x1", "", "", "", "", "" }, Counters(hud));
            Assert.Equal(b.dotColor(3), b.dots[0].color);
            Assert.Same(Prefabs.glacial, b.displaySamples[0].material);
            // -36 degrees is one tenth of a turn, one step per slot of the ten.
            Assert.Equal(-36f, b.tracker.crosshairRotation);
        }

        [Fact]
        public void CrosshairDotsShowTheRingAndTurn()
        {
            CharacterBody player = SpawnPlayer();
            SetSamples(player, 0, 1, 2, 3, 4, 5, 6, 7, 8, 1);
            MakeHud(player);
            XenoSampleBehaviour b = player.GetComponent<XenoSampleBehaviour>();
            Assert.Equal(b.tracker.sampleList.Select(b.dotColor), b.dots.Select(d => d.color));
            b.RpcAddSample(2);
            World.Step(1);
            // After one step the dot root has turned only partway (1 to 35 degrees), so it eases
            // toward the target angle rather than snapping.
            Assert.InRange(Vector3.Angle(b.dotRoot.localRotation * Vector3.up, Vector3.up), 1f, 35f);
            World.Step(50);
            // Fifty more steps bring it within half a degree of -36.
            Assert.True(Vector3.Angle(b.dotRoot.localRotation * Vector3.up, Quaternion.Euler(0f, 0f, -36f) * Vector3.up) < 0.5f);
        }

        [Fact]
        public void PanelShowsOnlyForTheSurvivor()
        {
            CharacterBody player = SpawnPlayer();
            HUD hud = MakeHud(player);
            GameObject panel = hud.GetComponent<HUDTracker>().samplePanel;
            Assert.True(panel.activeSelf);
            // The default ring is ten neutral samples, shown as "x10" on counter 0.
            Assert.Equal("x10", Counters(hud)[0]);
            // Tooltip 1 belongs to the blazing kind; its body holds the secondary text and ends
            // with the special text.
            TooltipProvider tip = panel.GetComponentsInChildren<TooltipProvider>()[1];
            Assert.Equal("<color=#cb3526>Blazing</color>", tip.overrideTitleText);
            Assert.Contains(MainPlugin.SECONDARY1DESCRIPTION, tip.overrideBodyText);
            Assert.EndsWith(MainPlugin.SPECIAL1DESCRIPTION, tip.overrideBodyText);
            hud.targetBodyObject = SpawnMonster(new Vector3(0f, 0f, 40f)).gameObject;
            // One step is needed for the panel to notice the new target and hide.
            World.Step(1);
            Assert.False(panel.activeSelf);
        }

        [Fact]
        public void SunderedVictimLeavesAHealPack()
        {
            CharacterBody player = SpawnPlayer();
            // Five samples of kind 4 set the pack's size.
            SetSamples(player, 4, 4, 4, 4, 4, 0, 0, 0, 0, 0);
            Kill(player, Prefabs.sunder, Prefabs.disableHealing);
            HealthPickup pack = Assert.Single(Resources.FindObjectsOfTypeAll<HealthPickup>());
            Assert.Equal(8f, pack.flatHealing);
            Assert.Equal(0.1f, pack.fractionalHealing, 4);
            Assert.Equal(TeamIndex.Player, pack.transform.parent.GetComponent<TeamFilter>().teamIndex);
            // Scale is the fourth root of the count: 5 samples give about 1.495.
            Assert.Equal(Mathf.Pow(5f, 0.25f), pack.transform.parent.localScale.x, 4);
        }

        [Fact]
        public void UncollectedSampleShowsItsColourAndGoesAfter20s()
        {
            Kill(SpawnPlayer(), RoR2Content.Buffs.AffixBlue, Prefabs.collect);
            SampleInteraction pickup = Assert.Single(Pickups());
            World.Step(1);
            Assert.Same(Prefabs.overloading, pickup.renderer.material);
            // 997 steps in the pickup still exists; after 1002 it is gone, the 20 s of the test's
            // name at the 50 steps per second these numbers imply.
            World.Step(996);
            Assert.True(pickup);
            World.Step(5);
            Assert.False(pickup);
        }
    }
}
