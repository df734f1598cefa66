/*
 * Fires one heavy shot timed by the animation. OnEnter scales the duration by attack speed and
 * starts the gesture. FixedUpdate watches an animator curve, calls Fire the first time the curve
 * rises above zero, and ends the state after duration. Fire hops the user, pushes them back and
 * adds recoil. On the authority, it also fires a stunning bullet and, on the server, applies
 * knockback to the user.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;


namespace Xenologist
{
    class SpecialNeutral : BaseXenoState
    {
        float baseDuration = 0.35f;

        float duration;
      
        bool hasFired;

        public override void OnEnter()
        {
            base.OnEnter();

            duration = baseDuration / attackSpeedStat;
            behaviour.canExecute = false;

            // Example at attack speed 2: the duration is 0.175 seconds and the crossfade is 0.175
            // × 0.2 / 2 = 0.0175.
            PlayCrossfade("Gesture, Override", "FireSeekingShot", "FireSeekingShot.playbackRate", duration, duration * 0.2f / attackSpeedStat);

            Util.PlaySound("Play_MULT_m1_snipe_shoot", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // hasFired limits the shot to one per state. If the curve never goes above zero before
            // duration runs out, no shot is fired.
            if (animator.GetFloat("FireSeekingShot.fire") > 0f && !hasFired)
            {
                hasFired = true;

                Fire();
            }

            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        void Fire()
        {
            SmallHop(characterMotor, 15);
            characterMotor.velocity += -GetAimRay().direction * 40;

            float recoil = 8f;
            AddRecoil(-0.8f * recoil, -1f * recoil, -0.1f * recoil, 0.15f * recoil);

            if (isAuthority)
            {
                Ray aimRay = GetAimRay();

                if (isAuthority)
                {
                    BulletAttack bullet = new BulletAttack
                    {
                        stopperMask = LayerIndex.world.mask,
                        owner = gameObject,
                        weapon = gameObject,
                        origin = aimRay.origin,
                        aimVector = aimRay.direction,
                        minSpread = 0,
                        maxSpread = 0,
                        bulletCount = 1,
                        damage = damageStat * Configs.specialNeutralDamage.Value,
                        force = 2500f,
                        tracerEffectPrefab = Prefabs.Load<GameObject>("RoR2/DLC1/Railgunner/TracerRailgunCryo.prefab"),
                        muzzleName = "Muzzle",
                        hitEffectPrefab = Prefabs.Load<GameObject>("RoR2/Base/Huntress/OmniImpactVFXHuntress.prefab"),
                        isCrit = RollCrit(),
                        radius = 1f,
                        smartCollision = true,
                        damageType = DamageTypeCombo.GenericSpecial | (DamageTypeCombo)DamageType.Stun1s | (DamageTypeCombo)DamageType.BonusToLowHealth
                    };
                    // The modded bigCollect type is added before Fire so the bullet's hits carry
                    // it.
                    DamageAPI.AddModdedDamageType(bullet, Prefabs.bigCollect);
                    bullet.Fire();
                }

                if (NetworkServer.active)
                {
                    // Pushes the user with a force of 400 opposite the aim, on top of the velocity
                    // change at the start of Fire.
                    healthComponent.TakeDamageForce(aimRay.direction * -400f, alwaysApply: true, disableAirControlUntilCollision: false);
                }
            }
        }

        public override void OnExit()
        {
            behaviour.canExecute = true;

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
