/*
 * Adds game hooks that give the Xenologist character's sample system its combat effects. Damage,
 * DoT, stat and death events are routed into static handlers that read buffs on the bodies
 * involved and sample counts from the attacker's XenoSampleBehaviour. Nearly every effect scales
 * linearly with a buff stack count or a sample count multiplied by a Configs value. The damage
 * handler rewrites the DamageInfo before the original TakeDamage runs, so its changes apply to the
 * same hit. The death handler spawns heal packs and networked sample pickups.
 */
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Orbs;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Xenologist
{
    class Hook
    {
        /// <summary>
        /// Subscribes the four handlers; each call adds another subscription, so calling it twice
        /// would run every effect twice per event.
        /// </summary>
        internal static void Hooks()
        {
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            GlobalEventManager.onCharacterDeathServer += GlobalEventManager_onCharacterDeathServer;
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;

            On.RoR2.DotController.InflictDot_refInflictDotInfo += DotController_InflictDot_refInflictDotInfo;
        }

        /// <summary>
        /// Runs the original DoT code first, then adds an extra burn when a burn lands on a victim
        /// carrying the blazing scan buff from an attacker that has samples.
        /// </summary>
        private static void DotController_InflictDot_refInflictDotInfo(On.RoR2.DotController.orig_InflictDot_refInflictDotInfo orig, ref InflictDotInfo inflictDotInfo)
        {
            orig(ref inflictDotInfo);
            if (inflictDotInfo.dotIndex == DotController.DotIndex.Burn && inflictDotInfo.victimObject && inflictDotInfo.attackerObject)
            {
                var victim = inflictDotInfo.victimObject.GetComponent<CharacterBody>();
                var attackerSample = inflictDotInfo.attackerObject.GetComponent<XenoSampleBehaviour>();
                // The victim body is read with GetComponent and used directly, so the victim
                // object is expected to carry a CharacterBody.
                if (victim.HasBuff(Prefabs.blazingScan) && attackerSample)
                {
                    // Clearing the scan before the extra burn means each scan grants the bonus
                    // only once, even though the extra burn is itself a burn application.
                    victim.ClearTimedBuffs(Prefabs.blazingScan);
                    // Burn of duration 10 whose damage multiplier is the utility blazing config
                    // times sampleCount[1]; e.g. 0.5 with 3 samples gives 1.5.
                    DotController.InflictDot(inflictDotInfo.victimObject, inflictDotInfo.attackerObject, null, default, DotController.DotIndex.Burn, 10, Configs.utilityBlazingDamage.Value * attackerSample.sampleCount[1]);
                }
            }
        }

        /// <summary>
        /// Adds stat contributions from this mod's buffs. Stack-counted buffs scale linearly, while
        /// celestineBuff and neutralSampleBuff give flat values however many stacks exist.
        /// </summary>
        static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.HasBuff(Prefabs.blazingPickup))
            {
                // Each stack adds 50% regen multiplier; 2 stacks give +1.0.
                args.regenMultAdd += 0.5f * sender.GetBuffCount(Prefabs.blazingPickup);
            }
            if (sender.HasBuff(Prefabs.overloadingPickup))
            {
                // Each stack adds base shield equal to the body's maxHealth value as read at this
                // moment.
                args.baseShieldAdd += sender.maxHealth * sender.GetBuffCount(Prefabs.overloadingPickup);
            }
            if (sender.HasBuff(Prefabs.glacialPickup))
            {
                args.armorAdd += 8 * sender.GetBuffCount(Prefabs.glacialPickup);
            }
            if (sender.HasBuff(Prefabs.perfectedPickup))
            {
                // Per stack: 10% less health and shield worth 20% of maxHealth; 3 stacks give -30%
                // health and +60% shield.
                args.healthMultAdd += -0.1f * sender.GetBuffCount(Prefabs.perfectedPickup);
                args.baseShieldAdd += sender.maxHealth * 0.2f * sender.GetBuffCount(Prefabs.perfectedPickup);
            }
            // Borrows stats from nearby allies within 6 units. It is evaluated only when stats are
            // recalculated, so moving allies do not change the bonus until the next recalculation.
            if (sender.HasBuff(Prefabs.malachitePickup))
            {
                int bufCount = sender.GetBuffCount(Prefabs.malachitePickup);
                SphereSearch sphereSearch = new SphereSearch();
                sphereSearch.radius = 6f;
                sphereSearch.mask = LayerIndex.entityPrecise.mask;
                sphereSearch.origin = sender.corePosition;
                TeamMask mask = TeamMask.none;
                mask.AddTeam(sender.teamComponent.teamIndex);
                // Keeps hurtboxes of the sender's own team and reduces them to one per entity, so
                // a multi-hurtbox ally counts once.
                var list = sphereSearch.RefreshCandidates().FilterCandidatesByHurtBoxTeam(mask).OrderCandidatesByDistance().FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes().ToList();
                foreach (HurtBox item in list)
                {
                    // The sender's own body is also found by the search and is skipped here.
                    if (item.healthComponent != sender.healthComponent && item.healthComponent.body)
                    {
                        args.armorAdd += item.healthComponent.body.armor * 0.05f * bufCount;
                        args.baseAttackSpeedAdd += item.healthComponent.body.attackSpeed * 0.05f * bufCount;
                        args.baseDamageAdd += item.healthComponent.body.damage * 0.05f * bufCount;
                        // Uses the ally's current health, not its max. With 2 stacks an ally at
                        // 200 health adds 20 base health, and an ally with damage 20 adds 2 base
                        // damage.
                        args.baseHealthAdd += item.healthComponent.health * 0.05f * bufCount;
                        args.baseRegenAdd += item.healthComponent.body.regen * 0.05f * bufCount;
                    }
                }
            }
            
            // Config-driven buffs below add value times stack count; GetBuffCount returning zero
            // skips them.
            int enemySpeedBuffCount = sender.GetBuffCount(Prefabs.enemySpeedBuff);
            if(enemySpeedBuffCount > 0)
            {
                args.moveSpeedMultAdd += Configs.secondaryMendingSpeedBuff.Value * enemySpeedBuffCount;
            }

            int dmgBuffCount = sender.GetBuffCount(Prefabs.dmgUp);
            if(dmgBuffCount > 0)
            {
                args.damageMultAdd += Configs.primaryBlazingAllyDamage.Value * dmgBuffCount;
            }

            int slowBuffCount = sender.GetBuffCount(Prefabs.slow);
            if (slowBuffCount > 0)
            {
                // Slow stacks both reduce move speed and subtract armor per stack.
                args.moveSpeedReductionMultAdd += Configs.primaryCelestineSlowMult.Value * slowBuffCount;
                args.armorAdd += -Configs.primaryCelestineArmorReduction.Value * slowBuffCount;
            }

            int curseBuffCount = sender.GetBuffCount(Prefabs.curse);
            if (curseBuffCount > 0)
            {
                args.baseCurseAdd += Configs.primaryPerfectedCurseMult.Value * curseBuffCount;
                args.damageMultAdd += Configs.primaryPerfectedDamageMult.Value * curseBuffCount;
            }

            if (sender.HasBuff(Prefabs.celestineBuff))
            {
                args.armorAdd += Configs.specialCelestineArmor.Value;
                args.moveSpeedMultAdd += Configs.specialCelestineSpeed.Value;
            }

            if (sender.HasBuff(Prefabs.neutralSampleBuff))
            {
                args.attackSpeedMultAdd += 0.5f;
                args.moveSpeedMultAdd += 0.5f;
            }
        }

        /// <summary>
        /// Server-side death handling; only runs when a victim body, an attacker and an inflictor
        /// are all present.
        /// </summary>
        private static void GlobalEventManager_onCharacterDeathServer(DamageReport damageReport)
        {
            // Without a XenoSampleBehaviour on the attacker, no death effect happens.
            if (damageReport.victimBody && damageReport.attacker && damageReport.damageInfo.inflictor)
            {
                var attackSample = damageReport.attacker.GetComponent<XenoSampleBehaviour>();
                if (attackSample)
                {
                    if (damageReport.victimBody.HasBuff(Prefabs.sunder))
                    {
                        int stackCount = attackSample.GetSampleCount(SampleInteraction.SampleIdentifier.Mending_Sample);
                        // Heal pack scale grows with the fourth root of Mending samples: 16
                        // samples give scale 2 and fractional healing 0.32 on top of the flat 8.
                        float size = Mathf.Pow(stackCount, 0.25f);
                        var healPack = UnityEngine.Object.Instantiate(Prefabs.Load<GameObject>("RoR2/Base/Tooth/HealPack.prefab"), damageReport.victimBody.transform.position, UnityEngine.Random.rotation);
                        var teamFilter = healPack.GetComponent<TeamFilter>();
                        if (teamFilter)
                        {
                            // The pack is bound to the killer's team so it serves that team.
                            teamFilter.teamIndex = damageReport.attackerTeamIndex;
                        }
                        var healthPickup = healPack.GetComponentInChildren<HealthPickup>();
                        if (healthPickup)
                        {
                            healthPickup.flatHealing = 8;
                            healthPickup.fractionalHealing = 0.02f * stackCount;
                        }
                        healPack.transform.localScale = new Vector3(size, size, size);
                        NetworkServer.Spawn(healPack);
                    }

                    bool isCollect = DamageAPI.HasModdedDamageType(damageReport.damageInfo, Prefabs.collect);
                    bool isBigCollect = DamageAPI.HasModdedDamageType(damageReport.damageInfo, Prefabs.bigCollect);
                    // The collect check alone spawns one pickup; the big collect check
                    // additionally requires an active server and spawns three.
                    if (isCollect || (isBigCollect && NetworkServer.active))
                    {
                        // Identifier 0 stays for non-elite victims other than the shopkeeper.
                        int spawnCount = isCollect ? 1 : 3;
                        int sampleIdentifier = 0;
                        // The shopkeeper body is matched by its name token and mapped to
                        // identifier 7, the same identifier as the lunar elite.
                        if(damageReport.victimBody.baseNameToken == "SHOPKEEPER_BODY_NAME")
                        {
                            sampleIdentifier = 7;
                        }
                        else if (damageReport.victimBody.isElite)
                        {
                            // Scans every elite buff; if the victim has several, the last match in
                            // catalog order decides the identifier.
                            for (int j = 0; j < BuffCatalog.eliteBuffIndices.Length; j++)
                            {
                                BuffIndex buffIndex = BuffCatalog.eliteBuffIndices[j];
                                if (damageReport.victimBody.HasBuff(buffIndex))
                                {
                                    switch (buffIndex)
                                    {
                                        // An elite buff not listed below yields a random
                                        // identifier from RangeInt(0, 9).
                                        default:
                                            sampleIdentifier = RoR2Application.rng.RangeInt(0, 9);
                                            break;
                                        case BuffIndex buffIndex2 when buffIndex2 == RoR2Content.Buffs.AffixRed.buffIndex:
                                            sampleIdentifier = 1;
                                            break;
                                        case BuffIndex buffIndex2 when buffIndex2 == RoR2Content.Buffs.AffixBlue.buffIndex:
                                            sampleIdentifier = 2;
                                            break;
                                        case BuffIndex buffIndex2 when buffIndex2 == RoR2Content.Buffs.AffixWhite.buffIndex:
                                            sampleIdentifier = 3;
                                            break;
                                        case BuffIndex buffIndex2 when buffIndex2 == DLC1Content.Buffs.EliteEarth.buffIndex:
                                            sampleIdentifier = 4;
                                            break;
                                        case BuffIndex buffIndex2 when buffIndex2 == RoR2Content.Buffs.AffixPoison.buffIndex:
                                            sampleIdentifier = 5;
                                            break;
                                        case BuffIndex buffIndex2 when buffIndex2 == RoR2Content.Buffs.AffixHaunted.buffIndex:
                                            sampleIdentifier = 6;
                                            break;
                                        case BuffIndex buffIndex2 when buffIndex2 == RoR2Content.Buffs.AffixLunar.buffIndex:
                                            sampleIdentifier = 7;
                                            break;
                                        case BuffIndex buffIndex2 when buffIndex2 == DLC1Content.Buffs.EliteVoid.buffIndex:
                                            sampleIdentifier = 8;
                                            break;
                                    }
                                }
                            }
                        }

                        // Pickups are spread evenly around the victim's horizontal facing: for 3
                        // pickups the angles are 0, 120 and 240 degrees.
                        float angle = 360f / spawnCount;
                        Vector3 vector = Vector3.ProjectOnPlane(damageReport.victimBody.transform.forward, Vector3.up);
                        for (int i = 0; i < spawnCount; i++)
                        {
                            Vector3 direction = Quaternion.AngleAxis(angle * i, Vector3.up) * vector;
                            // spawnCount / 2 is integer division, so one pickup spawns at the core
                            // position (offset 0) and three spawn 1 unit out; the offset direction
                            // is not normalized, so a tilted victim shortens it.
                            var pickup = UnityEngine.Object.Instantiate(Prefabs.samplePickup, damageReport.victimBody.corePosition + direction * (spawnCount / 2), Quaternion.identity);
                            // The sample index is set before NetworkServer.Spawn so the initial
                            // spawn state sent to clients already carries it.
                            pickup.GetComponent<SampleInteraction>().NetworksampleIndex = sampleIdentifier;
                            NetworkServer.Spawn(pickup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All changes are made to damageInfo before orig at the end, so the multipliers, crit roll
        /// and flag removal apply to this very hit.
        /// </summary>
        private static void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            if (damageInfo.attacker && self.body)
            {
                // Sunder and healing-disable apply for any attacker; the remaining effects need an
                // attacker with both a CharacterBody and samples.
                int sunderCount = self.body.GetBuffCount(Prefabs.sunder);
                if (sunderCount > 0)
                {
                    // Damage is multiplied by config times stacks, not one plus that product; e.g.
                    // 1.5 with 2 stacks triples the hit.
                    damageInfo.damage *= Configs.secondaryMendingWeakenBuff.Value * sunderCount;
                }

                if(DamageAPI.HasModdedDamageType(damageInfo, Prefabs.disableHealing))
                {
                    self.body.AddTimedBuff(RoR2Content.Buffs.HealingDisabled, 8f);
                }

                var attackBody = damageInfo.attacker.GetComponent<CharacterBody>();
                var attackSample = damageInfo.attacker.GetComponent<XenoSampleBehaviour>();
                if (attackBody)
                {
                    if (attackSample)
                    {
                        // Applies when either side carries the perfected scan: multiplier 0.1 with
                        // 3 samples in slot 7 makes the hit 1.3 times as strong.
                        if (self.body.HasBuff(Prefabs.perfectedScan) || attackBody.HasBuff(Prefabs.perfectedScan))
                        {
                            damageInfo.damage *= 1 + Configs.utilityPerfectedDMGMult.Value * attackSample.sampleCount[7];
                        }
                        // Only rerolls hits that were not already crits; chance is slot 0 samples
                        // times config, e.g. 2 × 0.15 = 0.3.
                        if (damageInfo.crit == false && self.body.HasBuff(Prefabs.neutralScan) && attackSample.sampleCount[0] > 0)
                        {
                            damageInfo.crit = RoR2Application.rng.RangeFloat(0f, 1f) <= (attackSample.sampleCount[0] * Configs.utilityNeutralCrit.Value);
                        }

                        if ((damageInfo.damageType & DamageType.IgniteOnHit) != DamageType.Generic)
                        {
                            // Removing IgniteOnHit before orig stops the standard ignite from also
                            // applying; the sample-scaled burn replaces it.
                            damageInfo.damageType &= ~DamageType.IgniteOnHit;
                            DotController.InflictDot(self.gameObject, damageInfo.attacker, null, default, DotController.DotIndex.Burn, 10, Configs.specialBlazingBurnDamage.Value  * attackSample.sampleCount[1]);
                        }

                        if (damageInfo.inflictor)
                        {
                            var boomerangComponent = damageInfo.inflictor.GetComponent<XenoBoomerang>();
                            // The void effect only triggers for boomerang hits flagged
                            // BypassBlock. The effect receives the damage after sunder and
                            // perfected scaling above.
                            if (boomerangComponent && boomerangComponent.voidCount > 0 && (damageInfo.damageType & DamageType.BypassBlock) != DamageType.Generic)
                            {
                                var voidHitEffect = UnityEngine.Object.Instantiate(Prefabs.boomerangVoidHitEffect, self.body.corePosition, Quaternion.identity);
                                var behaviour = voidHitEffect.GetComponent<BoomerangVoidBehaviour>();
                                behaviour.count = Configs.secondaryVoidtouchedHitCount.Value * boomerangComponent.voidCount;
                                behaviour.projectile = damageInfo.inflictor;
                                behaviour.damage = damageInfo.damage;
                                behaviour.attacker = attackBody;
                                behaviour.target = self;
                                NetworkServer.Spawn(voidHitEffect);
                            }

                            // Syringe effects use the already modified damage, so earlier
                            // multipliers also increase lifesteal.
                            var syringeComponent = damageInfo.inflictor.GetComponent<SyringeBehaviour>();
                            if (syringeComponent)
                            {
                                if (syringeComponent.sampleModifiers.Contains(SampleInteraction.SampleIdentifier.Mending_Sample))
                                {
                                    HealOrb healOrb = new HealOrb();
                                    healOrb.origin = self.body.corePosition;
                                    healOrb.target = attackBody.mainHurtBox;
                                    // Lifesteal heal equals hit damage times config times Mending
                                    // samples; e.g. 100 damage, 0.05 and 2 samples heal 10.
                                    healOrb.healValue = damageInfo.damage * Configs.primaryMendingLSMult.Value * attackSample.sampleCount[SampleInteraction.SampleIdentifier.Mending_Sample];
                                    healOrb.overrideDuration = UnityEngine.Random.Range(0.3f, 0.6f);
                                    OrbManager.instance.AddOrb(healOrb);
                                }

                                if (syringeComponent.sampleModifiers.Contains(SampleInteraction.SampleIdentifier.Voidtouched_Sample))
                                {
                                    // Chance is config times Voidtouched samples; a product of 1
                                    // or more always succeeds.
                                    if (RoR2Application.rng.RangeFloat(0f, 1f) <= (Configs.primaryVoidtouchedKOChance.Value * attackSample.sampleCount[SampleInteraction.SampleIdentifier.Voidtouched_Sample]))
                                    {
                                        DamageInfo info = new DamageInfo();
                                        info.attacker = damageInfo.attacker;
                                        info.damage = attackBody.damage * Configs.primaryVoidtouchedKODamage.Value;
                                        info.damageType = DamageType.BypassArmor | DamageType.BypassBlock;
                                        info.damageColorIndex = DamageColorIndex.Void;
                                        info.position = self.body.corePosition;
                                        info.crit = attackBody.RollCrit();
                                        info.rejected = false;
                                        // This nested TakeDamage passes through this hook again
                                        // and lands before the current hit. Having no inflictor,
                                        // it skips the boomerang and syringe branches, so it
                                        // cannot chain into another knockout, though sunder and
                                        // scan multipliers still apply.
                                        self.TakeDamage(info);
                                        // On-hit events are raised by hand so item procs fire for
                                        // the extra hit.
                                        GlobalEventManager.instance.OnHitEnemy(info, self.gameObject);
                                        GlobalEventManager.instance.OnHitAll(info, self.gameObject);
                                        EffectManager.SpawnEffect(Prefabs.syringeVoidHitEffect, new EffectData() { origin = self.body.corePosition, scale = self.body.radius }, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The original damage code runs last, with every change above already applied.
            orig(self, damageInfo);
        }
    }
}
