/*
 * Runs the drone's scan on the enemy its AI already holds. On entry it locks onto that enemy,
 * forces the hover skill driver, draws scan lines from the muzzle and swaps the target's
 * materials. It then applies one effect for each sample kind the owner holds. Update keeps the
 * lines on the target and, if blinding was rolled, blinds the target's AI; FixedUpdate ticks
 * mending damage, holds the skill driver and ends the state on timeout or target death. OnExit
 * pays out mending healing, restores the materials, rolls another freeze, removes the lines and
 * ends the drone behaviour's Utility state.
 */
using RoR2;
using EntityStates;
using UnityEngine;
using RoR2.CharacterAI;
using System.Collections.Generic;
using System.Linq;
using RoR2.Orbs;
using R2API;
using RoR2.Projectile;
using UnityEngine.Networking;
using EntityStates.VoidInfestor;
using EntityStates.BrotherMonster.Weapon;
namespace Xenologist
{
	internal class DroneScanState : BaseSkillState
	{
		/// <summary>
		/// Scan length in seconds; OnEnter replaces it with the configured value.
		/// </summary>
		float duration = 5f;
		BaseAI ai = null;
		Transform muzzle;
		GameObject lineObject;
		LineRenderer[] lines;
		XenoDroneBehaviour behaviour;
		Transform target;
		/// <summary>
		/// Mending sample count; above zero it turns on the once-per-second drain in FixedUpdate
		/// and scales the heal paid out in OnExit.
		/// </summary>
		int mendingCount;
		int malachiteCount;
		float stopwatch;
		BaseAI targetAI;
		HealthComponent targetHealth;
		CharacterBody ownerBody;
		bool canBlind;
		CharacterModel model;
		/// <summary>
		/// Original default materials, stored in renderer order so OnExit can put each one back at
		/// the same index.
		/// </summary>
		List<Material> ogmats = new List<Material>();
		int mendingHits;
		public BullseyeSearch search = new BullseyeSearch();
		/// <summary>
		/// Both helpers read the owner's live sample counts through the drone behaviour's tracker,
		/// by sample index 0 to 8.
		/// </summary>
		bool hasSample(int index)
		{
			return behaviour.tracker.sampleCount[index] > 0;
		}
        int sampleCount(int index)
        {
            return behaviour.tracker.sampleCount[index];
        }
        /// <summary>
        /// Returns the hurt box nearest the scanned target within 60 units, ignoring line of sight,
        /// from every team except neutral and the given team, or null when none is found.
        /// </summary>
        public HurtBox PickNextTarget(GameObject filter, TeamIndex team)
        {
            if (this.search == null)
            {
                this.search = new BullseyeSearch();
            }
            this.search.searchOrigin = this.target.transform.position;
            this.search.searchDirection = Vector3.zero;
            this.search.teamMaskFilter = TeamMask.allButNeutral;
            // TeamIndex.None means no team is excluded.
            if (team != TeamIndex.None)
            {
                this.search.teamMaskFilter.RemoveTeam(team);
            }
            this.search.filterByLoS = false;
            this.search.sortMode = BullseyeSearch.SortMode.Distance;
            this.search.maxDistanceFilter = 60f;
            // Candidates are gathered first and the filter object is then removed from them, so
            // the scanned target itself is never returned.
            this.search.RefreshCandidates();
            if (filter)
            {
                this.search.FilterOutGameObject(filter);
            }
            return this.search.GetResults().FirstOrDefault<HurtBox>();
        }
        public override void OnEnter()
		{
			base.OnEnter();
			duration = Configs.utilityBaseTargetDuration.Value;
			// The AI sits on the master, and the drone behaviour is fetched from that same object.
			ai = base.characterBody.master.GetComponent<BaseAI>();
			behaviour = ai.GetComponent<XenoDroneBehaviour>();
			// Setup and every sample effect need a current enemy; without one, target stays unset
			// and FixedUpdate ends the state on the first authority tick.
			if (ai && ai.currentEnemy.gameObject)
			{
				targetHealth = ai.currentEnemy.healthComponent;
				// targetAI is null for bodies without a master, which disables both blinding and
				// the retargeting step of the voidtouched conversion.
				targetAI = ai.currentEnemy.healthComponent.body.master ? ai.currentEnemy.healthComponent.body.master.GetComponent<BaseAI>() : null;
				target = ai.currentEnemy.mainHurtBox.transform;
                // A short driver timer together with the forced hover driver keeps the drone
                // hovering on this enemy; FixedUpdate renews the timer on every tick.
                ai.skillDriverUpdateTimer = 0.1f;
				ai.BeginSkillDriver(new BaseAI.SkillDriverEvaluation
				{
					dominantSkillDriver = behaviour.hover,
					target = ai.currentEnemy,
					aimTarget = ai.currentEnemy,
					separationSqrMagnitude = float.PositiveInfinity
				});
				muzzle = FindModelChild("Muzzle");
				lineObject = GameObject.Instantiate(Prefabs.scanLines, muzzle.position, Quaternion.identity, muzzle);
                lines = lineObject.GetComponentsInChildren<LineRenderer>();
				foreach (LineRenderer l in lines)
				{
                    // Each line is as wide as the target's diameter.
                    l.startWidth = targetHealth.body.radius * 2;
				}
				model = targetHealth.body.modelLocator.modelTransform.GetComponent<CharacterModel>();
				if (model)
				{
					for (int i = 0; i < model.baseRendererInfos.Length; i++)
					{
						ogmats.Add(model.baseRendererInfos[i].defaultMaterial);
						// For the length of the scan, every renderer's default material is
						// replaced with the bundle's "baton" material.
						model.baseRendererInfos[i].defaultMaterial = Assets.MainAssetBundle.LoadAsset<Material>("baton");
					}
				}
				ownerBody = behaviour.tracker.body;
                TeamIndex team = ownerBody.teamComponent.teamIndex;
				if (behaviour.tracker != null)
				{
					if (hasSample(0) && NetworkServer.active)
					{
						ai.currentEnemy.healthComponent.body.AddTimedBuff(Prefabs.neutralScan, 5f);
                    }
					if (hasSample(1))
					{
						ai.currentEnemy.healthComponent.body.AddTimedBuff(Prefabs.blazingScan, 5f);
                    }
					if (hasSample(2) && NetworkServer.active)
					{
						int i = sampleCount(2);
						// The chance scales linearly with sample count: a chance of 0.1 with 3
						// samples passes on a roll of 0.3 or less, and once the product reaches 1
						// the roll always passes.
						if (RoR2Application.rng.RangeFloat(0f, 1f) <= Configs.utilityOverloadingLightningChance.Value * i)
						{
                            LightningOrb orb = new LightningOrb();
                            orb.origin = target.transform.position;
                            orb.damageValue = behaviour.tracker.body.damage * Configs.utilityOverloadingLightningDamage.Value;
                            orb.isCrit = behaviour.tracker.body.RollCrit();
                            // Two bounces per sample, so 3 samples give 6; the orb starts at the
                            // scanned target, which is already listed as bounced.
                            orb.bouncesRemaining = 2 * i;
                            orb.teamIndex = team;
                            orb.attacker = ownerBody.gameObject;
                            orb.bouncedObjects = new List<HealthComponent> { targetHealth };
                            orb.procChainMask = new ProcChainMask();
                            orb.procChainMask.AddProc(ProcType.ChainLightning);
                            orb.procCoefficient = 0.2f;
                            orb.lightningType = LightningOrb.LightningType.Ukulele;
                            orb.damageColorIndex = DamageColorIndex.Bleed;
                            orb.range += Configs.utilityOverloadingLightningRange.Value;
                            // The orb is queued only when a first target is found.
                            HurtBox hurtBox = orb.PickNextTarget(target.transform.position);
                            if (hurtBox)
                            {
                                orb.target = hurtBox;
                                OrbManager.instance.AddOrb(orb);
                            }
                        }
					}
                    if (hasSample(3) && NetworkServer.active)
					{
						int i = sampleCount(3);
						if (RoR2Application.rng.RangeFloat(0f, 1f) <= Configs.utilityGlacialFreezeChance.Value * i)
						{
							SetStateOnHurt state = targetHealth.gameObject.GetComponent<SetStateOnHurt>();
							if (state)
							{
								// Freezes for 3 seconds; a target without SetStateOnHurt is never
								// frozen. OnExit repeats the same roll.
								state.SetFrozen(3f);
							}
						}
					}
					if (hasSample(4) && NetworkServer.active)
					{
                        int i = sampleCount(4);
                        // Only the count is recorded here; the damage is dealt later in
                        // FixedUpdate.
                        mendingCount = i;
					}
					if (hasSample(5))
					{
                        malachiteCount = sampleCount(5);
						int i = 0;
						// One malachite spike is fired per malachite sample.
						while (i < malachiteCount)
						{
							i++;
							FireMalachite();
						}
					}
                    // Blinding is rolled once on entry, and its chance does not scale with sample
                    // count.
                    canBlind = hasSample(6) && RoR2Application.rng.RangeFloat(0f, 1f) <= Configs.utilityCelestineChance.Value;
                    if (hasSample(7) && NetworkServer.active)
                    {
                        // The perfected buff lasts the whole configured scan duration, unlike the
                        // fixed 5-second buffs above.
                        targetHealth.body.AddTimedBuff(Prefabs.perfectedScan, duration);
                    }
                    if (hasSample(8))
                    {
						// Conversion needs a living target with a master that is not a boss, not
						// player-controlled and not mechanical, plus server activity and a roll
						// against chance times sample count.
						if (targetHealth && targetHealth.alive && !targetHealth.body.isBoss && targetHealth.body.master && !targetHealth.body.isPlayerControlled && !targetHealth.body.bodyFlags.HasFlag(CharacterBody.BodyFlags.Mechanical) && NetworkServer.active && RoR2Application.rng.RangeFloat(0f, 1f) <= Configs.utilityVoidtouchedChance.Value * sampleCount(8))
                        {
							// The team is set on both the master and the body before the void
							// elite equipment is given.
							targetHealth.body.master.teamIndex = team;
							targetHealth.body.teamComponent.teamIndex = team;
							targetHealth.body.inventory.SetEquipmentIndex(DLC1Content.Elites.Void.eliteEquipmentDef.equipmentIndex);
							if (targetAI)
							{
								// With attention at zero and a forced acquisition, the converted
								// AI looks for the nearest enemy if it has none.
								targetAI.enemyAttention = 0f;
								targetAI.ForceAcquireNearestEnemyIfNoCurrentEnemy();
                            }
                            if (Infest.successfulInfestEffectPrefab)
                            {
                                EffectManager.SimpleImpactEffect(Infest.successfulInfestEffectPrefab, target.transform.position, Vector3.up, false);
                            }
                        }
                    }
				}
			}
		}
		/// <summary>
		/// Sound and the 0.3-second visual play on every peer, but only the authority fires the
		/// spike; the team falls back to Player when there is no owner body.
		/// </summary>
		void FireMalachite()
		{
            TeamIndex team = ownerBody ? ownerBody.teamComponent.teamIndex : TeamIndex.Player;
            Util.PlaySound(FireLunarShards.fireSound, base.gameObject);
			GameObject inst = GameObject.Instantiate(Prefabs.Load<GameObject>("RoR2/Base/ElitePoison/UrchinMinigunVFX.prefab"), target.transform.position, Quaternion.identity);
			GameObject.Destroy(inst, 0.3f);
			if (base.isAuthority)
			{
                HurtBox hurtBox = PickNextTarget(targetHealth.gameObject, team);
				// The spike points toward the nearest other enemy, or a random unit direction if
				// there is none, and spawns 2.5 target radii out along it: a radius of 2 places it
				// 5 units from the target's centre.
				Vector3 vector = hurtBox == null ? UnityEngine.Random.insideUnitSphere : (hurtBox.transform.position - target.transform.position).normalized;
				ProjectileManager.instance.FireProjectile(Prefabs.homingMalachiteSpike, target.transform.position + vector * targetHealth.body.radius * 2.5f, Util.QuaternionSafeLookRotation(vector), ownerBody.gameObject, ownerBody.damage * Configs.utilityMalachiteDamage.Value, 240, ownerBody.RollCrit(), DamageColorIndex.Default, targetHealth.gameObject, -1);
			}
		}
        public override void Update()
        {
            base.Update();
            // While blinding is active, the target AI's current enemy is reset every frame, so it
            // cannot keep a target during the scan.
            if (canBlind && targetAI && targetAI.gameObject)
            {
                targetAI.currentEnemy.Reset();
            }
            // The lines follow the AI's current enemy rather than the stored target, and once that
            // enemy is dead the authority leaves the state.
            if (lineObject && ai.currentEnemy.mainHurtBox && ai.currentEnemy.mainHurtBox.healthComponent)
            {
                if (ai.currentEnemy.mainHurtBox.healthComponent.alive)
                {
                    foreach (LineRenderer l in lines)
                    {
                        l.SetPosition(1, muzzle.transform.position);
                        l.SetPosition(0, ai.currentEnemy.mainHurtBox.transform.position);
                    }
                }
                else
                {
                    if (isAuthority)
                    {
                        outer.SetNextStateToMain();
                    }
                }
            }
        }
		/// <summary>
		/// Each tick deals owner damage times the mending damage setting, ignoring armor and
		/// one-shot protection. It heals the owner by the same amount and adds that amount to
		/// collectedDamage for the payout in OnExit.
		/// </summary>
		void DamageMending()
		{
            float damage = ownerBody.damage * Configs.utilityMendingDamage.Value;
            DamageInfo damageInfo = new DamageInfo();
            damageInfo.attacker = ownerBody.gameObject;
            damageInfo.damage = damage;
            damageInfo.damageType = (DamageType.BypassArmor | DamageType.BypassOneShotProtection);
            damageInfo.damageColorIndex = DamageColorIndex.Default;
            damageInfo.position = target.position;
            damageInfo.crit = ownerBody.RollCrit();
            damageInfo.rejected = false;
            targetHealth.TakeDamage(damageInfo);
            behaviour.collectedDamage += damage;
            ownerBody.healthComponent.Heal(damage, default, true);
        }
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (NetworkServer.active)
			{
				if (mendingCount > 0 && targetHealth && targetHealth.alive && ownerBody)
				{
					stopwatch += Time.fixedDeltaTime;
					// The stopwatch is reset to zero rather than reduced, so ticks land about once
					// per second and any leftover time is dropped.
					if (stopwatch >= 1f)
					{
						stopwatch = 0f;
						DamageMending();
					}
				}
			}
			// Renewing the timer on every tick keeps the forced hover driver in place while the AI
			// still has an enemy.
			if (ai && ai.currentEnemy.gameObject)
			{
				ai.skillDriverUpdateTimer = 0.1f;
			}
            if (base.isAuthority)
			{
				// The scan ends once the configured duration passes, the target transform is gone,
				// or the target dies.
				if ((fixedAge >= duration) || !target || (targetHealth && !targetHealth.alive))
				{
					outer.SetNextStateToMain();
				}
			}
		}
		public override void OnExit()
		{
			if (NetworkServer.active)
			{
				if (behaviour)
				{
					if (behaviour.collectedDamage > 0f && ownerBody)
					{
						// The heal is collected damage × heal setting × mending count: 100
						// collected, 0.5 and 2 samples heal 100. The pool then resets for the next
						// scan.
						float health = behaviour.collectedDamage * (Configs.utilityMendingHeal.Value * mendingCount);
						ownerBody.healthComponent.Heal(health, default, true);
						behaviour.collectedDamage = 0f;
					}
				}
			}
			if (model)
			{
                for (int i = 0; i < model.baseRendererInfos.Length; i++)
                {
                    // Restoring depends on ogmats having the same order and count as the renderer
                    // infos read on entry.
                    model.baseRendererInfos[i].defaultMaterial = ogmats[i];
                }
			}
			if (targetHealth && targetHealth.alive)
			{
            	// A target that survived gets a second freeze roll, with the same chance as on
            	// entry.
            	if (hasSample(3) && NetworkServer.active)
					{
						int i = sampleCount(3);
						if (RoR2Application.rng.RangeFloat(0f, 1f) <= Configs.utilityGlacialFreezeChance.Value * i)
						{
							SetStateOnHurt state = targetHealth.gameObject.GetComponent<SetStateOnHurt>();
							if (state)
							{
								state.SetFrozen(3f);
							}
						}
					}
			}
			Destroy(lineObject);
			if (behaviour)
			{
				if (behaviour.machine)
				{
					// If the drone behaviour's machine is still in its Utility state, End is
					// called on it so that state finishes together with the scan.
					if (behaviour.machine.state is Utility)
					{
						(behaviour.machine.state as Utility).End();
					}
				}
			}
			base.OnExit();
		}
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			// Only a death-level interrupt can end the scan early.
			return InterruptPriority.Death;
		}
	}
}
