/*
 * Applies sample-based effects when a syringe projectile strikes a character. Start and
 * FixedUpdate resolve the firing owner and its XenoSampleBehaviour from the ProjectileController,
 * and Start enables an attached MalachiteTargetFinder when the owner holds Malachite samples.
 * OnProjectileImpact walks sampleModifiers, reads the owner's count for each sample type, and
 * chooses an enemy or ally effect depending on whether friendly-fire rules let the hit proceed.
 * PickNextTarget supplies the nearest other character for the Overloading bounce and the Malachite
 * orbs. The Overloading case configures the shared overload prefab before firing a copy of it.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using RoR2;
using RoR2.Projectile;
using RoR2.Orbs;
using UnityEngine.Networking;


namespace Xenologist {
    internal class SyringeBehaviour : MonoBehaviour, IProjectileImpactBehavior {

        /// <summary>
        /// Sample type ids, cast from SampleType, that this syringe reacts to on impact. Entries
        /// for which the owner's count is zero are skipped. The Overloading case hands this same
        /// list object to the bounce prefab.
        /// </summary>
        public List<int> sampleModifiers = new List<int>();
        public ProjectileController controller;
        public float damage;
        public GameObject owner;
        public XenoSampleBehaviour behaviour;
        /// <summary>
        /// Reused across PickNextTarget calls and recreated there if null. Every call overwrites
        /// all the settings it relies on.
        /// </summary>
        public BullseyeSearch search = new BullseyeSearch();

        /// <summary>
        /// Returns the closest HurtBox within 60 units of the syringe on any non-neutral team other
        /// than team, ignoring line of sight, or null when none is found. filter is removed after
        /// RefreshCandidates because that call rebuilds the candidate list, so filtering first
        /// would be undone. With TeamIndex.None no team is removed from the mask.
        /// </summary>
        public HurtBox PickNextTarget(GameObject filter, TeamIndex team) {
            if (search == null) search = new BullseyeSearch();
            search.searchOrigin = this.transform.position;
            search.searchDirection = Vector3.zero;
            search.teamMaskFilter = TeamMask.allButNeutral;
            if (team != TeamIndex.None) search.teamMaskFilter.RemoveTeam(team);
            search.filterByLoS = false;
            search.sortMode = BullseyeSearch.SortMode.Distance;
            search.maxDistanceFilter = 60f;
            search.RefreshCandidates();
            if (filter) search.FilterOutGameObject(filter);

            return search.GetResults().FirstOrDefault<HurtBox>();
        }


        /// <summary>
        /// The owner lookup runs only while owner is unset. The Malachite check then uses whatever
        /// behaviour was found, so it is made once, here, and is not repeated later.
        /// </summary>
        public void Start() {
            controller = GetComponent<ProjectileController>();

            if (!owner && controller && controller.owner) {
                owner = controller.owner;
                behaviour = controller.owner.GetComponent<XenoSampleBehaviour>();
            }

            if (behaviour) {
                int count = behaviour.GetSampleCount((int)SampleType.Malachite);
                if (count > 0) {
                    MalachiteTargetFinder targetFinder = GetComponent<MalachiteTargetFinder>();
                    // Passes the owner's Malachite count to the finder before enabling it.
                    targetFinder.count = count;
                    targetFinder.enabled = true;
                }
            }
        }

        /// <summary>
        /// Repeats the Start lookup on each physics step until an owner is found, so an owner
        /// assigned to the controller after Start is still picked up.
        /// </summary>
        public void FixedUpdate() {
            if (!owner && controller && controller.owner) {
                owner = controller.owner;
                behaviour = controller.owner.GetComponent<XenoSampleBehaviour>();
            }
        }

        /// <summary>
        /// Acts only when the struck collider carries a HurtBox linked to a body and the projectile
        /// has an owner; hits on world geometry produce no effect. Each effect reads the owner's
        /// count for its sample, and most scale strength, duration or stack cap by that count.
        /// </summary>
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo) {
            Collider c = impactInfo.collider;
            if (c) {
                HurtBox h = c.GetComponent<HurtBox>();
                if (h && h.healthComponent && h.healthComponent.body) {
                    if (controller && controller.owner) {
                        CharacterBody cb = controller.owner.GetComponent<CharacterBody>();

                        // True when friendly-fire rules let this direct hit proceed against the
                        // struck body for the syringe's team, so the body is treated as an enemy.
                        // False marks an ally, and most cases below branch on it.
                        bool hostileHit = FriendlyFireManager.ShouldDirectHitProceed(h.healthComponent, GetComponent<TeamFilter>().teamIndex);

                        if (behaviour) {
                            for (int i = 0; i < sampleModifiers.Count; i++) {
                                int count = behaviour.GetSampleCount(sampleModifiers[i]);
                                if (count > 0) {
                                    switch (sampleModifiers[i]) {

                                        // Fungal has no impact effect here.
                                        case (int)SampleType.Fungal: //fungal
                                            break;

                                        case (int)SampleType.Blazing: //blazing inflicts ignite, buffs allies' damage

                                            if (NetworkServer.active) {
                                                if (hostileHit) {
                                                    // Burn lasts 10 seconds, with its damage multiplier
                                                    // set to primaryBlazingDamage times count.
                                                    DotController.InflictDot(h.healthComponent.body.gameObject, controller.owner, null, default(ProcChainMask), DotController.DotIndex.Burn, 10f, Configs.primaryBlazingDamage.Value * count);
                                                }
                                                else {
                                                    // Adds the damage buff count times with a stack cap
                                                    // of count, so one hit brings an ally up to count
                                                    // stacks for 6 seconds.
                                                    for (int j = 0; j < count; j++) {
                                                        h.healthComponent.body.AddTimedBuff(Prefabs.dmgUp, 6f, count);
                                                    }
                                                }
                                            }

                                            break;

                                        case (int)SampleType.Overloading:  //overloading bounces to nearby target

                                            bool bounceOverload = false;
                                            // A syringe without OverloadBounce is the first throw,
                                            // while a bounce copy carries one and passes on one
                                            // fewer remaining bounce. With count 3, the first hit
                                            // sets 2 and fires bounce A. A then sets 1 and fires
                                            // B, B sets 0 and fires C, and C stops, giving three
                                            // bounces.
                                            OverloadBounce thisOverloadBounce = GetComponent<OverloadBounce>();

                                            if (!thisOverloadBounce) {
                                                // These writes go to the shared prefab, so the copy
                                                // that FireProjectile spawns starts from this value;
                                                // they must happen before the fire call.
                                                Prefabs.syringeOverloadProjectile.GetComponent<OverloadBounce>().remainingBounces = count - 1;
                                                bounceOverload = true;
                                            }
                                            else if (thisOverloadBounce.remainingBounces > 0) {
                                                Prefabs.syringeOverloadProjectile.GetComponent<OverloadBounce>().remainingBounces = thisOverloadBounce.remainingBounces - 1;
                                                bounceOverload = true;
                                            }

                                            if (bounceOverload) {
                                                SyringeBehaviour sb = Prefabs.syringeOverloadProjectile.GetComponent<SyringeBehaviour>();
                                                if (sb) {
                                                    // Assigns the same list object, so the bounce copy
                                                    // reacts to the same sample types and carries the
                                                    // same stored damage.
                                                    sb.sampleModifiers = this.sampleModifiers;
                                                    sb.damage = this.damage;
                                                }

                                                HurtBox nextHurtbox = PickNextTarget(h.healthComponent.body.gameObject, cb.teamComponent.teamIndex);
                                                // Aims at the nearest other character within 60
                                                // units, excluding the body just hit. With no such
                                                // character, it continues outward along the line
                                                // from the body's centre through the impact point.
                                                Vector3 dir = nextHurtbox ? (nextHurtbox.transform.position - this.transform.position).normalized : (impactInfo.estimatedPointOfImpact - h.healthComponent.body.corePosition).normalized;
                                                // Spawns 2.5 body radii out along dir, which places
                                                // the new syringe beyond the struck body's radius.
                                                ProjectileManager.instance.FireProjectile(Prefabs.syringeOverloadProjectile, this.transform.position + (dir * (h.healthComponent.body.radius * 2.5f)), Util.QuaternionSafeLookRotation(dir), controller.owner, damage, 240f, cb.RollCrit(), DamageColorIndex.Default, null, 130f);
                                            }

                                            break;

                                        case (int)SampleType.Osseous: //osseous radial explosion

                                            if (hostileHit) {
                                                if (NetworkServer.active) {
                                                    // Radius and damage multiplier both scale linearly
                                                    // with count. The effect scale is set to the blast
                                                    // radius, so the visual matches the damaged area.
                                                    float radius = Configs.primaryGlacialRadius.Value * count;
                                                    EffectManager.SpawnEffect(Prefabs.Load<GameObject>("RoR2/Base/EliteIce/AffixWhiteExplosion.prefab"), new EffectData {
                                                        origin = this.transform.position,
                                                        rotation = Util.QuaternionSafeLookRotation(this.transform.forward),
                                                        scale = radius
                                                    }, true);

                                                    // Deals full damage across the whole radius with no
                                                    // falloff, based on the owner's damage stat, and
                                                    // never hits the owner.
                                                    new BlastAttack {
                                                        attacker = this.controller.owner,
                                                        baseDamage = cb.damage * (Configs.primaryGlacialDamageMult.Value * count),
                                                        baseForce = 200f,
                                                        crit = cb.RollCrit(),
                                                        damageType = DamageType.Generic,
                                                        falloffModel = BlastAttack.FalloffModel.None,
                                                        procCoefficient = 1f,
                                                        radius = radius,
                                                        position = this.transform.position,
                                                        attackerFiltering = AttackerFiltering.NeverHitSelf,
                                                        teamIndex = cb.teamComponent.teamIndex
                                                    }.Fire();
                                                }
                                            }
                                            else {
                                                // On allies, advances every skill's recharge by
                                                // count seconds instead. This branch runs without
                                                // the NetworkServer check.
                                                foreach (GenericSkill skill in h.healthComponent.body.skillLocator.allSkills) {
                                                    skill.RunRecharge(count);
                                                }
                                            }
                                            break;

                                        case (int)SampleType.Mending: //mending heals ally

                                            if (!hostileHit) {
                                                if (NetworkServer.active) {
                                                    EffectManager.SimpleEffect(Prefabs.Load<GameObject>("RoR2/Base/Fruit/FruitHealEffect.prefab"), h.healthComponent.body.corePosition, Quaternion.identity, true);
                                                    // Heals fullHealth * primaryMendingAllyHeal * count,
                                                    // so the config value is a fraction of maximum
                                                    // health per sample.
                                                    h.healthComponent.Heal(h.healthComponent.fullHealth * Configs.primaryMendingAllyHeal.Value * count, default, true);
                                                }
                                            }

                                            break;

                                        case (int)SampleType.Malachite: //malachite creates damaging orbs nearby on hit

                                            if (!hostileHit) {
                                                if (NetworkServer.active) {
                                                    // Launches count orbs from the struck ally, each
                                                    // aimed at the nearest enemy other than the previous
                                                    // orb's target, falling back to excluding the ally
                                                    // when nothing else is found. The search always
                                                    // starts from the syringe and excludes only one
                                                    // object. With enemies A (nearest) and B and count
                                                    // 3, the targets are A, B, A.
                                                    HurtBox firstTarget = null;
                                                    //if target was alive then select the next one here
                                                    for (int j = 0; j < count; j++) {
                                                        if (firstTarget) {
                                                            firstTarget = PickNextTarget(firstTarget.healthComponent.gameObject, cb.teamComponent.teamIndex);
                                                            if (!firstTarget) {
                                                                firstTarget = PickNextTarget(h.healthComponent.body.gameObject, cb.teamComponent.teamIndex);
                                                            }
                                                        }
                                                        else {
                                                            firstTarget = PickNextTarget(h.healthComponent.body.gameObject, cb.teamComponent.teamIndex);
                                                        }

                                                        DevilOrb orb = new DevilOrb();
                                                        orb.origin = h.healthComponent.body.corePosition;
                                                        // Each orb deals a fraction of the struck ally's
                                                        // maximum health, not of the owner's damage, and
                                                        // this value does not grow with count.
                                                        orb.damageValue = (h.healthComponent.fullHealth * Configs.primaryMalachiteDamage.Value);
                                                        orb.teamIndex = TeamComponent.GetObjectTeam(cb.gameObject);
                                                        orb.attacker = cb.gameObject;
                                                        orb.damageColorIndex = DamageColorIndex.WeakPoint;
                                                        orb.scale = 1f;
                                                        orb.procChainMask.AddProc(ProcType.HealOrb);
                                                        orb.effectType = DevilOrb.EffectType.Skull;
                                                        // An orb with no target is built but never queued.
                                                        if (firstTarget) {
                                                            orb.target = firstTarget;
                                                            orb.isCrit = cb.RollCrit();
                                                            OrbManager.instance.AddOrb(orb);
                                                        }
                                                    }
                                                }
                                            }
                                            break;

                                        case (int)SampleType.Axiom: //axiom slows enemies, cloaks allies

                                            if (NetworkServer.active) {
                                                if (hostileHit) {
                                                    for (int j = 0; j < count; j++) {
                                                        // Enemies get up to count stacks of the slow for 3
                                                        // seconds.
                                                        h.healthComponent.body.AddTimedBuff(Prefabs.slow, 3f, count);
                                                    }
                                                }
                                                else {
                                                    // On an ally, Cloak lasts count seconds.
                                                    h.healthComponent.body.AddTimedBuff(RoR2Content.Buffs.Cloak, count);
                                                }
                                            }
                                            break;

                                        case (int)SampleType.Celestine:  //celestine applies "curse"

                                            if (NetworkServer.active) {
                                                for (int j = 0; j < count; j++) {
                                                    // Applies to any struck body regardless of
                                                    // hostility, up to count stacks for 10 seconds.
                                                    h.healthComponent.body.AddTimedBuff(Prefabs.curse, 10f, count);
                                                }
                                            }
                                            break;

                                        case (int)SampleType.Voidtouched: //voidtouched chance to ready bear void on allies

                                            if (!hostileHit) {
                                                // The chance grows linearly with count: a config
                                                // chance of 0.1 with count 3 succeeds on rolls up to
                                                // 0.3. This roll and the buff run without a
                                                // NetworkServer check, and the buff lasts count
                                                // seconds.
                                                if (RoR2Application.rng.RangeFloat(0f, 1f) <= Configs.primaryVoidtouchedKOChance.Value * count) {
                                                    h.healthComponent.body.AddTimedBuff(DLC1Content.Buffs.BearVoidReady, count);
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
