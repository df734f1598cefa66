/*
 * Throws the boomerang in two states. Secondary blocks execution, plays the throw, holds vertical
 * velocity at zero and moves to SecondaryInputWait when the animation's fire curve rises; the
 * boomerang is fired when Secondary is left. SecondaryInputWait refunds cooldown for overloading
 * samples and watches the thrown boomerang through the behaviour, returning to main once it turns
 * back or is gone. After 0.4 seconds, holding the secondary key switches it to SecondaryRecall.
 */
using EntityStates;
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using static RoR2.RoR2Content;
using RoR2.Orbs;
using RoR2.Projectile;
namespace Xenologist
{
	internal class Secondary: BaseXenoState
	{
		float baseDuration = 0.6f;
		float duration;
		public override void OnEnter()
		{
			base.OnEnter();
			behaviour.canExecute = false;
			// Attack speed is clamped to between 1 and 1.75, so the throw takes between 0.6 and
			// about 0.34 seconds.
			duration = baseDuration / Mathf.Clamp(attackSpeedStat, 1f, 1.75f);
			PlayAnimation("FullBody, Override", "ThrowGlaive", "ThrowGlaive.playbackRate", duration, 0f);
		}
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Vector3 velocity = characterMotor.velocity;
            // Vertical velocity is zeroed on every tick, so the character neither rises nor falls
            // during the throw.
            characterMotor.velocity = new Vector3(velocity.x, 0, velocity.z);
            if (animator.GetFloat("ThrowGlaive.fire") > 0 && isAuthority)
            {
                outer.SetNextState(new SecondaryInputWait());
            }
        }
        public override void OnExit()
		{
			behaviour.canExecute = true;
			// Firing from OnExit makes the throw happen however the state ends, interruption
			// included; canExecute is restored first.
			Fire();
			base.OnExit();
		}
		void Fire()
		{
			Util.PlaySound("Play_huntress_m2_throw", gameObject);
			BoomerangProjectile boomerang = Prefabs.boomerangProjectile.GetComponent<BoomerangProjectile>();
			// Travel speed is 60 raised per neutral sample (0.2 × 2 gives 84), and the return
			// transition lengthens per glacial sample; both are written onto the shared prefab.
			boomerang.travelSpeed = 60 * (1 + Configs.secondaryNeutralSpeed.Value * sampleCounts[0]);
			boomerang.transitionDuration = 1 * (1 + Configs.secondaryGlacialLifetimeMult.Value * sampleCounts[3]);
			XenoBoomerang xenoBoomerang = Prefabs.boomerangProjectile.GetComponent<XenoBoomerang>();
			xenoBoomerang.sampleModifiers.Clear();
			xenoBoomerang.damage = characterBody.damage * Configs.secondaryBaseDamage.Value;
			// Slowdown and fire ring range scale linearly with glacial and blazing counts and are
			// zero when those samples are absent.
			xenoBoomerang.speedReduction = Configs.secondaryGlacialSpeedReduction.Value * sampleCounts[3];
			xenoBoomerang.fireRingRange = Configs.secondaryBlazingRange.Value * sampleCounts[1];
			for (int i = 0; i < sampleCounts.Length; i++)
			{
				if (sampleCounts[i] > 0)
				{
					xenoBoomerang.sampleModifiers.Add(i);
				}
			}
				if (isAuthority)
			{
				Ray aimRay = GetAimRay();
				ProjectileManager.instance.FireProjectile(Prefabs.boomerangProjectile, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), gameObject, characterBody.damage * Configs.secondaryBaseDamage.Value, 240f, RollCrit(), DamageColorIndex.Default, null, -1f, DamageTypeCombo.GenericSecondary);
			}
		}
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}
    }
    internal class SecondaryInputWait : BaseXenoState
	{
        bool boomerangSpawned;
		public override void OnEnter()
		{
            base.OnEnter();
			int sampleCount = behaviour.GetSampleCount(2);
			if (isAuthority)
			{
				if (sampleCount > 0)
				{
					// A reduction of 0.1 with 2 samples passes 2 to RunRecharge; this runs only on
					// the authority.
					characterBody.skillLocator.secondary.RunRecharge(10 * (Configs.secondaryOverloadingCDReduction.Value * sampleCount));
				}
			}
		}
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (behaviour != null && isAuthority)
			{
				if (behaviour.boomerangBehaviour != null)
				{
					// boomerangSpawned remembers that a boomerang was seen, so its later
					// disappearance ends the wait instead of looking like one not yet spawned.
					boomerangSpawned = true;
					if (behaviour.boomerangBehaviour.boomerang != null)
					{
                        // The wait returns to main once the boomerang enters its Transition phase.
                        if (behaviour.boomerangBehaviour.boomerang.boomerangState == BoomerangProjectile.BoomerangState.Transition)
                        {
                            outer.SetNextStateToMain();
                        }
                    }
					else
					{
                        outer.SetNextStateToMain();
                    }
				}
                if (boomerangSpawned && behaviour.boomerangBehaviour == null)
                {
                    outer.SetNextStateToMain();
                }
            }
			// Recall is accepted only from 0.4 seconds in, and only while the secondary key is
			// down.
			if (fixedAge >= 0.4f && isAuthority)
			{
                if (inputBank.skill2.down)
                {
                    outer.SetNextState(new SecondaryRecall());
                }
            }
		}
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			// Only a death-level interrupt can end the wait early.
			return InterruptPriority.Death;
		}
	}
}
