/*
 * Fires one seeking syringe per state. Entry scales damage and duration by neutral samples and
 * starts the shot animation, and FixedUpdate calls Fire once the animation's fire curve rises.
 * Fire writes damage, the sample list, an impact effect and a ghost onto the shared syringe
 * prefab, and then the authority launches a shot from it.
 */
using UnityEngine;
using System;
using EntityStates;
using RoR2;
using System.Collections.Generic;
using RoR2.Orbs;
using RoR2.Projectile;
namespace Xenologist
{
    internal class Primary : BaseXenoState
	{
        /// <summary>
        /// These initializers read the config each time a state instance is created.
        /// </summary>
        float damageCoefficient = Configs.primaryBaseDamage.Value;
		/// <summary>
		/// A fire count of 2 gives 0.5 seconds per shot before attack speed is applied.
		/// </summary>
		float baseDuration = 1f / Configs.primaryBaseFireCount.Value;
		float duration;
		bool hasFired;
        List<GameObject> ghosts = new List<GameObject>();
        List<GameObject> effects = new List<GameObject>();
		public override void OnEnter()
		{
			base.OnEnter();
            // Each neutral sample removes a configured fraction of the base coefficient: 2.0 with
            // 0.1 and 2 samples gives 1.6.
            damageCoefficient -= damageCoefficient * Configs.primaryNeutralDamageReduction.Value * sampleCounts[0];
			// Neutral samples add to attack speed for timing: 0.5 base, attack speed 1, an
			// increase of 0.25 and 2 samples give 0.5 / 1.5, about 0.33 seconds.
			duration = baseDuration / (attackSpeedStat + Configs.primaryNeutralSpeedIncrease.Value * sampleCounts[0]);
			PlayCrossfade("Gesture, Override", "FireSeekingShot", "FireSeekingShot.playbackRate", duration, duration * 0.2f / attackSpeedStat);
        }
		void Fire()
		{
            Util.PlaySound("Play_treeBot_m1_shoot", gameObject);
			float recoilAmplitude = 4f;
			AddRecoil(-0.1f * recoilAmplitude, -0.3f * recoilAmplitude, -0.1f * recoilAmplitude, 0.15f * recoilAmplitude);
            EffectManager.SimpleMuzzleFlash(Prefabs.muzzleflashGlacial, gameObject, "Muzzle", false);
            // These values are written onto the components of the prefab that every syringe shot
            // is fired from, so they stay in place until the next Fire overwrites them.
            SyringeBehaviour syringe = Prefabs.syringeProjectile.GetComponent<SyringeBehaviour>();
            syringe.sampleModifiers.Clear();
            syringe.damage = characterBody.damage * damageCoefficient;
            // The index of each sample kind held, taken from the entry snapshot, is added to the
            // modifier list.
            for (int i = 0; i < sampleCounts.Length; i++)
            {
                if (sampleCounts[i] > 0)
                {
                    syringe.sampleModifiers.Add(i);
                }
            }
            // The visual lists use the behaviour's live counts rather than the snapshot, adding
            // one ghost and one impact effect for each kind held, in index order.
            if (behaviour.sampleCount[0] > 0)
            {
                ghosts.Add(Prefabs.syringeProjectileGhost);
                effects.Add(Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniImpactVFX.prefab"));
            }
            if (behaviour.sampleCount[1] > 0)
            {
                ghosts.Add(Prefabs.syringeProjectileGhostBlazing);
                effects.Add(Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab"));
            }
            if (behaviour.sampleCount[2] > 0)
            {
                ghosts.Add(Prefabs.syringeProjectileGhostOverloading);
                effects.Add(Prefabs.Load<GameObject>("RoR2/Base/Mage/MuzzleflashMageLightningLargeWithTrail.prefab"));
            }
            if (behaviour.sampleCount[3] > 0)
            {
                ghosts.Add(Prefabs.syringeProjectileGhostGlacial);
                effects.Add(Prefabs.Load<GameObject>("RoR2/Base/EliteIce/AffixWhiteImpactEffect.prefab"));
            }
            if (behaviour.sampleCount[4] > 0)
            {
                ghosts.Add(Prefabs.syringeProjectileGhostMending);
                effects.Add(Prefabs.syringeMendingImpactEffect);
            }
            if (behaviour.sampleCount[5] > 0)
            {
                ghosts.Add(Prefabs.syringeProjectileGhostMalachite);
                effects.Add(Prefabs.Load<GameObject>("RoR2/Base/Croco/CrocoDiseaseImpactEffect.prefab"));
            }
            if (behaviour.sampleCount[6] > 0)
            {
                ghosts.Add(Prefabs.syringeProjectileGhostCelestine);
                effects.Add(Prefabs.syringeCelestineImpactEffect);
            }
            if (behaviour.sampleCount[7] > 0)
            {
                ghosts.Add(Prefabs.syringeProjectileGhostPerfected);
                effects.Add(Prefabs.Load<GameObject>("RoR2/Base/LunarWisp/LunarWispMinigunHitspark.prefab"));
            }
            if (behaviour.sampleCount[8] > 0)
            {
                ghosts.Add(Prefabs.syringeProjectileGhostVoidtouched);
                effects.Add(Prefabs.Load<GameObject>("RoR2/Base/ImpBoss/ImpVoidspikeExplosion.prefab"));
            }
            // One randomly chosen index sets both the impact effect and the ghost, so the two
            // always belong to the same sample kind.
            int r = RoR2Application.rng.RangeInt(0, ghosts.Count);
            Prefabs.syringeProjectile.GetComponent<ProjectileSingleTargetImpact>().impactEffect = effects[r];
            Prefabs.syringeProjectile.GetComponent<ProjectileController>().ghostPrefab = ghosts[r];
            if (isAuthority)
            {
                Ray aimRay = GetAimRay();
                // Only the authority launches the shot, with force 240, a speed override of 130
                // and the primary damage type.
                ProjectileManager.instance.FireProjectile(Prefabs.syringeProjectile, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), gameObject, characterBody.damage * damageCoefficient, 240, RollCrit(), DamageColorIndex.Default, null, 130, DamageTypeCombo.GenericPrimary);
            }
        }
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Sprinting is cancelled on every tick while this state runs.
			base.characterBody.isSprinting = false;
			// hasFired keeps Fire to a single call even though the curve stays above zero for
			// several ticks.
			if (animator.GetFloat("FireSeekingShot.fire") > 0f && hasFired == false)
			{
				hasFired = true;
				Fire();
			}
			// The exit depends only on the computed duration, not on whether the shot has fired.
			if (base.fixedAge >= duration && base.isAuthority)
			{
				outer.SetNextStateToMain();
			}
		}
		public override void OnExit()
		{
			base.OnExit();
		}
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}
	}
}
