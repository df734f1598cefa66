/*
 * Drives a sample-modified returning projectile belonging to a Xenologist owner. Start caches the
 * projectile's own components. The first FixedUpdate that sees an owner registers this boomerang
 * with the owner's XenoSampleBehaviour (OnDisable clears it again), scales speed and lifetime,
 * reads per-sample counts, and sets up the gravity pull and the fire ring. Later FixedUpdate steps
 * run the timed effects: the Malachite hover-and-shoot on the return leg, the Mending enemy lure
 * and the Perfected ground strikes. Recall forces the return leg and triggers the Blazing burst.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using RoR2.Projectile;
using System.Linq;
using UnityEngine.Networking;
using RoR2.Orbs;
using UnityEngine.AddressableAssets;

namespace Xenologist {
    internal class XenoBoomerang : MonoBehaviour {

        public ProjectileController controller;
        public GameObject owner;
        public CharacterBody ownerBody = null;
        public Rigidbody rigid;
        public XenoSampleBehaviour behaviour = null;
        public List<int> sampleModifiers = new List<int>();
        public ProjectileOverlapAttack overlap = null;
        public BoomerangProjectile boomerang = null;
        /// <summary>
        /// Local copy of the flight leg, switched to FlyBack only once BoomerangProjectile's
        /// stopwatch passes its max fly time. The Malachite stop reads this field, not the
        /// projectile's own state that Recall sets.
        /// </summary>
        public BoomerangProjectile.BoomerangState currentState = BoomerangProjectile.BoomerangState.FlyOut;

        public float damage;
        /// <summary>
        /// Fraction of the starting speed removed once at setup; for example, 0.25 takes a speed of
        /// 72 down to 54. Recall restores idealSpeed.
        /// </summary>
        public float speedReduction;
        public float idealSpeed;
        public float fireRingRange;

        /// <summary>
        /// Owner sample counts copied at setup. They stay zero until an owner is found, which keeps
        /// every timed effect off.
        /// </summary>
        public int perfectedCount = 0;
        public int malachiteCount = 0;
        public int blazingCount = 0;
        public int mendingCount = 0;
        public int voidCount = 0;

        private float perfectedStopwatch = 0f;
        private float malachiteFireStopwatch = 0f;
        private float stopStopwatch = 0f;
        private float mendingStopwatch = 0f;

        private Transform fireRing;
        private HitBox hitbox;


        /// <summary>
        /// Returns the nearest HurtBox within dist on any non-neutral team except team, ignoring
        /// line of sight, or null. filter is dropped after RefreshCandidates, which rebuilds the
        /// candidate list.
        /// </summary>
        public HurtBox PickNextTarget(GameObject filter, TeamIndex team, float dist = 160f) {
            BullseyeSearch search = new BullseyeSearch();
            search.searchOrigin = this.transform.position;
            search.searchDirection = Vector3.zero;
            search.teamMaskFilter = TeamMask.allButNeutral;
            if (team != TeamIndex.None) search.teamMaskFilter.RemoveTeam(team);
            search.filterByLoS = false;
            search.sortMode = BullseyeSearch.SortMode.Distance;
            search.maxDistanceFilter = dist;
            search.RefreshCandidates();
            if (filter) search.FilterOutGameObject(filter);

            return search.GetResults().FirstOrDefault<HurtBox>();
        }

        /// <summary>
        /// Runs the same search as PickNextTarget but returns every match in distance order. With a
        /// null filter, nothing extra is excluded.
        /// </summary>
        public IEnumerable<HurtBox> PickTargets(GameObject filter, TeamIndex team, float dist = 160f) {
            BullseyeSearch search = new BullseyeSearch();
            search.searchOrigin = this.transform.position;
            search.searchDirection = Vector3.zero;
            search.teamMaskFilter = TeamMask.allButNeutral;
            if (team != TeamIndex.None) search.teamMaskFilter.RemoveTeam(team);
            search.filterByLoS = false;
            search.sortMode = BullseyeSearch.SortMode.Distance;
            search.maxDistanceFilter = dist;
            search.RefreshCandidates();
            if (filter) search.FilterOutGameObject(filter);

            return search.GetResults();
        }


        public void Start() {
            hitbox = GetComponentInChildren<HitBox>();
            controller = GetComponent<ProjectileController>();
            overlap = GetComponent<ProjectileOverlapAttack>();
            rigid = GetComponent<Rigidbody>();
            boomerang = GetComponent<BoomerangProjectile>();
        }

        public void Update() {
            //make magic effect; a voidtouched boomerang's hits also carry BypassBlock, which Hook's void re-strike looks for
            if (overlap && overlap.attack != null && overlap.attack.damageType != (DamageType.DoT | (voidCount > 0 ? DamageType.BypassBlock : DamageType.Generic))) {
                overlap.attack.damageType = DamageType.DoT | (voidCount > 0 ? DamageType.BypassBlock : DamageType.Generic);
            }
        }

        /// <summary>
        /// Clears the owner's references so they do not keep pointing at a disabled boomerang.
        /// </summary>
        void OnDisable() {
            if (behaviour) {
                behaviour.boomerangBehaviour = null;
                behaviour.boomerangProjectile = null;
            }
        }

        public void FixedUpdate() {
            if (boomerang) {
                if (boomerang.stopwatch >= boomerang.maxFlyStopwatch && currentState != BoomerangProjectile.BoomerangState.FlyBack) {
                    currentState = BoomerangProjectile.BoomerangState.FlyBack;
                }

                if (currentState == BoomerangProjectile.BoomerangState.FlyBack) {
                    if (rigid && malachiteCount > 0) {
                        stopStopwatch += Time.fixedDeltaTime;
                        // Holds the boomerang still (kinematic) for secondaryMalachiteStopDuration
                        // * count seconds of the return leg, then releases it.
                        if (stopStopwatch <= Configs.secondaryMalachiteStopDuration.Value * malachiteCount) {
                            rigid.isKinematic = true;
                            // Fires on the first stopped step, while the counter is still 0, and
                            // then every secondaryMalachiteFireDelay seconds. Because the counter
                            // gains fixed delta right after each reset, the zero test matches only
                            // that first step.
                            if (malachiteFireStopwatch == 0f || malachiteFireStopwatch >= Configs.secondaryMalachiteFireDelay.Value) {
                                malachiteFireStopwatch = 0f;

                                Util.PlaySound(EntityStates.BrotherMonster.Weapon.FireLunarShards.fireSound, base.gameObject);
                                // The sound and muzzle flash play on every peer, and the flash
                                // object is destroyed after 0.3 seconds.
                                UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate<GameObject>(Prefabs.Load<GameObject>("RoR2/Base/ElitePoison/UrchinMinigunVFX.prefab"), this.transform.position,  Quaternion.identity), 0.3f);
                                if (NetworkServer.active) {
                                    HurtBox hurtbox = PickNextTarget(ownerBody.gameObject, ownerBody.teamComponent.teamIndex, 160f);
                                    // Aims at the owner's nearest enemy within 160 units, or in a
                                    // random direction when none is found.
                                    Vector3 dir = hurtbox ? (hurtbox.transform.position - this.transform.position).normalized : UnityEngine.Random.insideUnitSphere;
                                    ProjectileManager.instance.FireProjectile(Prefabs.Load<GameObject>("RoR2/Base/ElitePoison/UrchinSeekingProjectile.prefab"), this.transform.position, Util.QuaternionSafeLookRotation(dir), controller.owner, 
                                        ownerBody.damage * (Configs.secondaryMalachiteDamage.Value * malachiteCount), 240f, ownerBody.RollCrit(), DamageColorIndex.Default, null, 100f, DamageTypeCombo.GenericSecondary);
                                }
                            }
                            malachiteFireStopwatch += Time.fixedDeltaTime;
                        }
                        else rigid.isKinematic = false;
                    }

                    // Keeps the return leg's transition at 1 second, overriding the
                    // lifetime-scaled value from setup.
                    if (boomerang.transitionDuration != 1f) {
                        boomerang.transitionDuration = 1f;
                    }
                }
            }

            // One-time setup: owner stays unset until the controller reports one, so this block
            // runs on the first step that has an owner.
            if (!owner && controller) {
                owner = controller.owner;
                if (owner) {
                    ownerBody = owner.GetComponent<CharacterBody>();
                    behaviour = owner.GetComponent<XenoSampleBehaviour>();
                    behaviour.boomerangProjectile = this.gameObject;
                    behaviour.boomerangBehaviour = this;
                    // Sample ids used below: 0 scales travel speed, 3 scales transition duration,
                    // and 6, 7, 5, 1, 4 and 8 feed celestine, perfected, malachite, blazing,
                    // mending and void. Speed is 60 * (1 + config * count); for example, a config
                    // of 0.1 with two samples gives 72.
                    boomerang.travelSpeed = 60f * (1f + (Configs.secondaryNeutralSpeed.Value * behaviour.GetSampleCount(0)));
                    boomerang.transitionDuration = 1f * (1f + (Configs.secondaryGlacialLifetimeMult.Value * behaviour.GetSampleCount(3)));
                    idealSpeed = boomerang.travelSpeed;
                    boomerang.travelSpeed -= idealSpeed * speedReduction;

                    int celestineCount = behaviour.GetSampleCount(6);
                    if (celestineCount > 0) {
                        // A negative force pulls objects within range inward, over a radius that
                        // grows with the Celestine count. The sphere visual is parented to the
                        // boomerang and scaled to a third of that radius.
                        RadialForce gravity = gameObject.AddComponent<RadialForce>();
                        gravity.radius = Configs.secondaryCelestinePullRadius.Value * celestineCount;
                        gravity.forceMagnitude = -10000f;
                        GameObject gravobj = GameObject.Instantiate(Prefabs.gravSphere, this.transform.position, Quaternion.identity, this.transform);
                        gravobj.GetComponentInChildren<ObjectScaleCurve>().baseScale = Vector3.one * (gravity.radius / 3);
                    }

                    perfectedCount = behaviour.GetSampleCount(7);
                    malachiteCount = behaviour.GetSampleCount(5);
                    blazingCount = behaviour.GetSampleCount(1);
                    mendingCount = behaviour.GetSampleCount(4);
                    voidCount = behaviour.GetSampleCount(8);

                    if (controller.ghost) {
                        // Takes the ghost's third MeshRenderer as the fire ring, so the ghost must
                        // have at least three.
                        fireRing = controller.ghost.GetComponentsInChildren<MeshRenderer>()[2].transform;
                        if (fireRing) {
                            if (hitbox) {
                                Vector3 baseScale = hitbox.transform.localScale;
                                // Widens the hit box by 0.8 per Blazing sample on x and z, then
                                // sizes the ring from the new width.
                                hitbox.transform.localScale = new Vector3(baseScale.x + (0.8f * blazingCount), baseScale.y, baseScale.z + (0.8f * blazingCount));
                                float fireScale = hitbox.transform.localScale.x * 0.16949153f;
                                fireRing.transform.localScale = Vector3.one * fireScale;
                            }
                            
                            // Without Blazing samples, the ring is hidden entirely.
                            if (blazingCount == 0) {
                                fireRing.transform.localScale = Vector3.zero;
                            }
                        }
                    }
                }
            }

            // Every 0.1 seconds, makes enemies within secondaryMendingRange * count follow the
            // boomerang by pointing an AIFollowProjectile on their master at it. Only bodies with
            // a master object are affected.
            if (ownerBody && mendingCount > 0) {
                mendingStopwatch += Time.fixedDeltaTime;
                if (mendingStopwatch >= 0.1f) {
                    mendingStopwatch = 0f;
                    IEnumerable<HurtBox> results = PickTargets(null, this.ownerBody.teamComponent.teamIndex, Configs.secondaryMendingRange.Value * mendingCount);
                    foreach (HurtBox k in results) {
                        if (k.healthComponent && k.healthComponent.body && k.healthComponent.body.masterObject) {
                            AIFollowProjectile follow = k.healthComponent.body.masterObject.GetComponent<AIFollowProjectile>();
                            if (!follow) follow = k.healthComponent.body.masterObject.AddComponent<AIFollowProjectile>();
                            follow.target = this.gameObject;

                            if (NetworkServer.active) {
                                // On the server only, adds the speed buff, plus the sunder buff on
                                // the projectile's return leg, count times each with a stack cap
                                // of count.
                                for (int i = 0; i < mendingCount; i++) {
                                    k.healthComponent.body.AddTimedBuff(Prefabs.enemySpeedBuff, 1f, mendingCount);

                                    if (boomerang && boomerang.boomerangState == BoomerangProjectile.BoomerangState.FlyBack) {
                                        k.healthComponent.body.AddTimedBuff(Prefabs.sunder, Configs.secondaryMendingWeakenBuffDuration.Value, mendingCount);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The interval shrinks with count: a delay of 2 with 4 samples strikes every 0.5
            // seconds.
            if (ownerBody && perfectedCount > 0) {
                perfectedStopwatch += Time.fixedDeltaTime;
                if (perfectedStopwatch >= Configs.secondaryPerfectedFireDelay.Value / perfectedCount) {
                    perfectedStopwatch = 0f;

                    RaycastHit hit;
                    Ray ray = new Ray(transform.position, Vector3.down);
                    // Casts straight down up to 1000 units against world geometry and strikes the
                    // ground point. Nothing happens when no ground is hit.
                    if (Physics.Raycast(ray, out hit, 1000, LayerIndex.world.mask)) {
                        if (NetworkServer.active) {
                            EffectData data = new EffectData() {
                                origin = hit.point,
                            };
                            EffectManager.SpawnEffect(Prefabs.Load<GameObject>("RoR2/Base/Meteor/MeteorStrikeImpact.prefab"), data, true);
                            // TeamIndex.None with AlwaysHit applies no team or attacker exclusion.
                            // Damage falls off linearly over a fixed 8 unit radius.
                            var blastAttack = new BlastAttack {
                                inflictor = ownerBody.gameObject,
                                baseDamage = ownerBody.damage * Configs.secondaryPerfectedDamage.Value,
                                baseForce = 4000f,
                                attackerFiltering = AttackerFiltering.AlwaysHit,
                                crit = ownerBody.RollCrit(),
                                falloffModel = BlastAttack.FalloffModel.Linear,
                                attacker = owner,
                                bonusForce = Vector3.zero,
                                damageColorIndex = DamageColorIndex.Item,
                                damageType = DamageTypeCombo.GenericSecondary,
                                position = hit.point,
                                procChainMask = default,
                                procCoefficient = 1f,
                                teamIndex = TeamIndex.None,
                                radius = 8f
                            };
                            blastAttack.Fire();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns early unless the projectile, overlap attack, owner behaviour and owner body are
        /// all known, so it does nothing before setup. Otherwise it restores full speed, switches
        /// the projectile itself to FlyBack, and resets the overlap attack so targets hit on the
        /// way out can be hit again.
        /// </summary>
        public void Recall() {
            if (!boomerang || !overlap || !behaviour || !ownerBody) {
                return;
            }
            
            boomerang.travelSpeed = idealSpeed;
            boomerang.boomerangState = BoomerangProjectile.BoomerangState.FlyBack;

            if (overlap) {
                overlap.ResetOverlapAttack();
            }

            if (blazingCount > 0) {
                if (hitbox && fireRing) {
                    // Doubles the current hit box and ring scale, so each further call doubles
                    // them again.
                    hitbox.transform.localScale *= 2;
                    fireRing.localScale *= 2;
                }

                EffectData data = new EffectData() {
                    origin = this.transform.position,
                    scale = Configs.secondaryBlazingRange.Value * blazingCount
                };
                // The effect is spawned without network transmit, so each peer that calls Recall
                // shows its own copy. The blast damage is server only.
                EffectManager.SpawnEffect(Prefabs.boomerangBlazingExplosion, data, false);

                if (NetworkServer.active) {
                    // Radius and damage multiplier scale with the Blazing count. The blast has no
                    // falloff and never hits the owner.
                    var blastAttack = new BlastAttack {
                        attacker = owner,
                        baseDamage = ownerBody.damage * (Configs.secondaryBlazingDamageMult.Value * blazingCount),
                        baseForce = 1200f,
                        crit = ownerBody.RollCrit(),
                        damageType = DamageTypeCombo.GenericSecondary,
                        damageColorIndex = DamageColorIndex.Item,
                        falloffModel = BlastAttack.FalloffModel.None,
                        procCoefficient = 1f,
                        radius = Configs.secondaryBlazingRange.Value * blazingCount,
                        position = this.transform.position,
                        attackerFiltering = AttackerFiltering.NeverHitSelf,
                        teamIndex = ownerBody.teamComponent.teamIndex
                    };
                    blastAttack.Fire();
                }
            }
        }
    }
}
